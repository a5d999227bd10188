/*
 * Opening step of the analysis wizard: on entry it subscribes to the class view model's
 * setting-changed event and starts that view model under the step name "Start", and on exit it
 * ends the view model and unsubscribes, so the Next button only follows setting changes while this
 * step is active.
 */
using System;
using Zenlelio.Micro.Analyzing.Regions;
using Zenlelio.Micro.Analyzing.ViewModels;
using Zenlelio.Micro.Application.Wizards;
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.Analyzing.Controls
{
  [AnalysisWizardStep("Start", typeof(AnalysisWizardStepStart), typeof(AnalysisWizardStepStartControl))]
  public class AnalysisWizardStepStart : AnalysisWizardStepBase
  {
    public const string Key = "Start";

    public AnalysisWizardStepStart(WizardBase parentWizard, Type control, string title)
      : base(parentWizard, control, title)
    {
      this.HelpId = "9001";
      // Next starts enabled and is only switched afterwards by
      // ClassViewModel_ImageAnalysisSettingChanged.
      this.CanMoveToNextStep = true;
    }

    /// <summary>
    /// The as cast yields null when the wizard's view model is of another type.
    /// </summary>
    private ClassViewModel ClassViewModel
    {
      get => this.ViewModel as ClassViewModel;
    }

    protected override void BeginStepCore(WizardStepOptions stepOptions)
    {
      bool forward = stepOptions.StepDirection == WizardStepDirection.Forward;
      this.ClassViewModel.ImageAnalysisSettingChanged += new EventHandler<ImageAnalysisSettingChangedEventArgs>(this.ClassViewModel_ImageAnalysisSettingChanged);
      this.ClassViewModel.BeginViewModel(forward, "Start");
    }

    protected override void EndStepCore(WizardStepOptions stepOptions)
    {
      bool forward = stepOptions.StepDirection == WizardStepDirection.Forward;
      // Leaving forward with no setting chosen makes Finish available only if this step is the
      // wizard's last one.
      if (forward && this.ClassViewModel.ImageAnalysisSetting == null)
        this.ParentWizard.IsFinishEnabled = this.IsLastStep;
      this.ClassViewModel.EndViewModel(forward);
      // Removal with a fresh delegate works because delegates compare by target and method;
      // without it each re-entry would add another handler.
      this.ClassViewModel.ImageAnalysisSettingChanged -= new EventHandler<ImageAnalysisSettingChangedEventArgs>(this.ClassViewModel_ImageAnalysisSettingChanged);
    }

    protected override object GetViewModelCore() => this.AnalysisWizard1.ClassViewModel;

    private void ClassViewModel_ImageAnalysisSettingChanged(
      object sender,
      ImageAnalysisSettingChangedEventArgs e)
    {
      this.CanMoveToNextStep = e.IsStepEnabled;
    }
  }
}
