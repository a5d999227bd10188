/*
 * Code-behind that keeps five toggle buttons (autofocus, auto exposure, live, continuous, snap) in
 * step with an IExperimentActionsViewModel taken from the DataContext. On Loaded it subscribes to
 * the view model's PropertyChanged and syncs every button; each matching property change then
 * refreshes only its own button. Each refresh sets the button's IsStarted flag and swaps its
 * command between the Start and Stop routed commands opened by name from
 * ApplicationCommandManager. Unloaded removes the subscription again.
 */
using System;
using System.ComponentModel;
using System.Windows;
using Zenlelio.Micro.Application;
using Zenlelio.Micro.CoreControls;
using Zenlelio.Micro.Devices.ViewModels;

namespace Zenlelio.Micro.Acquisition.Controls
{
   /// <summary>
   /// Demonstration for a method sharing a single box within one tab for different device models.
   /// <seealso cref="OcularGeneralControl"/>
   /// </summary>
   public partial class OcularActionButtonsControl : ExtendedUserControl
   {
      public OcularActionButtonsControl()
      {
         InitializeComponent();
      }

      private void OnLoaded(object sender, RoutedEventArgs e)
      {
         // Loaded can fire more than once, so the earlier subscription is removed before the view
         // model is read again.
         if(immediateExperimentViewModel != null) {
            immediateExperimentViewModel.PropertyChanged -= ImmediateExperimentViewModel_PropertyChanged;
         }

         // The DataContext is read only here, so a DataContext that changes while loaded is picked
         // up at the next Loaded.
         immediateExperimentViewModel = DataContext as IExperimentActionsViewModel;
         if(immediateExperimentViewModel != null) {
            immediateExperimentViewModel.PropertyChanged += ImmediateExperimentViewModel_PropertyChanged;

            // Syncs all buttons to the current state, since PropertyChanged is raised only for
            // later changes.
            UpdateAutofocusButton();
            UpdateAutoExposureButton();
            UpdateLiveButton();
            UpdateContinuousButton();
            UpdateSnapButton();
         }
      }

      /// <summary>
      /// The field is kept after unsubscribing so the next Loaded can find it and subscribe again.
      /// </summary>
      private void OnUnloaded(object sender, RoutedEventArgs e)
      {
         if(immediateExperimentViewModel != null) {
            immediateExperimentViewModel.PropertyChanged -= ImmediateExperimentViewModel_PropertyChanged;
         }
      }

      private void ImmediateExperimentViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
      {
         if(immediateExperimentViewModel == null) {
            return;
         }


         // Property names are compared ordinally; each match refreshes one button and returns, and
         // any other property name is ignored.
         if(e.PropertyName.Equals("IsAutofocusRunning", StringComparison.Ordinal)) // PRQA S 3380
         {
            UpdateAutofocusButton();
            return;
         }

         if(e.PropertyName.Equals("IsAutoExposureRunning", StringComparison.Ordinal)) // PRQA S 3380
         {
            UpdateAutoExposureButton();
            return;
         }

         if(e.PropertyName.Equals("IsLiveRunning", StringComparison.Ordinal)) // PRQA S 3380
         {
            UpdateLiveButton();
            return;
         }

         if(e.PropertyName.Equals("IsContinuousRunning", StringComparison.Ordinal)) // PRQA S 3380
         {
            UpdateContinuousButton();
            return;
         }

         if(e.PropertyName.Equals("IsSnapRunning", StringComparison.Ordinal)) // PRQA S 3380
         {
            UpdateSnapButton();
         }
      }

      /// <summary>
      /// Example: with IsAutofocusRunning true the button shows as started and its command becomes
      /// StopAutoFocus, so the next click stops it; with false it shows as stopped and gets
      /// StartAutoFocus. The four methods below follow the same pattern.
      /// </summary>
      private void UpdateAutofocusButton()
      {
         if(immediateExperimentViewModel.IsAutofocusRunning)
         {
            autoFocusButton.IsStarted = true;
            autoFocusButton.Command =
               ApplicationCommandManager.Instance.OpenRoutedCommand("StopAutoFocus");
         }
         else {
            autoFocusButton.IsStarted = false;
            autoFocusButton.Command =
               ApplicationCommandManager.Instance.OpenRoutedCommand("StartAutoFocus");
         }
      }

      private void UpdateAutoExposureButton()
      {
         if(immediateExperimentViewModel.IsAutoExposureRunning)
         {
            autoExposureButton.IsStarted = true;
            autoExposureButton.Command =
               ApplicationCommandManager.Instance.OpenRoutedCommand("StopAutoExposure");
         }
         else {
            autoExposureButton.IsStarted = false;
            autoExposureButton.Command =
               ApplicationCommandManager.Instance.OpenRoutedCommand("StartAutoExposure");
         }
      }

      private void UpdateLiveButton()
      {
         if(immediateExperimentViewModel.IsLiveRunning)
         {
            liveButton.IsStarted = true;
            liveButton.Command =
               ApplicationCommandManager.Instance.OpenRoutedCommand("StopLive");
         }
         else {
            liveButton.IsStarted = false;
            liveButton.Command =
               ApplicationCommandManager.Instance.OpenRoutedCommand("StartLive");
         }
      }

      private void UpdateContinuousButton()
      {
         if(immediateExperimentViewModel.IsContinuousRunning)
         {
            continuousButton.IsStarted = true;
            continuousButton.Command =
               ApplicationCommandManager.Instance.OpenRoutedCommand("StopContinuous");
         }
         else {
            continuousButton.IsStarted = false;
            continuousButton.Command =
               ApplicationCommandManager.Instance.OpenRoutedCommand("StartContinuous");
         }
      }

      private void UpdateSnapButton()
      {
         if(immediateExperimentViewModel.IsSnapRunning)
         {
            snapButton.IsStarted = true;
            snapButton.Command =
               ApplicationCommandManager.Instance.OpenRoutedCommand("StopSnap");
         }
         else {
            snapButton.IsStarted = false;
            snapButton.Command =
               ApplicationCommandManager.Instance.OpenRoutedCommand("StartSnap");
         }
      }

      /// <summary>
      /// View model currently subscribed to; null when the DataContext is not an
      /// IExperimentActionsViewModel.
      /// </summary>
      private IExperimentActionsViewModel immediateExperimentViewModel;
   }
}
