/*
 * Drives the sample holder calibration wizard step that checks the holder's global support points,
 * using the verification view model held by the parent wizard's tiles view model. The constructor
 * fetches that view model and prepares it without a window. BeginStepCore and EndStepCore register
 * and unregister its tiles events, so they are heard only while the step is shown.
 * ApplySettingsToViewModel finishes the check and writes each verified height back into the
 * template.
 */
using System;
using Zenlelio.Micro.Acquisition.ViewModels;
using Zenlelio.Micro.Application.Wizards;

namespace Zenlelio.Micro.Acquisition.Wizards
{
    public class VerifyGlobalSupportPointsWizardStep : WizardStepBase
    {
        #region Fields

        private VerifySupportPointsViewModel verifySupportPointsViewModel;

        #endregion Fields
        #region Constructors
        
        public VerifyGlobalSupportPointsWizardStep(WizardBase parentWizard, Type control, string title) : base(parentWizard, control, title)
        {
            // The parent must be a SampleHolderCalibrationWizard: with any other type the as cast
            // yields null and the member access throws.
            this.verifySupportPointsViewModel = (parentWizard as SampleHolderCalibrationWizard).TilesViewModel.VerifySupportPointsViewModel;
            this.verifySupportPointsViewModel.PrepareGlobalSupportPointsVerificationWithoutWindow(true);
        } 

        #endregion Constructors
        #region Properties

        public VerifySupportPointsViewModel VerifySupportPointsViewModel
        {
            get { return this.verifySupportPointsViewModel; }
        } 

        #endregion Properties
        #region Methods

        /// <summary>
        /// Unhooks the same tiles events as EndStepCore, for teardown when the step is dropped
        /// without ending normally.
        /// </summary>
        internal void Uninitialize()
        {
            verifySupportPointsViewModel.UnregisterTilesViewModelEvents();
        }

        internal void ApplySettingsToViewModel()
        {
            this.verifySupportPointsViewModel.FinishVerifySupportPoints();

            SampleHolderTemplate template = (this.ParentWizard as SampleHolderCalibrationWizard).TilesViewModel.Template;

            // Points whose id has no match in the template keep their current object and Z
            // untouched.
            foreach (VerifiableSupportPoint point in this.verifySupportPointsViewModel.GlobalSupportPoints)
            {
                SupportPoint sp = point.SupportPoint as SupportPoint;
                SupportPoint foundSp = FindSupportPointWithId(template, sp.Id);

                if (null != foundSp)
                {
                    foundSp.Z = sp.Z;

                    // Rebinding to the template's own object makes later edits through this entry
                    // change the template directly.
                    point.SupportPoint = foundSp;
                }
            }
        }

        protected override void BeginStepCore(WizardStepOptions stepOptions)
        {
            this.verifySupportPointsViewModel.RegisterTilesViewModelEvents();
        }

        protected override void EndStepCore(WizardStepOptions stepOptions)
        {
            this.verifySupportPointsViewModel.UnregisterTilesViewModelEvents();
        }

        /// <summary>
        /// Linear scan returning the first point with the id, or null when none matches.
        /// </summary>
        private static SupportPoint FindSupportPointWithId(SampleHolderTemplate template, long id)
        {
            foreach (SupportPoint sp in template.SupportPoints)
            {
                if (sp.Id == id)
                {
                    return sp;
                }
            }

            return null;
        }

        #endregion Methods

    }
}
