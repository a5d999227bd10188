/*
 * Handles the two buttons of one time-series switch item. The colour button opens one pop-up
 * shared by all items, moves it to the clicked button and binds its colour to that button's
 * switch. The delete button passes this control's own switch to the owning view held in
 * TimeSeriesControl, which does the removal.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Zenlelio.Micro.CoreControls;
using Zenlelio.Micro.Acquisition.ViewModels;
using Zenlelio.Micro.Controls;
using Zenlelio.Micro.Acquisition;

namespace Zenlelio.Micro.Acquisition.Controls
{
	/// <summary>
	/// Interaction logic for TimeSeriesSwitchControl.xaml
	/// </summary>
	public partial class TimeSeriesSwitchControl : ExtendedUserControl
	{
		#region Private fields

		/// <summary>
		/// Static, so every instance reuses one pop-up, created on first use, and each click
		/// re-targets and re-binds it.
		/// </summary>
		private static ColorChooserPopup colorChooserPopup;

		#endregion

		#region Construction

		public TimeSeriesSwitchControl()
		{
			InitializeComponent();
		}

		#endregion

		#region Properties

		public TimeSeriesViewModel TimeSeriesViewModel
		{
			get
			{
				return (TimeSeriesViewModel)GetValue(TimeSeriesViewModelProperty);
			}
			set
			{
				SetValue(TimeSeriesViewModelProperty, value);
			}
		}

		public static readonly DependencyProperty TimeSeriesViewModelProperty =
			DependencyProperty.Register("TimeSeriesViewModel", typeof(TimeSeriesViewModel), typeof(TimeSeriesSwitchControl), new FrameworkPropertyMetadata(null));

		public TimeSeriesControl TimeSeriesControl
		{
			get { return (TimeSeriesControl)GetValue(TimeSeriesControlProperty); }
			set { SetValue(TimeSeriesControlProperty, value); }
		}

		public static readonly DependencyProperty TimeSeriesControlProperty = DependencyProperty.Register("TimeSeriesControl", typeof(TimeSeriesControl), typeof(TimeSeriesSwitchControl), new FrameworkPropertyMetadata(null));

		#endregion

		#region Event handling

		private void ColorButton_Click(object sender, RoutedEventArgs e)
		{
			var button = sender as Button;

			if (button == null)
			{
				return;
			}

			var timeSeriesSwitch = button.DataContext as TimeSeriesSwitch;

			if (timeSeriesSwitch == null)
			{
				return;
			}

			// Placement and Uid are set only on creation and kept for all later clicks.
			if (colorChooserPopup == null)
			{
				colorChooserPopup = new ColorChooserPopup();
				colorChooserPopup.Placement = System.Windows.Controls.Primitives.PlacementMode.Right;
				colorChooserPopup.Uid = "TimeSeriesSwitch_ColorChooser_PopupUid";
			}

			// Reset on every click so the pop-up opens beside whichever item was clicked last.
			colorChooserPopup.PlacementTarget = button;

			var binding = new Binding();
			binding.Source = timeSeriesSwitch;
			binding.Path = new PropertyPath("Color");

			// Replaces the previous switch's binding on the shared pop-up, so only the switch just
			// clicked is edited.
			colorChooserPopup.SetBinding(ColorChooserPopup.ColorProperty, binding);

			colorChooserPopup.IsOpen = true;
		}

		private void DeleteSwitch_Click(object sender, RoutedEventArgs e)
		{
			// Reads this control's data context, whereas the colour handler reads the button's.
			var timeSeriesSwitch = this.DataContext as TimeSeriesSwitch;

			if (timeSeriesSwitch == null)
			{
				return;
			}

			// If the owner never set this property, the click does nothing.
			if (this.TimeSeriesControl != null)
			{
				this.TimeSeriesControl.DeleteSwitch(timeSeriesSwitch);
			}
		}

		#endregion
	}
}
