/*
 * Lets the user browse, pick, create, edit, copy and delete sample holder templates, which a list
 * view shows as DocumentInfo items. The list's view model is taken from the main grid's
 * DataContext when the control loads. OnLoaded wires the view model's TemplateModified and
 * PropertyChanged events and the list's SelectionChanged, and OnUnloaded detaches them. Each
 * selection change builds a fresh template view model for the first selected item and
 * uninitializes the previous one. The new one is exposed through SelectedTemplateViewModel, and
 * the edit control created by the selected edit provider gets it as its DataContext through a
 * binding. Switching providers rebuilds the edit control, reapplies the selection and refreshes
 * the info text, while the hide flag toggles the provider tabs and the margins.
 */
namespace Zenlelio.Micro.Controls
{
	using System;
	using System.ComponentModel;
	using System.IO;
	using System.Windows;
	using System.Windows.Controls;
	using System.Windows.Data;
	using System.Windows.Input;
	using Zenlelio.Micro.CoreControls;
	using Zenlelio.Micro.ViewModels;

	/// <summary>
	/// Carries the DocumentInfo of a double-clicked template to SampleHolderTemplateDoubleClick
	/// subscribers.
	/// </summary>
	public class SampleHolderTemplateDocumentInfoEventArgs : EventArgs
	{
		public SampleHolderTemplateDocumentInfoEventArgs(DocumentInfo sampleHolderTemplateDocumentInfo)
		{
			this.SampleHolderTemplateDocumentInfo = sampleHolderTemplateDocumentInfo;
		}

		public DocumentInfo SampleHolderTemplateDocumentInfo { get; set; }
	}

	public partial class SampleHolderTemplatesControl : ExtendedUserControl
	{
		/// <summary>
		/// Holds the view model built for the first selected list item, or null when nothing usable
		/// is selected; UpdateTemplateSelection replaces it, and the edit control's DataContext is
		/// bound to it.
		/// </summary>
		public static readonly DependencyProperty SelectedTemplateViewModelProperty = DependencyProperty.Register("SelectedTemplateViewModel", typeof(SampleHolderTemplateViewModel), typeof(SampleHolderTemplatesControl), new UIPropertyMetadata(null));
		/// <summary>
		/// Set from the selected edit provider's GetOptionalInfoText; left unchanged when no
		/// provider is selected.
		/// </summary>
		public static readonly DependencyProperty OptionalInfoTextProperty = DependencyProperty.Register("OptionalInfoText", typeof(string), typeof(SampleHolderTemplatesControl), new UIPropertyMetadata(null));

		/// <summary>
		/// Taken from mainGrid's DataContext in OnLoaded; null until then, or when that DataContext
		/// is of another type.
		/// </summary>
		private SampleHolderTemplatesViewModel templatesViewModel;

		/// <summary>
		/// Raised for a double-click on a list item whose content is a DocumentInfo.
		/// </summary>
		public event EventHandler<SampleHolderTemplateDocumentInfoEventArgs> SampleHolderTemplateDoubleClick;

		public SampleHolderTemplatesControl()
		{
			this.InitializeComponent();
		}

		public SampleHolderTemplateViewModel SelectedTemplateViewModel
		{
			get
			{
				return (SampleHolderTemplateViewModel)this.GetValue(SelectedTemplateViewModelProperty);
			}

			set
			{
				this.SetValue(SelectedTemplateViewModelProperty, value);
			}
		}

		public string OptionalInfoText
		{
			get
			{
				return (string)this.GetValue(OptionalInfoTextProperty);
			}

			set
			{
				this.SetValue(OptionalInfoTextProperty, value);
			}
		}

		/// <summary>
		/// Matched against list file names after the selected provider's first save extension
		/// replaces or adds the extension.
		/// </summary>
		public string InitialSelectedTemplateName
		{
			get;
			set;
		}

		/// <summary>
		/// Passed to FindMatchingEditProvider on load; when a provider matches, it is selected and
		/// the provider tabs are hidden.
		/// </summary>
		public string FixedSampleHolderTypeName 
		{ 
			get;
			set;
		}

		/// <summary>
		/// Returns only the first selected item, even when several are selected; null when none is
		/// selected or it is not a DocumentInfo.
		/// </summary>
		public DocumentInfo GetSelectedTemplateDocumentInfo()
		{
			if (this.templatesListView.SelectedItems.Count > 0)
			{
				return this.templatesListView.SelectedItems[0] as DocumentInfo;
			}

			return null;
		}

		private void OnLoaded(object sender, RoutedEventArgs e)
		{
			// The name lookup below runs before the fixed edit provider is chosen, so it uses
			// whichever provider the view model already has selected.
			this.templatesViewModel = this.mainGrid.DataContext as SampleHolderTemplatesViewModel;

			if (!string.IsNullOrEmpty(this.InitialSelectedTemplateName))
			{
				this.SelectCorrespondingListViewItem(this.InitialSelectedTemplateName);
			}

			// Initialize hide flag and select requested plugin
			if (this.templatesViewModel != null)
			{
				SampleHolderTemplateEditProvider editProvider = this.templatesViewModel.FindMatchingEditProvider(this.FixedSampleHolderTypeName);

				if (editProvider != null)
				{
					// The PropertyChanged handler is attached only further down, so these
					// assignments do not reach it; the Update calls at the end of this method
					// apply their effects instead.
					this.templatesViewModel.SelectedEditProvider = editProvider;
					this.templatesViewModel.HideEditProviderSelection = true;
				}
				else
				{
					this.templatesViewModel.HideEditProviderSelection = false;
				}
			}

			this.UpdateTemplateSelection();

			// Removing each handler before adding it keeps a single subscription if Loaded fires
			// again without Unloaded in between.
			this.templatesViewModel.TemplateModified -= this.TemplatesViewModel_TemplateModified;
			this.templatesViewModel.TemplateModified += this.TemplatesViewModel_TemplateModified;

			this.templatesListView.SelectionChanged -= this.TemplatesListView_SelectionChanged;
			this.templatesListView.SelectionChanged += this.TemplatesListView_SelectionChanged;

			this.templatesViewModel.PropertyChanged -= this.TemplatesListView_PropertyChanged;
			this.templatesViewModel.PropertyChanged += this.TemplatesListView_PropertyChanged;

			this.UpdateEditControl();
			this.UpdateMargins();
			this.UpdateOptionalInfoText();
		}

		private void TemplatesListView_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			// A new provider needs a new edit control, so the current selection's view model and
			// the info text are rebuilt for it as well.
			if (e.PropertyName == "SelectedEditProvider")
			{
				this.UpdateEditControl();
				this.UpdateTemplateSelection();
				this.UpdateOptionalInfoText();
			}
			else if (e.PropertyName == "HideEditProviderSelection")
			{
				this.UpdateMargins();
			}
		}

		private void UpdateOptionalInfoText()
		{
			if (this.templatesViewModel != null)
			{
				if (this.templatesViewModel.SelectedEditProvider != null)
				{
					this.OptionalInfoText = this.templatesViewModel.SelectedEditProvider.GetOptionalInfoText();
				}
			}
		}

		private void UpdateMargins()
		{
			// When hidden, the tab control collapses, its 30-unit row shrinks to zero and all
			// margins go; otherwise the 5-unit gutters around the list, splitter and image area
			// come back.
			if (this.templatesViewModel != null && this.templatesViewModel.HideEditProviderSelection)
			{
				this.editProvidersTabControl.Visibility = Visibility.Collapsed;
				this.templatesListView.Margin = new Thickness(0);
				this.gridSplitter.Margin = new Thickness(0);
				this.templateImageAreaGrid.Margin = new Thickness(0);
				this.tabPanelRow.Height = new GridLength(0);
			}
			else
			{
				this.editProvidersTabControl.Visibility = Visibility.Visible;
				this.templatesListView.Margin = new Thickness(5, 0, 0, 5);
				this.gridSplitter.Margin = new Thickness(0, 0, 0, 5);
				this.templateImageAreaGrid.Margin = new Thickness(0, 0, 5, 5);
				this.tabPanelRow.Height = new GridLength(30);
			}
		}
		
		private void UpdateEditControl()
		{
			// The old edit control is detached first and its bindings cleared, so it stops
			// tracking SelectedTemplateViewModel on this control.
			if (this.templateImageArea.Child != null)
			{
				var oldChild = this.templateImageArea.Child;
				this.templateImageArea.Child = null;
				BindingOperations.ClearAllBindings(oldChild);
			}

			if (this.templatesViewModel != null && this.templatesViewModel.SelectedEditProvider != null)
			{
				this.templateImageArea.Child = this.templatesViewModel.SelectedEditProvider.CreateEditControl();

				if (this.templateImageArea.Child is FrameworkElement editFrameworkElement)
				{
					// Binding DataContext to this control's SelectedTemplateViewModel lets the
					// edit control follow each selection change without being recreated.
					var binding = new Binding()
					{
						Path = new PropertyPath(nameof(this.SelectedTemplateViewModel)),
						Source = this,
					};

					BindingOperations.SetBinding(editFrameworkElement, FrameworkElement.DataContextProperty, binding);
				}
			}
		}

		private void OnUnloaded(object sender, RoutedEventArgs e)
		{
			// Undoes the subscriptions made in OnLoaded and releases the current template view
			// model.
			this.templatesViewModel.TemplateModified -= this.TemplatesViewModel_TemplateModified;

			this.templatesListView.SelectionChanged -= this.TemplatesListView_SelectionChanged;
			this.templatesViewModel.PropertyChanged -= this.TemplatesListView_PropertyChanged;

			this.UninitializeSelectedTemplateViewModel();
		}

		private void CanEditTemplateCommandExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			// IsSingleItemSelected also requires the control to be visible, so these commands are
			// disabled while it is hidden, even with a selection.
			e.CanExecute = this.IsSingleItemSelected();
		}

		private void CanCopyTemplateCommandExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			e.CanExecute = this.IsSingleItemSelected();
		}

		private void CanCopyAndEditTemplateCommandExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			e.CanExecute = this.IsSingleItemSelected();
		}

		private void CanDeleteTemplateCommandExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			// Deletion is also refused for templates in the Program special folder and for a
			// selected item that is not a DocumentInfo.
			if (!this.IsSingleItemSelected())
			{
				e.CanExecute = false;
				return;
			}

			var templateDocumentInfo = this.templatesListView.SelectedItems[0] as DocumentInfo;

			if (templateDocumentInfo != null)
			{
				e.CanExecute = (templateDocumentInfo.SpecialFolder != SpecialFolder.Program);
			}
			else
			{
				e.CanExecute = false;
			}
		}

		private void RoutedCommandExecuted(object sender, ExecutedRoutedEventArgs e)
		{
			// Only the NewTemplate command is acted on here; any other command routed to this
			// handler does nothing.
			if (e.Command == SampleHolderTemplateCommands.NewTemplate && this.templatesViewModel != null)
			{
				this.templatesViewModel.NewSampleHolderTemplate();
			}
		}

		private void EditTemplateCommandExecuted(object sender, ExecutedRoutedEventArgs e)
		{
			if (this.templatesListView.SelectedItems.Count > 0)
			{
				var templateDocumentInfo = this.templatesListView.SelectedItems[0] as DocumentInfo;

				if (templateDocumentInfo != null)
				{
					this.templatesViewModel.EditSampleHolderTemplate(templateDocumentInfo);
				}
			}
		}

		private void CopyTemplateCommandExecuted(object sender, ExecutedRoutedEventArgs e)
		{
			if (this.templatesListView.SelectedItems.Count > 0)
			{
				var templateDocumentInfo = this.templatesListView.SelectedItems[0] as DocumentInfo;

				if (templateDocumentInfo != null)
				{
					this.templatesViewModel.CopySampleHolderTemplate(templateDocumentInfo);
				}
			}
		}

		private void CopyAndEditTemplateCommandExecuted(object sender, ExecutedRoutedEventArgs e)
		{
			if (this.templatesListView.SelectedItems.Count > 0)
			{
				var templateDocumentInfo = this.templatesListView.SelectedItems[0] as DocumentInfo;

				if (templateDocumentInfo != null)
				{
					// Editing targets the copy returned by CopySampleHolderTemplate, not the
					// original; if no copy is returned, nothing is opened.
					var copiedTemplateDocumentInfo = this.templatesViewModel.CopySampleHolderTemplate(templateDocumentInfo);

					if (copiedTemplateDocumentInfo != null)
					{
						this.templatesViewModel.EditSampleHolderTemplate(copiedTemplateDocumentInfo);
					}
				}
			}
		}

		private void DeleteTemplateCommandExecuted(object sender, ExecutedRoutedEventArgs e)
		{
			// A single confirmation covers the whole selection; any answer other than Yes deletes
			// nothing.
			if (this.templatesListView.SelectedItems.Count > 0)
			{
				MessageBoxResult result = ExtendedMessageBox.Show(
					Localizer.Instance.GetString("SampleHolderTemplatesControl_ConfirmTemplateDeletionMessage", "Are you sure you want to delete the selected sample carrier templates?"),
					Localizer.Instance.GetString("SampleHolderTemplatesControl_ConfirmTemplateDeletionTitle", "Confirm Sample Carrier Template Deletion"),
					MessageBoxButton.YesNo);

				if (result != MessageBoxResult.Yes)
				{
					return;
				}

				// Iterate through collection backwards to account for index shifting after item deletion
				for (int selectedIndex = this.templatesListView.SelectedItems.Count - 1; selectedIndex >= 0; selectedIndex--)
				{
					var templateDocumentInfo = this.templatesListView.SelectedItems[selectedIndex] as DocumentInfo;

					if (templateDocumentInfo != null)
					{
						this.templatesViewModel.DeleteSampleHolderTemplate(templateDocumentInfo);
					}
				}
			}
		}

		private void SampleHolderTemplateItem_DoubleClick(object sender, MouseButtonEventArgs e)
		{
			// The sender is the ListViewItem; marking the event handled stops it from routing
			// further once the double-click event has been raised.
			var listViewItem = sender as ListViewItem;

			if (listViewItem != null)
			{
				var templateDocumentInfo = listViewItem.Content as DocumentInfo;

				if (templateDocumentInfo != null)
				{
					this.OnSampleHolderTemplateDoubleClick(templateDocumentInfo);
					e.Handled = true;
				}
			}
		}

		private void TemplatesListView_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			this.UpdateTemplateSelection();
		}

		private void UpdateTemplateSelection()
		{
			// Stays null when nothing is selected or the first selected item is not a
			// DocumentInfo, which shows the empty-selection text in place of the image area.
			SampleHolderTemplateViewModel templateViewModel = null;

			if (this.templatesListView.SelectedItems.Count > 0)
			{
				var templateDocumentInfo = this.templatesListView.SelectedItems[0] as DocumentInfo;

				if (templateDocumentInfo != null)
				{
					// A new view model is created on every call, which is why the previous one is
					// uninitialized below.
					templateViewModel = this.templatesViewModel.CreateNewTemplateViewModel(templateDocumentInfo);
				}
			}

			if (templateViewModel != null)
			{
				this.emptyTemplateSelectionText.Visibility = Visibility.Hidden;
				this.templateImageArea.Visibility = Visibility.Visible;
			}
			else
			{
				this.emptyTemplateSelectionText.Visibility = Visibility.Visible;
				this.templateImageArea.Visibility = Visibility.Hidden;
			}

			// The old view model must be uninitialized before the new one is assigned; doing it
			// afterwards would uninitialize the new one.
			this.UninitializeSelectedTemplateViewModel();
			this.SelectedTemplateViewModel = templateViewModel;
		}

		private bool IsSingleItemSelected()
		{
			if (this.IsVisible && this.templatesListView.SelectedItems.Count == 1)
			{
				return true;
			}

			return false;
		}

		private void TemplatesViewModel_TemplateModified(object sender, SampleHolderTemplatesViewModel.TemplateModifiedEventArgs e)
		{
			// Selecting the modified template raises SelectionChanged when it differs from the
			// current selection, which rebuilds SelectedTemplateViewModel for it.
			var modifiedTemplateDocumentInfo = e.ModifiedTemplateDocumentInfo;

			if (modifiedTemplateDocumentInfo != null)
			{
				this.SelectCorrespondingListViewItem(modifiedTemplateDocumentInfo);
			}
		}

		private void SelectCorrespondingListViewItem(DocumentInfo templateDocumentInfo)
		{
			DocumentInfo listViewDocumentInfo = null;

			// Matches on the full path; if no item has that path, the selection is left unchanged.
			foreach (DocumentInfo templateListViewDocumentInfo in this.templatesListView.Items)
			{
				// Note: Comparing the documentInfo objects itself doesn't seem to work (returns false) 
				//       thats why we work with the file names here
				if (templateListViewDocumentInfo.FileInfo.FullName == templateDocumentInfo.FileInfo.FullName)
				{
					listViewDocumentInfo = templateListViewDocumentInfo;
					break;
				}
			}

			if (listViewDocumentInfo != null)
			{
				this.templatesListView.SelectedItem = listViewDocumentInfo;
			}
		}

		private void SelectCorrespondingListViewItem(string templateName)
		{
			var templateSaveFileName = templateName;

			// Append file extension if exists
			if (this.templatesViewModel != null && this.templatesViewModel.SelectedEditProvider != null)
			{
				var saveFileExtensions = this.templatesViewModel.SelectedEditProvider.TemplatesCollection.GetSaveFileExtensions();

				if (saveFileExtensions != null && saveFileExtensions.Length > 0)
				{
					// Example: name "Plate" with a first save extension ".tpl" becomes
					// "Plate.tpl"; with no provider or no extensions, the name is compared as
					// given.
					templateSaveFileName = Path.ChangeExtension(templateName, saveFileExtensions[0]);
				}
			}

			DocumentInfo listViewDocumentInfo = null;

			// Compares file names only, not folders, so when several items share a name the first
			// one in list order is selected.
			foreach (DocumentInfo templateListViewDocumentInfo in this.templatesListView.Items)
			{
				// Note: Comparing the documentInfo objects itself doesn't seem to work (returns false) 
				//       thats why we work with the file names here
				if (templateListViewDocumentInfo.FileInfo.Name == templateSaveFileName)
				{
					listViewDocumentInfo = templateListViewDocumentInfo;
					break;
				}
			}

			if (listViewDocumentInfo != null)
			{
				this.templatesListView.SelectedItem = listViewDocumentInfo;
			}
		}

		private void OnSampleHolderTemplateDoubleClick(DocumentInfo documentInfo)
		{
			// Copying the delegate to a local first means a subscriber removed between the null
			// check and the call cannot cause a null invocation.
			EventHandler<SampleHolderTemplateDocumentInfoEventArgs> handler = this.SampleHolderTemplateDoubleClick;

			if (handler != null)
			{
				handler(this, new SampleHolderTemplateDocumentInfoEventArgs(documentInfo));
			}
		}

		private void UninitializeSelectedTemplateViewModel()
		{
			var oldTemplateViewModel = this.SelectedTemplateViewModel;

			if (oldTemplateViewModel != null)
			{
				// Uninitialize runs before the template reference is dropped and the property is
				// cleared; clearing the property also leaves the bound edit control with a null
				// DataContext.
				oldTemplateViewModel.Uninitialize();

				oldTemplateViewModel.Template = null; // so that it can be disposed
				this.SelectedTemplateViewModel = null;
			}
		}
	}
}
