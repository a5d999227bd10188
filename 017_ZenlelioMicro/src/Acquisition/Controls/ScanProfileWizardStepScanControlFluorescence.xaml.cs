/*
 * Keeps the live, snap and autofocus buttons of the fluorescence scan step in step with the
 * running flags of the wizard's TransactedExperimentViewModel. Each load drops the old
 * subscription and takes that view model only when the wizard in DataContext reports fluorescence.
 * It then subscribes and sets the live, snap and autofocus buttons at once; unloading unsubscribes.
 * Each button switches between a started state with the stop command and an idle state with the
 * start command, both opened by name from ApplicationCommandManager.
 */
#region using
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

using Zenlelio.Micro.Acquisition.ViewModels;
using Zenlelio.Micro.Application;
using Zenlelio.Micro.Diagnostics;
using Zenlelio.Micro.Reflection;
#endregion

namespace Zenlelio.Micro.Acquisition.Controls
{
  /// <summary>
  /// Scan profile wizard fluorescence scan control. Shows the scan control block with additionally fluorescence support like an autofocus function.
  /// </summary>  
  [SupportsAdvancedMode(true)]
  public partial class ScanProfileWizardStepScanControlFluorescence : CoreControls.ExtendedUserControl
  {
    #region Members
    /// <summary>
    /// Null when the DataContext is not a fluorescence ScanProfileWizard. The Update methods read
    /// it without a check, so they are called only after it is known to be set.
    /// </summary>
    private TransactedExperimentViewModel transactedExperimentViewModel;
    #endregion
    
    #region Construction
    public ScanProfileWizardStepScanControlFluorescence()
    {
      InitializeComponent();
      ObjectObserver.Instance.Register(this);
    }
    #endregion

    #region Event Handlers
    private void OnLoaded(object sender, RoutedEventArgs e)
    {
      if (transactedExperimentViewModel != null)
      {
        // A new delegate instance still removes the earlier one, since delegates compare equal by
        // target and method. This stops a second subscription when the control loads again.
        transactedExperimentViewModel.PropertyChanged -= new PropertyChangedEventHandler(TransactedExperimentViewModel_PropertyChanged);
      }

      var wizard = DataContext as Acquisition.Wizards.ScanProfileWizard;
      transactedExperimentViewModel = ((wizard != null) && (wizard.IsFluorescense)) ? wizard.TransactedExperimentVM : null;

      if (transactedExperimentViewModel != null)
      {
        transactedExperimentViewModel.PropertyChanged += new PropertyChangedEventHandler(TransactedExperimentViewModel_PropertyChanged);
        UpdateLiveButton();
        UpdateSnapButton();
        UpdateAutofocusButton();
      }
    }

    private void OnUnloaded(object sender, RoutedEventArgs e)
    {
      if (transactedExperimentViewModel != null)
        transactedExperimentViewModel.PropertyChanged -= new PropertyChangedEventHandler(TransactedExperimentViewModel_PropertyChanged);
    }

    void TransactedExperimentViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
    {
      // Ignores a notification that arrives while no view model is held.
      if (transactedExperimentViewModel == null)
      {
        return;
      }

      if (e.PropertyName.Equals("IsLiveRunning", StringComparison.Ordinal))
      {
        UpdateLiveButton();
      }
      else if (e.PropertyName.Equals("IsSnapRunning", StringComparison.Ordinal))
      {
        UpdateSnapButton();
      }
      else if (e.PropertyName.Equals("IsAutofocusRunning", StringComparison.Ordinal))
      {
        UpdateAutofocusButton();
      }
    }

    private void UpdateLiveButton()
    {
      if (transactedExperimentViewModel.IsLiveRunning)
      {
        // IsStarted and Command are always set together, so the button's look and its action
        // cannot disagree.
        this.liveButton.IsStarted = true;
        this.liveButton.Command = ApplicationCommandManager.Instance.OpenRoutedCommand("StopLive");
      }
      else
      {
        this.liveButton.IsStarted = false;
        this.liveButton.Command = ApplicationCommandManager.Instance.OpenRoutedCommand("StartLive");
      }
    }
    private void UpdateSnapButton()
    {
      if (transactedExperimentViewModel.IsSnapRunning)
      {
        this.snapButton.IsStarted = true;
        this.snapButton.Command = ApplicationCommandManager.Instance.OpenRoutedCommand("StopSnap");
      }
      else
      {
        this.snapButton.IsStarted = false;
        this.snapButton.Command = ApplicationCommandManager.Instance.OpenRoutedCommand("StartSnap");
      }
    }
    private void UpdateAutofocusButton()
    {
      if (transactedExperimentViewModel.IsAutofocusRunning)
      {
        this.autoFocusButton.IsStarted = true;
        this.autoFocusButton.Command = ApplicationCommandManager.Instance.OpenRoutedCommand("StopAutoFocus");
      }
      else
      {
        this.autoFocusButton.IsStarted = false;
        this.autoFocusButton.Command = ApplicationCommandManager.Instance.OpenRoutedCommand("StartAutoFocus");
      }
    }
    #endregion
  }
}
