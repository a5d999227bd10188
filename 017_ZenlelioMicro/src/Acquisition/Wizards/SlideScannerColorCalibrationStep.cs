// Added (absent from the first commit): the color calibration step of the slide scanner calibration wizard. The color
// profile is imported by the prepare step (to ColorCalibrationFilename); this step tells whether it is there and lets the
// wizard go on only then.
namespace Zenlelio.Micro.Acquisition.Wizards {
  using System;
  using System.Windows.Media;
  using Zenlelio.Micro.Application.Wizards;

  internal class SlideScannerColorCalibrationStep : SlideScannerWizardStep {
    internal SlideScannerColorCalibrationStep(SlideScannerCalibrationWizard parentWizard, Type control, string title)
      : base(parentWizard, control, title) {
    }

    protected override bool HavePrerequisites {
      get { return this.Wizard.prepareStep.HaveColorProfile; }
    }

    protected override void BeginStepCore(WizardStepOptions stepOptions) {
      base.BeginStepCore(stepOptions);

      bool haveColorProfile = this.HavePrerequisites;
      this.StatusColor = haveColorProfile ? Brushes.LawnGreen : Brushes.OrangeRed;
      this.StatusMessage = this.Wizard.HaveColorProfileMessage;
      this.CanMoveToNextStep = haveColorProfile;
      if (haveColorProfile && this.IsLastEnabledStep) {
        this.ParentWizard.IsFinishEnabled = true;
      }
    }
  }
}
