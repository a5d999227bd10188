/*
 * Connects the display setting list and two routed commands, save-as and delete, to the
 * DisplaySettingManagerViewModel found in DataContext. A double-click on an item applies that
 * setting through a static view-model call. Save-as asks for a target file with a save dialog.
 * Delete first asks the user to confirm. Each Executed handler repeats its CanExecute check, so
 * the action is refused even if the command is invoked without that check.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Microsoft.Win32;
using System.IO;
using Zenlelio.Micro.CoreControls;
using Zenlelio.Micro.ViewModels;
using Zenlelio.Micro.Document;
using Zenlelio.Micro.Utilities;

namespace Zenlelio.Micro.Controls
{
	/// <summary>
	/// The DisplaySettingManagerControl is the user interface to handle the display settings.
	/// </summary>
	public partial class DisplaySettingManagerControl
        : ExtendedUserControl
	{
        #region Construction

        /// <summary>
        /// Initializes a new instance of the DisplaySettingManagerControl class.
        /// </summary>
        public DisplaySettingManagerControl()
        {
            this.InitializeComponent();
        }

        #endregion // Construction


        #region Event Handling

        /// <summary>
        /// Acts only when the sender is a ListViewItem whose content is a DocumentInfo; other
        /// double-clicks are left unhandled.
        /// </summary>
        private void DisplaySettingItem_DoubleClick(object sender, 
            MouseButtonEventArgs e)
        {
            ListViewItem item = sender as ListViewItem;

            if (item != null)
            {
                DocumentInfo document = item.Content as DocumentInfo;

                if (document != null)
                {
                    this.OnDisplaySettingItemDoubleClick(document);

                    // Marking the event handled stops further handlers on the route from reacting
                    // to the same double-click.
                    e.Handled = true;
                }
            }
        }

        #endregion // Event Handling


        #region Protected Methods

        /// <summary>
        /// Occurs after the user double clicked the display setting in 
        /// the display setting manager control.
        /// </summary>
        /// <param name="documentInfo">
        /// Contains information about the clicked display setting.
        /// </param>
        private void OnDisplaySettingItemDoubleClick(DocumentInfo documentInfo)
        {
            // A static call, so applying works even when DataContext holds no view model.
            DisplaySettingManagerViewModel.ApplyDisplaySetting(documentInfo);
        }

        #endregion // Protected Methods


        #region Menu Handling

        private void CanSaveDisplaySettingAsExecute(object sender, 
            CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = this.CanSaveDisplaySettingAs();
        }

        private void SaveDisplaySettingAsExecuted(object sender, 
            ExecutedRoutedEventArgs e)
        {
            // Repeats the CanExecute condition. If the dialog is closed without a choice, the
            // nullable result is treated as false and nothing is saved.
            if (!this.CanSaveDisplaySettingAs())
                return;

            DisplaySettingManagerViewModel viewModel =
                this.DataContext as DisplaySettingManagerViewModel;

            if (viewModel != null)
            {
                SaveFileDialog dialog = new SaveFileDialog();

                // If no folder is stored yet and the application environment exists, the user data
                // folder joined with the display setting subfolder is stored under the same option
                // key. The dialog is then shown with that key, so later runs find the value.
                string sDocumentPath = Options.Instance.GetValue("DisplaySettingPath", null);
                if (String.IsNullOrEmpty(sDocumentPath) && ApplicationEnvironment.Instance != null)
                {
                    sDocumentPath = Path.Combine(ApplicationEnvironment.Instance.GetFolderPath(SpecialFolder.UserData), 
                        DisplaySettingDocumentCollection.SubFolder);
                    Options.Instance.SetValue("DisplaySettingPath", sDocumentPath);
                }

                // Configure save file dialog box.
                dialog.Title = Localizer.Instance.GetString("DisplaySettingManagerControl_SaveAsDialogTitle", "Save Selected Display Settings as");
                
                // Default file extension
                string defaultExtension = ".czdsp";
                // If the extension were written without its dot, for example czdsp, it becomes
                // .czdsp, so the filter and file name below both read *.czdsp.
                if (defaultExtension.StartsWith(".", StringComparison.CurrentCulture) == false)
                    defaultExtension = "." + defaultExtension;

                // Filter document files
                string filter = "Display setting file|*" + defaultExtension;
                dialog.Filter = new CommonFileDialogFilterCollection(filter).ToString();
                // Presetting the name to "*.czdsp" starts the dialog with a wildcard name for that
                // extension.
                dialog.FileName = "*" + defaultExtension;

                // Show save file dialog box
                bool? selected = dialog.ShowDialog(System.Windows.Application.Current.MainWindow, "DisplaySettingPath");

                // Process save file dialog box results.
                if (selected.GetValueOrDefault(false) == true)
                {
                    // Save document.
                    viewModel.SaveDisplaySettingAs(dialog.FileName);
                }
            }
        }

        /// <summary>
        /// Save-as needs a view model and a selected document; unlike delete, it does not care
        /// where the document is stored.
        /// </summary>
        private bool CanSaveDisplaySettingAs()
        {
            // Is DisplaySettingManagerViewModel available?
            DisplaySettingManagerViewModel viewModel =
                this.DataContext as DisplaySettingManagerViewModel;

            // Is a document selected?
            return viewModel != null && viewModel.SelectedDisplaySettingDocument != null;
        }

        private void CanDeleteDisplaySettingExecute(object sender, 
            CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = this.CanDeleteDisplaySetting();
        }

        private void DeleteDisplaySettingExecuted(object sender, 
            ExecutedRoutedEventArgs e)
        {
            if (!this.CanDeleteDisplaySetting())
                return;

            DisplaySettingManagerViewModel viewModel =
                this.DataContext as DisplaySettingManagerViewModel;

            if (viewModel != null)
            {
                // Confirm the deleting to user.
                MessageBoxResult result = ExtendedMessageBox.Show(
                    Localizer.Instance.GetString("DisplaySettingManagerControl_ConfirmDocumentDeletionMessage", 
                        "Are you sure you want to delete the selected display settings?"), 
                    Localizer.Instance.GetString("DisplaySettingManagerControl_ConfirmDocumentDeletionTitle", 
                        "Confirm Display Settings Document Deletion"), 
                    MessageBoxButton.YesNo);

                // Any answer other than Yes, including closing the box, cancels the deletion.
                if (result != MessageBoxResult.Yes)
                    return; // Cancel deleting.

                viewModel.DeleteDisplaySetting();
            }
        }

        private bool CanDeleteDisplaySetting()
        {          
            // Is DisplaySettingManagerViewModel already available?
            DisplaySettingManagerViewModel viewModel =
                this.DataContext as DisplaySettingManagerViewModel;

            // A selected document stored in the ApplicationData special folder cannot be deleted;
            // only documents in other folders can.
            if (viewModel != null)
            {
                // Get the selected document
                DocumentInfo documentInfo = viewModel.SelectedDisplaySettingDocument;

                // Is a document selected?
                if (documentInfo != null)
                    return (documentInfo.SpecialFolder != SpecialFolder.ApplicationData);
            }
            return false;
        }

        #endregion // Menu Handling
    }
}
