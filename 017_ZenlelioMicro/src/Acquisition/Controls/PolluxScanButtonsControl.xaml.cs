/*
 * Keeps the preview and full-scan buttons in step with a PolluxScanViewModel taken from the
 * DataContext, and routes the default-profile control's add, edit and new events to the profile
 * wizards. OnLoaded takes the view model and subscribes to its PropertyChanged event and to the
 * profile control's events, and OnUnloaded detaches them again. PropertyChanged then drives the
 * button states and profile refreshes. Every wizard is opened only while ScanManager reports the
 * scanner as idle.
 */
namespace Zenlelio.Micro.Acquisition.Controls
{
   #region Using Directives

   using System;
   using System.ComponentModel;
   using System.Windows;

   using Zenlelio.Micro.Acquisition.ViewModels;
   using Zenlelio.Micro.Application;
   using Zenlelio.Micro.Controls;
   using Zenlelio.Micro.CoreControls;
   using Zenlelio.Micro.Reflection;

   #endregion

   /// <summary>
   /// Interaction logic for PolluxScanButtonsControl.
   /// </summary>
   [SupportsAdvancedMode(false)]
   public partial class PolluxScanButtonsControl : ExtendedUserControl
   {
      #region Fields

      /// <summary>
      /// Set on each Loaded from the DataContext. It stays null when the DataContext is not a
      /// PolluxScanViewModel, and it is kept after Unloaded so the next Loaded can detach from it.
      /// </summary>
      private PolluxScanViewModel polluxScanViewModel;

      #endregion

      #region Constructors and Destructors

      /// <summary>
      /// Initializes a new instance of the <see cref="PolluxScanButtonsControl" /> class.
      /// </summary>
      public PolluxScanButtonsControl()
      {
         this.InitializeComponent();
      }

      #endregion

      #region Methods

      private void OnLoaded(object sender, RoutedEventArgs e)
      {
         // Loaded can fire more than once in WPF, so the handler comes off the old view model
         // before a possibly different DataContext is taken.
         if (this.polluxScanViewModel != null)
         {
            this.polluxScanViewModel.PropertyChanged -= this.PolluxScanViewModel_PropertyChanged;
         }

         this.polluxScanViewModel = this.DataContext as PolluxScanViewModel;

         if (this.polluxScanViewModel != null)
         {
            this.polluxScanViewModel.PropertyChanged += this.PolluxScanViewModel_PropertyChanged;

            // Both buttons are set here from the current running state.
            this.UpdatePolluxStartPreviewScanButton();
            this.UpdatePolluxStartScanButton();
         }

         // Removing each handler before adding it keeps exactly one subscription per event,
         // however often Loaded runs.
         this.defaultProfileControl.ItemAdded -= this.DefaultProfileControl_ItemAdded;
         this.defaultProfileControl.ItemAdded += this.DefaultProfileControl_ItemAdded;
         this.defaultProfileControl.Edit -= this.DefaultProfileControl_Edit;
         this.defaultProfileControl.Edit += this.DefaultProfileControl_Edit;
         this.defaultProfileControl.Edit1 -= this.DefaultProfileControl_Edit1;
         this.defaultProfileControl.Edit1 += this.DefaultProfileControl_Edit1;
         this.defaultProfileControl.New1 -= this.DefaultProfileControl_New1;
         this.defaultProfileControl.New1 += this.DefaultProfileControl_New1;
      }

      private void OnUnloaded(object sender, RoutedEventArgs e)
      {
         if (this.polluxScanViewModel != null)
         {
            this.polluxScanViewModel.PropertyChanged -= this.PolluxScanViewModel_PropertyChanged;
         }

         this.defaultProfileControl.ItemAdded -= this.DefaultProfileControl_ItemAdded;
         this.defaultProfileControl.Edit -= this.DefaultProfileControl_Edit;
         this.defaultProfileControl.Edit1 -= this.DefaultProfileControl_Edit1;
         this.defaultProfileControl.New1 -= this.DefaultProfileControl_New1;
      }

      private void PolluxScanViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
      {
         if (this.polluxScanViewModel == null)
         {
            return;
         }

         // Either running flag updates both buttons, because each button reads only its own flag
         // and the cost is small.
         if (e.PropertyName.Equals("IsPreviewScanRunning") || e.PropertyName.Equals("IsScanRunning"))
         {
            this.UpdatePolluxStartPreviewScanButton();
            this.UpdatePolluxStartScanButton();
         }
         else if (e.PropertyName.Equals("DefaultProfile"))
         {
            // A new default profile only needs the list to reload; the buttons do not depend on
            // it.
            this.defaultProfileControl.RefreshItems();
         }
      }
      
      private void UpdatePolluxStartPreviewScanButton()
      {
         if (this.polluxScanViewModel.IsPreviewScanRunning)
         {
            // IsStarted true puts the button in its stop state, and the tooltip tells the user
            // that a click now stops the scan.
            this.PolluxStartPreviewScanButton.IsStarted = true;
            this.PolluxStartPreviewScanButton.ToolTip = "Stops the running preview scan.";
         }
         else
         {
            this.PolluxStartPreviewScanButton.IsStarted = false;
            this.PolluxStartPreviewScanButton.ToolTip = "Starts a preview scan of the selected slides.";
         }
      }

      private void UpdatePolluxStartScanButton()
      {
         if (this.polluxScanViewModel.IsScanRunning)
         {
            this.PolluxStartScanButton.IsStarted = true;
            this.PolluxStartScanButton.ToolTip = "Stops the running scan process.";
         }
         else
         {
            this.PolluxStartScanButton.IsStarted = false;
            this.PolluxStartScanButton.ToolTip = "Starts a scan of all selected slides.";
         }
      }

      private void DefaultProfileControl_ItemAdded(object sender, RoutedEventArgs e)
      {
         DataCategoryControl control = sender as DataCategoryControl;
         // Routed events from any other DataCategoryControl pass through untouched and stay
         // unhandled.
         if (control != null && control == this.defaultProfileControl)
         {
            // Refreshing before reading SelectedItem means the newly added item is in the list
            // when the selection is read.
            this.defaultProfileControl.RefreshItems();

            // The event is marked handled even when nothing is selected or the scanner is busy, so
            // it never reaches outer handlers.
            e.Handled = true;

            ScanProfile profile = this.defaultProfileControl.SelectedItem as ScanProfile;
            if (profile != null)
            {
               // The tuple holds no slide, a flag read as "scanner not idle", and the profile.
               // IsIdle is read again below, so the wizard opens only if that second read is true.
               Tuple<SlideItem, bool, ScanProfile> data = new Tuple<SlideItem, bool, ScanProfile>(null, !ScanManager.Instance.IsIdle, profile);

               if (ScanManager.Instance.IsIdle)
               {
                  ApplicationContext.Current.ShowWizard("ScanProfileWizard", data);
               }
            }
         }
      }

      private void DefaultProfileControl_Edit(object sender, RoutedEventArgs e)
      {
         DataCategoryControl control = sender as DataCategoryControl;
         if (control != null && control == this.defaultProfileControl)
         {
            // Editing skips the refresh, since the list has not changed.
            e.Handled = true;

            ScanProfile profile = this.defaultProfileControl.SelectedItem as ScanProfile;
            if (profile != null)
            {
               Tuple<SlideItem, bool, ScanProfile> data = new Tuple<SlideItem, bool, ScanProfile>(null, !ScanManager.Instance.IsIdle, profile);

               if (ScanManager.Instance.IsIdle)
               {
                  ApplicationContext.Current.ShowWizard("ScanProfileWizard", data);
               }
            }
         }
      }

      private void DefaultProfileControl_Edit1(object sender, RoutedEventArgs e)
      {
         DataCategoryControl control = sender as DataCategoryControl;
         if (control != null && control == this.defaultProfileControl)
         {
            e.Handled = true;

            ScanProfile profile = this.defaultProfileControl.SelectedItem as ScanProfile;
            if (profile != null)
            {
               Tuple<SlideItem, bool, ScanProfile> data = new Tuple<SlideItem, bool, ScanProfile>(null, !ScanManager.Instance.IsIdle, profile);

               if (ScanManager.Instance.IsIdle)
               {
                  // Same selection and tuple as Edit, but this event opens the
                  // EasyScanProfileWizard instead.
                  ApplicationContext.Current.ShowWizard("EasyScanProfileWizard", data);
               }
            }
         }
      }

      private void DefaultProfileControl_New1(object sender, RoutedEventArgs e)
      {
         // Unlike the other handlers, this one does not check the sender, and it passes the view
         // model itself, which is null when the DataContext was not a PolluxScanViewModel.
         e.Handled = true;

         if (ScanManager.Instance.IsIdle)
         {
            ApplicationContext.Current.ShowWizard("SmartScanProfileSelection", this.polluxScanViewModel);
         }
      }

      #endregion
   }
}
