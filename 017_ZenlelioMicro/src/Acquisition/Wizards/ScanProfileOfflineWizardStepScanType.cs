/*
 * Shows the scan type step, where the main profile choices are made on the parent wizard, which
 * also serves as the view model. It keeps no state of its own. On entry it sets the help id by
 * fluorescence, clears the document container and shows a status text; on exit it does nothing.
 */
using System;
using System.Windows;
using Zenlelio.Micro.Acquisition.ViewModels;
using Zenlelio.Micro.Application.Wizards;
using Zenlelio.Micro.Devices;
using Zenlelio.Micro.Diagnostics;

namespace Zenlelio.Micro.Acquisition.Wizards
{
  public class ScanProfileOfflineWizardStepScanType : WizardStepBase
  {
    ScanProfileOfflineWizard wizscanProfileWizard;
    
    private static readonly ILog2 log = Log4NetWrapper.GetLogger(typeof(ScanProfileOfflineWizard));

    public ScanProfileOfflineWizardStepScanType(WizardBase parentWizard, Type control, string title)
      : base(parentWizard, control, title)
    {
      // force enable so that the execution and abort buttons will be enabled
      wizscanProfileWizard = parentWizard as ScanProfileOfflineWizard;

      // Finish and Next are enabled from construction on, so this step never blocks navigation.
      this.ParentWizard.IsFinishEnabled = true;
      this.CanMoveToNextStep = true;
    }

    protected override void BeginStepCore(WizardStepOptions stepOptions)
    {
      if (log.IsDebugEnabled)
      {
        log.Debug("ScanProfileOfflineWizardStepScanType: BeginStepCore!");
      }

      wizscanProfileWizard.HelpId = wizscanProfileWizard.IsFluorescense ? "9056" : "9050";

      wizscanProfileWizard.DocumentContainer = null;
      wizscanProfileWizard.CurrentStatusText = Localizer.Instance.GetString("AdvancedScanProfileWizardMainControl_StatusScanType", "Please adjust the main configuration points of this scan profile on this page.");
    }

    protected override object GetViewModelCore()
    {
      return this.ParentWizard;
    }

    /// <summary>
    /// Leaving this step saves and validates nothing.
    /// </summary>
    protected override void EndStepCore(WizardStepOptions stepOptions)
    {
    }
  }
}
