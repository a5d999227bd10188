/*
 * Lists the channels of the current experiment for the channel setup page. The list is filled
 * once, in the constructor, by following the experiments category's current item to its current
 * acquisition block, then to its multi-track setup, then to every channel of every track. If any
 * link in that chain is missing or has another type, the list stays empty. On entry the wizard's
 * calibration parameters are cleared and live view is stopped; on exit a newly gathered group is
 * stored on the wizard.
 */
using System.Collections.ObjectModel;

using Zenlelio.Micro.Acquisition.Controls;
using Zenlelio.Micro.Application;
using Zenlelio.Micro.Application.Wizards;

namespace Zenlelio.Micro.Acquisition.Wizards
{
    /// <summary>
    /// VivaTomeChannelSetupStep.
    /// </summary>
    public class VivaTomeChannelSetupStep : VivaTomeWizardStep
    {
        #region Construction

        /// <summary>
        /// Initializes a new instance of the <see cref="VivaTomeChannelSetupStep"/> class.
        /// </summary>
        /// <param name="parentWizard">The parent wizard.</param>
        public VivaTomeChannelSetupStep(WizardBase parentWizard)
            : base(parentWizard, typeof(VivaTomeChannelSetupStepControl), "VivaTome Channel Setup Step")
        {
            FindCalibrationChannels();
        }
        #endregion

        #region Properties

        /// <summary>
        /// Filled only by the constructor and never refreshed on BeginStepCore, so a change to the
        /// experiment afterwards does not show here.
        /// </summary>
        private ObservableCollection<ChannelSetup> channels = new ObservableCollection<ChannelSetup>();

        /// <summary>
        /// Gets the channels.
        /// </summary>
        /// <value>The channels.</value>
        public ObservableCollection<ChannelSetup> Channels
        {
            get { return channels; }
        }
        #endregion

        #region Methods

        /// <summary>
        /// Called when automation is requested to perform this step.
        /// </summary>
        /// <param name="message">When false, a human readable message indicating the failure in automation.</param>
        /// <returns>True, if the step automation was successful, otherwise false.</returns>
        internal override bool OnAutomation(out string message)
        {
            message = string.Empty;
            return true;
        }

        /// <summary>
        /// Performs additional work on beginning of the step.
        /// </summary>
        /// <param name="stepOptions">The step options.</param>
        protected override void BeginStepCore(WizardStepOptions stepOptions)
        {
            base.BeginStepCore(stepOptions);

            // Clearing on entry means no earlier parameter group remains on the wizard while this
            // step is open. The camera is stopped directly, so no IsLiveRunning notification is
            // raised.
            ParentWizard.CalibrationParameters = null;
            Devices.Camera.StopLive();
        }

        /// <summary>
        /// Performs additional work on ending of the step.
        /// </summary>
        /// <param name="stepOptions">The step options.</param>
        protected override void EndStepCore(WizardStepOptions stepOptions)
        {
            // Gathered before the base end runs, while the step still has its devices bound.
            ParentWizard.CalibrationParameters = GatherCalibrationParameters();
            base.EndStepCore(stepOptions);
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Gathers the calibration parameters.
        /// </summary>
        private ParameterCollectionGroup GatherCalibrationParameters()
        {
            ParameterCollectionGroup pcg = new ParameterCollectionGroup();

            return pcg;
        }

        /// <summary>
        /// Finds the calibration channels.
        /// </summary>
        private void FindCalibrationChannels()
        {
            // Each link is read with an as-cast, so a wrong type is handled the same way as a
            // missing item: the method returns early and leaves the list empty.
            HardwareExperiment hardwareExperiment = ApplicationDocumentManager.Instance.Categories[DocumentCategories.Experiments].CurrentItem as HardwareExperiment;
            if (hardwareExperiment == null)
            {
                return;
            }

            AcquisitionBlock acquisitionBlock = hardwareExperiment.CurrentExperimentBlock as AcquisitionBlock;
            if (acquisitionBlock == null)
            {
                return;
            }

            MultiTrackSetup trackSetup = acquisitionBlock.GetDimensionSetup(typeof(MultiTrackSetup)) as MultiTrackSetup;
            if (trackSetup == null)
            {
                return;
            }

            // Channels are added in track order and then in channel order within each track. No
            // duplicate check is made, so a channel listed under two tracks appears twice.
            foreach (TrackSetup track in trackSetup.Tracks)
            {
                foreach (ChannelSetup channel in track.Channels)
                {
                    channels.Add(channel);
                }
            }
        }
        #endregion
    }
}
