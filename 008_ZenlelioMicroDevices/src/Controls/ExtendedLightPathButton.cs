/*
 * Builds a light-path button from a device view model: its icon or text, whether it opens a popup,
 * and its manual or encoded markers. Setting ViewModel runs OnSetButton, which also discards any
 * existing popup. A left click first closes an undocked window named after the component. It then
 * either builds a fresh popup through OnSetPopup and opens it, or runs OnClick. The advanced-mode
 * flag in isAdvancedChecked carries the user's last choice from a closed window or popup into the
 * next popup built.
 */
using System;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;

using Zenlelio.Micro.CoreControls;
using Zenlelio.Micro.Devices.ViewModels;

namespace Zenlelio.Micro.Devices.Controls
{
	public class ExtendedLightPathButton: LightPathButton
	{
		public static readonly DependencyProperty ViewModelProperty;

		/// <summary>
		/// Last advanced-mode state read from a closed window or popup; OnSetPopup applies it to
		/// the new popup.
		/// </summary>
		private bool isAdvancedChecked;

		static ExtendedLightPathButton() {
			// The default view model is one instance shared by every button, and no change
			// callback runs for it, so OnSetButton first runs when ViewModel is actually assigned.
			ViewModelProperty = DependencyProperty.Register("ViewModel", typeof(DeviceViewModelBase), typeof(ExtendedLightPathButton), new FrameworkPropertyMetadata(new DeviceViewModelBase(), OnViewModelChanged));
			// The style key points at LightPathButton, so this class reuses the base class's
			// default style and template.
			DefaultStyleKeyProperty.OverrideMetadata(typeof(ExtendedLightPathButton), new FrameworkPropertyMetadata(typeof(LightPathButton)));
		}

		public DeviceViewModelBase ViewModel
		{
			get {
				return (DeviceViewModelBase)GetValue(ViewModelProperty);
			}
			set {
				SetValue(ViewModelProperty, value);
			}
		}

		protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e) {
			// IsPressed is set before the guard, so fixed, inactive or broken buttons still show
			// as pressed.
			IsPressed = true;

			if (IsFixed == true || IsActivated == false || IsBrokenSymbolShown == true) {
				return;
			}

			// Workaround for Windows Components, 
			// that have been undocked and could be still open
			// The window will be closed
			foreach (Window w in System.Windows.Application.Current.Windows) {
				// Only the first window whose Name equals the component id under ordinal
				// comparison is closed. Its advanced-mode value is then read so the new popup
				// opens in the same mode.
				if (ViewModel != null && ViewModel.Device != null && IsPopupUndockingEnabled == true &&
					w.Name.Equals(ViewModel.Device.ComponentId.Id, StringComparison.Ordinal) == true) {
					w.Close();
					isAdvancedChecked = (bool)w.GetValue(AdvancedContainer.ShowAdvancedModeProperty);
					break;
				}
			}

			if (IsPopupEnabled == true) {
				// Check if element popup was already closed with the 'X' button.
				// If yes, we must clean up the popup, set it to null and generate a new one again.
				if (ElementPopup != null) {
					// If the old popup holds no ElementContentPresenter, isAdvancedChecked keeps
					// its earlier value.
					ElementContentPresenter e1 = ExtendedVisualTreeHelper.FindVisualChild(ElementPopup, typeof(ElementContentPresenter)) as ElementContentPresenter;
					if (e1 != null) {
						isAdvancedChecked = (bool)e1.GetValue(AdvancedContainer.ShowAdvancedModeProperty);
					}
					ElementPopup.IsOpen = false;
					ElementPopup.StaysOpen = false;
					ElementPopup = null;
				}
				// ElementPopup is always null here after the block above, so every click builds a
				// new popup.
				if (ElementPopup == null) {
					OnSetPopup();
				}
				// OnSetPopup never sets StaysOpen, so it is set here to keep the popup open when
				// focus moves away.
				ElementPopup.StaysOpen = true;
				ElementPopup.IsOpen = true;
				ViewModel.LightPathButtonClicked();
			} else {
				OnClick();
			}
		}

		/// <summary>
		/// Non-popup components run their custom logic, then send the same click notification as
		/// the popup path.
		/// </summary>
		protected override void OnClick() {
			base.OnClick();
			ViewModel.DoCustomNonPopupLogic();
			ViewModel.LightPathButtonClicked();
		}

		protected override void OnSetButton() {
			base.OnSetButton();
			// Without a view model, device or button information, the popup is disabled and the
			// content is left as the base class set it.
			if (ViewModel == null || ViewModel.Device == null || ViewModel.LightPathButtonInformation == null) {
				IsPopupEnabled = false;
				ElementPopup = null;
				return;
			}


			// Text behaviour shows NoIconText. Any other behaviour shows a 34 by 34 icon: the
			// first icon, or a question-mark fallback when there are none.
			if (ViewModel.LightPathButtonInformation.LightPathButtonBehaviour == LightPathButtonBehaviour.Text) {
				TextBlock text = new TextBlock();
				text.Text = ViewModel.LightPathButtonInformation.NoIconText;
				text.Margin = new Thickness(5, 5, 15, 6);
				text.Uid = "ExtLighPathButton_" + ViewModel.Device.ComponentId + "_TextUID";
				Content = text;
			} else {
				ContentControl icon;
				if (ViewModel.LightPathButtonInformation.GetIconCount() == 0) {
					icon = Zenlelio.Micro.ResourceLocator.CreateIcon("GeneralSystemQuestion") as ContentControl;
					icon.Uid = "ExtLighPathButton_" + ViewModel.Device.ComponentId + "_TextUID";
				} else {
					icon = ViewModel.LightPathButtonInformation.GetIcon(0);
					icon.Uid = "ExtLighPathButton_" + ViewModel.Device.ComponentId + "_IconUID";
				}
				icon.Width = 34;
				icon.Height = 34;
				Content = icon;
			}
			// Only Icon and Text get a popup; any other behaviour makes a click fall through to
			// OnClick.
			if (ViewModel.LightPathButtonInformation.LightPathButtonBehaviour == LightPathButtonBehaviour.Icon ||
				ViewModel.LightPathButtonInformation.LightPathButtonBehaviour == LightPathButtonBehaviour.Text) {
				IsPopupEnabled = true;
			} else {
				IsPopupEnabled = false;
			}

			// A configuration is what activates the button; without one, clicks stop at the guard
			// in OnMouseLeftButtonDown. Manual and Encoded markers exclude each other, and other
			// modes show neither.
			if (ViewModel.Device.Configuration != null) {
				IsActivated = true;
				if (ViewModel.Device.Configuration.Motorization == DeviceConfiguration.MotorizationMode.Manual) {
					IsManualSymbolShown = true;
					IsEncodedSymbolShown = false;
				} else if (ViewModel.Device.Configuration.Motorization == DeviceConfiguration.MotorizationMode.Encoded) {
					IsManualSymbolShown = false;
					IsEncodedSymbolShown = true;
				} else {
					IsManualSymbolShown = false;
					IsEncodedSymbolShown = false;
				}
			} else {
				IsManualSymbolShown = false;
				IsEncodedSymbolShown = false;
				IsActivated = false;
			}

			// The popup is dropped so the next click builds one from the current view model.
			ElementPopup = null;
		}

		protected override void OnSetPopup() {
			base.OnSetPopup();

			// A popup is always created, even with no view model or device, so callers can open
			// it; it is then empty.
			ElementPopup = new ElementPopup();
			if (ViewModel == null || ViewModel.Device == null) {
				return;
			}
			ElementPopup.DataContext = ViewModel;
			ElementPopup.Name = ViewModel.Device.ComponentId.Id;
			ElementPopup.Description = ViewModel.LightPathButtonInformation.PopupHeadline;
			ElementPopup.Uid = "ExtLighPathButton_" + ViewModel.Device.ComponentId + "_PopupUid";

			if (ViewModel.LightPathButtonInformation.GetIconCount() == 0) {
				ElementPopup.IconSource = Zenlelio.Micro.Utilities.Helpers.UIElementFromSource("Zenlelio.Micro.Resources;Zenlelio.Micro.Resources.Icons.GeneralSystemQuestion") as ContentControl;
			} else {
				ElementPopup.IconSource = ViewModel.LightPathButtonInformation.GetIcon(0);
			}

			ElementPopup.AdvancedModeVisibility = ViewModel.LightPathButtonInformation.AdvancedModeVisibility;
			ElementPopup.SetValue(AdvancedContainer.ShowAdvancedModeProperty, isAdvancedChecked);
			ElementPopup.IsFloatable = IsPopupUndockingEnabled;

			ElementPopup.ShowIVDDWarningMessage = ViewModel.LightPathButtonInformation.ShowIVDDWarningMessage;

			DeviceConfiguration configuration = ViewModel.Device.Configuration;
			ElementPopup.IsManualWarningShown = ViewModel.LightPathButtonInformation.ShowManualWarningMessage;
			// Without a configuration, the popup's marker flags keep their defaults.
			if (configuration != null) {
				ElementPopup.IsManualSymbolShown = configuration.Motorization == DeviceConfiguration.MotorizationMode.Manual;
				ElementPopup.IsEncodedSymbolShown = configuration.Motorization == DeviceConfiguration.MotorizationMode.Encoded;
			}

			// If ControlSource does not yield a UserControl, the popup has no content.
			UserControl content = Zenlelio.Micro.Utilities.Helpers.UIElementFromSource(ViewModel.LightPathButtonInformation.ControlSource) as UserControl;
			if (content != null) {
				if (ViewModel.LightPathButtonInformation.AdvancedModeVisibility != AdvancedContainer.AdvancedMode.None) {
					content.SetValue(AdvancedContainer.ShowAdvancedModeProperty, ViewModel.LightPathButtonInformation.ShowAdvancedMode);
				}
				ElementPopup.Content = content;
			}
			if (ButtonGrid != null) {
				// The popup sits 17 units inside the grid's bottom-right corner; a 50 by 40 grid
				// gives HorizontalOffset 33 and VerticalOffset 23.
				ElementPopup.VerticalOffset = ButtonGrid.ActualHeight - 17;
				ElementPopup.HorizontalOffset = ButtonGrid.ActualWidth - 17;
				ElementPopup.PlacementTarget = ButtonGrid;
				ElementPopup.Placement = PlacementMode.Relative;
			} else {
				ElementPopup.PlacementTarget = this;
				ElementPopup.Placement = PlacementMode.Bottom;
			}

			// IsPopupDocked tracks the inverse of the newest popup's IsFloating; each new popup
			// replaces the previous binding.
			Binding hideFloatableWindow = new Binding();
			hideFloatableWindow.Source = ElementPopup;
			hideFloatableWindow.Path = new PropertyPath("IsFloating");
			hideFloatableWindow.Converter = ValueConverters.InvertBool;

			SetBinding(IsPopupDockedProperty, hideFloatableWindow);
		}

		private static void OnViewModelChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) {
			ExtendedLightPathButton button = d as ExtendedLightPathButton;
			if (button != null) {
				button.OnSetButton();
			}
		}
	}
}
