/*
 * Implements the wizard step where the user sets specimen thickness and whether to acquire a
 * z-stack, then writes those choices into the work scan profile's experiments. BeginStepCore
 * computes the optimal z spacing and copies TlFlashIntensity onto the focus-map setup. The
 * IsZStack setter switches brightfield acquisition between the line-scan and focus-map dimension
 * setups. EndStepCore turns thickness and spacing into a centred stack range and widens the
 * fine-focus search range if it is too narrow. If EDF post-processing is still enabled at that
 * point, it also stores the EDF parameters. Private properties find the experiment, its first
 * acquisition block and its dimension setups on first access, and most of them cache what they
 * find.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Data;
using Zenlelio.Micro.Devices.ViewModels;
using Zenlelio.Micro.Diagnostics;

namespace Zenlelio.Micro.Acquisition.Wizards
{
    /// <summary>
    /// This step of the easy scan profile wizard defines the small z-stack aquisition.
    /// </summary>
    public class EasyScanProfileWizardStepZStackDefinition : Application.Wizards.WizardStepBase
    {
        /// <summary>
        /// Messages from this step are logged under the EasyScanProfileWizard type, so they appear
        /// alongside the wizard's own log entries.
        /// </summary>
        private static readonly ILog2 log = Log4NetWrapper.GetLogger(typeof (EasyScanProfileWizard));

        /// <summary>
        /// Stays null if the parent wizard is not an EasyScanProfileWizard; almost every member
        /// dereferences it, so this step then throws a NullReferenceException on first use.
        /// </summary>
        private EasyScanProfileWizard wizard;
        /// <summary>
        /// Created once in BeginStepCore and bound to the scan experiment that exists at that
        /// moment; later visits reuse it.
        /// </summary>
        private ViewModels.ExperimentOptimalDistanceProvider optimalDistanceProvider;
        private HardwareExperiment scanExperiment;
        private AcquisitionBlock acquisitionBlock;
        private FocusMapSetup focusSetup;
        /// <summary>
        /// Refilled on every read of FocusSetupTriggeredFineFocus, so it is not a cache; if a later
        /// lookup fails, the value from an earlier successful lookup is returned.
        /// </summary>
        private FocusMapSetup focusSetupTriggeredFineFocus;
        private LineScanSetup lscanSetup;
        private DimensionSetup lineScanSetup;
        private DimensionSetup focusMapSetup;
        private MultiTrackSetup multiTrackSetup;
        /// <summary>
        /// Like focusSetupTriggeredFineFocus, this is rewritten on each read of
        /// SoftwareAutoFocusParameter and keeps the last found value.
        /// </summary>
        private Devices.Compounds.SoftwareAutofocusParameters autofocusParameter;

        /// <summary>
        /// Default thickness in micrometres; the Thickness setter stores any value and does not
        /// clamp it to MinThickness or MaxThickness.
        /// </summary>
        private float thicknessOfSpecimen = 5.0f;
        /// <summary>
        /// Positive infinity means no optimal spacing could be determined; EndStepCore then gets
        /// totalRange / ∞ = 0, so levels = 1.
        /// </summary>
        private double optimalDistance = double.PositiveInfinity;

        /// <summary>
        /// Initializes a new instance of the <see cref="EasyScanProfileWizardStepZStackDefinition" /> class.
        /// </summary>
        /// <param name="parentWizard">The parent wizard.</param>
        /// <param name="control">The control.</param>
        /// <param name="title">The title.</param>
        public EasyScanProfileWizardStepZStackDefinition(Application.Wizards.WizardBase parentWizard, Type control, string title)
            : base(parentWizard, control, title)
        {
            this.wizard = this.ParentWizard as EasyScanProfileWizard;
        }

        /// <summary>
        /// Gets the wizard underlying this step. Currently, it is always of type <see cref="EasyScanProfileWizard"/>.
        /// </summary>
        /// <value>
        /// The wizard.
        /// </value>
        public EasyScanProfileWizard Wizard
        {
            get
            {
                return this.wizard;
            }
        }

        /// <summary>
        /// Gets or sets the thickness of specimen.
        /// </summary>
        /// <value>
        /// The thickness in micrometer.
        /// </value>
        public float Thickness
        {
            get
            {
                return this.thicknessOfSpecimen;
            }
            set
            {
                // Exact float comparison, so PropertyChanged is raised only on a real change.
                if (this.thicknessOfSpecimen != value)
                {
                    this.thicknessOfSpecimen = value;
                    this.OnPropertyChanged("Thickness");
                }
            }
        }

        /// <summary>
        /// Gets the minimum thickness.
        /// </summary>
        /// <returns>
        /// The minimum thickness.
        /// </returns>
        public float MinThickness
        {
            get
            {
                return 0.5f; // micrometer
            }
        }

        /// <summary>
        /// Gets the maximum thickness.
        /// </summary>
        /// <returns>
        /// The maximum thickness.
        /// </returns>
        public float MaxThickness
        {
            get
            {
                return 400f; // micrometer
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is z-stack.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is z-stack; otherwise, <c>false</c>.
        /// </value>
        public bool IsZStack
        {
            get
            {
                // The flag is stored on the work scan profile, not in this step, so it stays set
                // when the user moves between steps.
                return this.Wizard.WorkScanProfile.MakeZStack;
            }
            set
            {
                if (this.IsZStack != value)
                {
                    this.Wizard.WorkScanProfile.MakeZStack = value;

                    // In brightfield the line-scan and focus-map setups are mutually exclusive. A
                    // z-stack uses the focus map, and EndStepCore later checks that exactly this
                    // pairing is active.
                    if (!this.Wizard.WorkScanProfile.IsFluorescense)
                    {
                        this.LineScanSetup.IsActivated = !this.Wizard.WorkScanProfile.MakeZStack;
                        this.FocusMapSetup.IsActivated = this.Wizard.WorkScanProfile.MakeZStack;
                    }

                    this.OnPropertyChanged("IsZStack");
                }

                // This runs even when the value is unchanged, so EDF is switched off whenever no
                // z-stack is requested, not only on a change.
                if (!this.IsZStack && this.Wizard.WorkScanProfile.ScanProfileCommonData.PostProcessEDF)
                {
                    // no edf for focus map
                    this.Wizard.WorkScanProfile.ScanProfileCommonData.PostProcessEDF = false;
                }
            }
        }

        private HardwareExperiment ScanExperiment
        {
            get
            {
                if (this.scanExperiment == null)
                {
                    // If no scan experiment is found, only an error is logged and null is
                    // returned; the next lookup then tries again because the field is still null.
                    this.scanExperiment = this.Wizard.WorkScanProfile.GetExperiment(ScanExperiments.ScanTL);
                    if (this.scanExperiment == null)
                    {
                        log.Error("EasyScanProfileWizardStepZStackDefinition: scan experiment not found!");
                    }
                }
                return this.scanExperiment;
            }
        }

        private AcquisitionBlock AcquisitionBlock
        {
            get
            {
                if (this.acquisitionBlock == null)
                {
                    // Takes the first experiment block as the acquisition block; if ScanExperiment
                    // is null this line throws a NullReferenceException.
                    this.acquisitionBlock = this.ScanExperiment.ExperimentBlocks[0] as AcquisitionBlock;
                    if (this.acquisitionBlock == null)
                    {
                        log.Error("EasyScanProfileWizardStepZStackDefinition: acquisition block not found!");
                    }
                }
                return this.acquisitionBlock;
            }
        }

        private FocusMapSetup FocusSetup
        {
            get
            {
                if (this.focusSetup == null)
                {
                    // The right side reads the FocusMapSetup property (a DimensionSetup) and casts
                    // it to the FocusMapSetup type. FocusSetup and FocusMapSetup therefore refer
                    // to the same object.
                    this.focusSetup = this.FocusMapSetup as FocusMapSetup;
                    if (this.focusSetup == null)
                    {
                        log.Error("EasyScanProfileWizardStepZStackDefinition: Cannot determine FocusMapSetup!");
                    }
                }
                return this.focusSetup;
            }
        }

        private LineScanSetup LscanSetup
        {
            get
            {
                if (this.lscanSetup == null)
                {
                    // Same pattern as FocusSetup: LscanSetup is the typed view of the object
                    // returned by the LineScanSetup property.
                    this.lscanSetup = this.LineScanSetup as LineScanSetup;
                    if (this.lscanSetup == null)
                    {
                        log.Error("EasyScanProfileWizardStepZStackDefinition: Cannot determine LineScanSetup!");
                    }
                }
                return this.lscanSetup;
            }
        }

        private DimensionSetup LineScanSetup
        {
            get
            {
                if (this.lineScanSetup == null)
                {
                    // A null result is not cached, so every access repeats the lookup until a
                    // line-scan setup exists.
                    this.lineScanSetup = this.AcquisitionBlock.GetDimensionSetup(typeof(LineScanSetup));
                }
                return this.lineScanSetup;
            }
        }

        private DimensionSetup FocusMapSetup
        {
            get
            {
                if (this.focusMapSetup == null)
                {
                    this.focusMapSetup = this.AcquisitionBlock.GetDimensionSetup(typeof(FocusMapSetup));
                }
                return this.focusMapSetup;
            }
        }

        /// <summary>
        /// Gets the setup triggered fine focus.
        /// </summary>
        /// <value>
        /// The setup triggered fine focus.
        /// </value>
        private FocusMapSetup FocusSetupTriggeredFineFocus
        {
            get
            {
                // The fine-focus experiment is looked up again on every access; EndStepCore reads
                // this property up to five times.
                HardwareExperiment fineFocusExperiment = this.Wizard.WorkScanProfile.GetExperiment(ScanExperiments.FocusMapFine);
                if (fineFocusExperiment != null)
                {
                    AcquisitionBlock fineFocusAcquisitionBlock = fineFocusExperiment.ExperimentBlocks[0] as AcquisitionBlock;
                    if (fineFocusAcquisitionBlock != null)
                    {
                        // Looks up the focus-map dimension setup of the triggered fine-focus
                        // experiment, which is a different object from this step's own FocusSetup.
                        this.focusSetupTriggeredFineFocus = fineFocusAcquisitionBlock.GetDimensionSetup(typeof(FocusMapSetup)) as FocusMapSetup;
                        if (this.focusSetupTriggeredFineFocus == null)
                        {
                            log.Error("EasyScanProfileWizardStepZStackDefinition: FocusMapSetup of fine focus map experiment not found!");
                        }
                    }
                    else
                    {
                        log.Error("EasyScanProfileWizardStepZStackDefinition: acquisition block of fine focus map experiment not found!");
                    }
                }
                else
                {
                    log.Error("EasyScanProfileWizardStepZStackDefinition: fine focus map experiment not found!");
                }

                return this.focusSetupTriggeredFineFocus;
            }
        }

        private Devices.Compounds.SoftwareAutofocusParameters SoftwareAutoFocusParameter
        {
            get
            {
                HardwareExperiment fineFocusExperiment = this.Wizard.WorkScanProfile.GetExperiment(ScanExperiments.FocusMapFine);
                if (fineFocusExperiment != null)
                {
                    AcquisitionBlock fineFocusAcquisitionBlock = fineFocusExperiment.ExperimentBlocks[0] as AcquisitionBlock;
                    if (fineFocusAcquisitionBlock != null)
                    {
                        // Here FocusSetup is a type looked up among the block's helper setups, not
                        // the FocusSetup property of this step.
                        FocusSetup FocusSetupOfHelperSetups = fineFocusAcquisitionBlock.GetHelperSetup(typeof(FocusSetup)) as FocusSetup;

                        if(FocusSetupOfHelperSetups != null)
                        {
                            this.autofocusParameter = FocusSetupOfHelperSetups.SoftwareAutofocusParameters;
                        }
                        else
                        {
                            log.Error("EasyScanProfileWizardStepZStackDefinition: focus setup of HelperSetups not found!");
                        }
                    }
                }

                // If the experiment or its block is missing, nothing is logged and the value from
                // an earlier call (or null) is returned.
                return this.autofocusParameter;
            }
        }

        private MultiTrackSetup MultiTrackSetup
        {
            get
            {
                if (this.multiTrackSetup == null)
                {
                    // Fluorescence profiles define their z-stack under this multitrack setup; a
                    // null result is looked up again on the next access.
                    this.multiTrackSetup = this.AcquisitionBlock.GetDimensionSetup(typeof(MultiTrackSetup)) as MultiTrackSetup;
                }
                return this.multiTrackSetup;
            }

        }

        /// <summary>
        /// Begins execution of this step.
        /// </summary>
        /// <param name="stepOptions">The step options.</param>
        protected override void BeginStepCore(Application.Wizards.WizardStepOptions stepOptions)
        {
            base.BeginStepCore(stepOptions);

			// Clears the wizard's document container, then shows a localized status prompt with an
			// English fallback.
			this.Wizard.DocumentContainer = null;
			this.Wizard.CurrentStatusText = Localizer.Instance.GetString("EasyScanProfileWizardStepZStackDefinition_CurrentStatusText", "Please configure the z-stack settings.");

            if (this.optimalDistanceProvider == null)
            {
                // ExperimentOptimalDistanceProvider is created only on the first visit, but the
                // distance is recomputed on every visit because the optics may have changed in
                // earlier steps.
                this.optimalDistanceProvider = new ViewModels.ExperimentOptimalDistanceProvider(this.Wizard.WorkScanProfile.ScanExperiment);
            }
            try
            {
                this.optimalDistance = this.optimalDistanceProvider.GetOptimalDistance();
            }
            catch (OptimalDistanceException)
            {
                // An OptimalDistanceException is not treated as fatal; the step continues and the
                // spacing already configured in the setup is kept.
                this.optimalDistance = double.PositiveInfinity;
            }

            // Both setups get the same TlFlashIntensity, whichever one IsZStack activates. This
            // line throws if either setup is missing.
            this.FocusSetup.TlFlashIntensity = this.LscanSetup.TlFlashIntensity;

            // No input validation is required to leave this step.
            this.CanMoveToNextStep = true;
        }


        /// <summary>
        /// Ends execution of this step immediate before next step is scheduled.
        /// </summary>
        /// <param name="stepOptions">The values and options with which the user pressed the "Next" button for advancing to the next step and optionally canceling.</param>
        protected override void EndStepCore(Application.Wizards.WizardStepOptions stepOptions)
        {
            // define Z-Stack
            var doubleRelTotalRange = this.Thickness + (float)(this.Thickness * 0.2);
            // The stack covers the thickness plus 20 percent; for example, 5 µm gives a total
            // range of 6 µm.
            var totalRange = (float)doubleRelTotalRange;
            // Rounds the level count to the nearest integer and adds one for the two end planes.
            // With 6 µm and 0.5 µm spacing: 12 + 0.5 → 12, + 1 = 13. The value is only logged.
            var levels = (int)((totalRange / this.optimalDistance) + 0.5) + 1;

            if (log.IsDebugEnabled)
            {
                log.DebugFormat("EasyScanProfileWizardStepZStackDefinition: z-stack definition: thickness: {0:f3}, range: {1:f3}, levels: {2}",
                    this.Thickness, totalRange, levels);
            }

            if (this.Wizard.WorkScanProfile.IsFluorescense)
            {
                // May be null; the z-stack branch creates the ZStackSetup and adds it to
                // SubDimensionSetups, and the other branch leaves a missing setup absent.
                var focSetup = this.MultiTrackSetup.GetDimensionSetup(typeof(ZStackSetup)) as ZStackSetup;
                if (this.IsZStack)
                {
                    // hardware setup for z-stack
                    if (focSetup == null)
                    {
                        focSetup = new ZStackSetup();
                        this.MultiTrackSetup.SubDimensionSetups.Add(focSetup);
                    }

                    focSetup.IsActivated = true;
                    // Centre mode with the interval kept pins the spacing, so the range is
                    // symmetric around the focus plane.
                    focSetup.IsCenterMode = true;
                    focSetup.IsIntervalKept = true;

                    // With a 6 µm range this gives First = -3 and Last = 3 with Interval equal to
                    // the optimal distance.
                    focSetup.First = -totalRange / 2.0f;
                    focSetup.Last = totalRange / 2.0f;
                    if (!double.IsInfinity(this.optimalDistance))
                    {
                        focSetup.Interval = this.optimalDistance;
                    }
                }
                else if (focSetup != null)
                {
                    // deactivate setup for z stack
                    focSetup.IsActivated = false;
                }
            }
            else
            {
                if (this.IsZStack)
                {
                    // hardware setup for z-stack
                    if (this.LineScanSetup.IsActivated == false && this.FocusMapSetup.IsActivated == true)
                    {
                        // The brightfield z-stack is written as the focus-map limits and step
                        // size, using the same centred range as the fluorescence branch.
                        this.FocusSetup.LowerLimit = -totalRange / 2.0f;
                        this.FocusSetup.UpperLimit = totalRange / 2.0f;
                        if (!double.IsInfinity(this.optimalDistance))
                        {
                            this.FocusSetup.StepSize = this.optimalDistance;
                        }
                    }
                    else
                    {
                        log.Error("EasyScanProfileWizardStepZStackDefinition: dimension setup invalid for z-stack brightfield!");
                    }
                }
                else
                {
                    // no z-stack
                    this.Wizard.WorkScanProfile.ScanProfileCommonData.PostProcessEDF = false;

                    // In brightfield without a stack, an active focus map with the line scan off
                    // is reported as an inconsistent setup and left as it is.
                    if (this.LineScanSetup.IsActivated == false && this.FocusMapSetup.IsActivated == true)
                    {
                        log.Error("EasyScanProfileWizardStepZStackDefinition: dimension setup invalid for line scan brightfield!");
                    }
                }
            }

            // correct range for triggered fine focus map
            int minRelRangeForFineFocusMap = this.Wizard.WorkScanProfile.IsFluorescense
                ? Options.Instance.GetValue("MinimumSearchRangeForFineFocusMapFl", 250) 
                : Options.Instance.GetValue("MinimumSearchRangeForFineFocusMapBf", 120) ;

            // The fine-focus search must span at least the thickness plus a configured margin
            // (defaults 250 fluorescence, 120 brightfield); for example, 5 + 120 = 125.
            var doubleCorrectedThicknessForFineFocusMap = this.Thickness + minRelRangeForFineFocusMap;
            var correctedThicknessForFineFocusMap = (float)doubleCorrectedThicknessForFineFocusMap;

            // Brightfield, and fluorescence with UseRACFine, widen the triggered fine-focus
            // limits. Fluorescence without RAC fine widens the software autofocus search range
            // instead.
            if (this.Wizard.WorkScanProfile.IsFluorescense == false || (this.Wizard.WorkScanProfile.IsFluorescense && this.Wizard.WorkScanProfile.UseRACFine))
            {
                // The current span is |lower| + |upper|. Limits of -50 and 50 give 100 < 125, so
                // they become -62.5 and 62.5. A wider span is never narrowed.
                if (this.FocusSetupTriggeredFineFocus != null
                    && (Math.Abs(this.FocusSetupTriggeredFineFocus.LowerLimit) +
                        Math.Abs(this.FocusSetupTriggeredFineFocus.UpperLimit)) < correctedThicknessForFineFocusMap)
                {
                    this.FocusSetupTriggeredFineFocus.LowerLimit = -correctedThicknessForFineFocusMap / 2.0f;
                    this.FocusSetupTriggeredFineFocus.UpperLimit = correctedThicknessForFineFocusMap / 2.0f;

                    if (log.IsDebugEnabled)
                    {
                        log.DebugFormat("EasyScanProfileWizardStepZStackDefinition: corrected fine focus map z-stack definition of triggered fine focus map: range: {0:f2}", correctedThicknessForFineFocusMap);
                    }
                }
            }
            else if (this.SoftwareAutoFocusParameter != null)
            {
                // Likewise, this only increases RelativeSearchRange and never reduces a larger
                // configured range.
                if (this.SoftwareAutoFocusParameter.RelativeSearchRange < correctedThicknessForFineFocusMap)
                {
                    this.SoftwareAutoFocusParameter.RelativeSearchRange = correctedThicknessForFineFocusMap;

                    if (log.IsDebugEnabled)
                    {
                        log.DebugFormat("EasyScanProfileWizardStepZStackDefinition: corrected fine focus map z-stack definition of fine fluorescence focus map: range: {0:f2}", correctedThicknessForFineFocusMap);
                    }
                }
            }

            // Checked after the resets above, so EDF parameters are saved only for profiles that
            // still record a z-stack with EDF enabled.
            if (this.Wizard.WorkScanProfile.ScanProfileCommonData.PostProcessEDF)
            {
                this.SaveEdfParametersToCommonData();
            }
        }

        private void SaveEdfParametersToCommonData()
        {
            var commonData = this.Wizard.WorkScanProfile.ScanProfileCommonData;
            // The default collection view of EdfViewModel.Parameters is used only to test whether
            // any parameters exist.
            ICollectionView cv = CollectionViewSource.GetDefaultView(this.Wizard.EdfViewModel.Parameters);
            // When there are no parameters, the previously stored EdfFunctionParameters are left
            // untouched.
            if (commonData != null && cv != null && !cv.IsEmpty)
            {
                // Serializes the EDF view model into a fresh "FunctionParameters" storage and
                // stores a clone of it in the profile's common data.
                var docVarStorage = new XStorage("FunctionParameters");
                this.Wizard.EdfViewModel.SaveToXml(docVarStorage);
                commonData.EdfFunctionParameters = docVarStorage == null ? null : docVarStorage.Clone();
            }
        }
    }
}
