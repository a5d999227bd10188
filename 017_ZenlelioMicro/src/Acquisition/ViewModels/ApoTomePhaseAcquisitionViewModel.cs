/*
 * Keeps the ApoTome phase setup of the experiment's acquisition blocks in step with the connected
 * hardware. The constructor creates the hardware and processing objects and waits for microscope
 * initialization. InitializeDevices then connects them, hooks configuration and camera-parameter
 * events, and raises availability and image-range notifications. Whenever the setup is replaced
 * from the experiment, SetDefaultPhaseCount fills a non-positive phase count with the processing
 * default. AdaptExperimentBlocksPhaseSetupActivation switches the phase setup of every acquisition
 * block on or off, depending on whether a generic camera is set.
 */
using Zenlelio.Micro.Processing;
using System;
using System.ComponentModel;
using Zenlelio.Micro.Acquisition;
using Zenlelio.Micro.Devices;
using Zenlelio.Micro.Devices.ApoTome;
using Zenlelio.Micro.Utilities;
using ApoTomeProcessing = Zenlelio.Micro.Devices.ApoTome.ApoTomeProcessing;

namespace Zenlelio.Micro.Acquisition.ViewModels
{
    /// <summary>
    /// The view model used to set up the ApoTome phase acquisition.
    /// </summary>
    public class ApoTomePhaseAcquisitionViewModel : SetupViewModelBase
    {
        /// <summary>
        /// Both objects are created once in the constructor and connected in InitializeDevices; the
        /// phase-count and activation logic also requires the processing object to report
        /// IsConnected.
        /// </summary>
        private ApoTomeHardware apoTome;
        private ApoTomeProcessing apoTomeProcessing;

        /// <summary>
        /// Initializes a new instance of the ApoTomePhaseAcquisitionViewModel class.
        /// </summary>
        /// <param name="owner">the owner view model</param>
        public ApoTomePhaseAcquisitionViewModel(TransactedExperimentViewModel owner)
        {
            this.OwnerViewModel = owner;

            apoTome = new ApoTomeHardware();
            apoTomeProcessing = new ApoTomeProcessing();
            // Subscribes before checking IsMicroscopeInitialized, so initialization that completes
            // in between still triggers InitializeDevices; a second call is tolerated because
            // InitializeDevices detaches its handlers before reattaching them.
            DeviceManager.Instance.MicroscopeInitializationStateChanged += DeviceManager_MicroscopeInitializationStateChanged;
            if (DeviceManager.Instance.IsMicroscopeInitialized)
                this.InitializeDevices();
        }

        /// <summary>
        /// Gets or sets phase acquisition setup.
        /// </summary>
        public ApoTomePhaseSetup Setup
        {
            // Casts the base setup; the setter also fills a missing phase count, so every
            // assignment path gets the default.
            get { return (ApoTomePhaseSetup)base.Setup; }
            set
            {
                base.Setup = value;
                this.SetDefaultPhaseCount();
            }
        }

        /// <summary>
        /// Gets a value indicating whether the ApoTome tool window should be available (shown in the dynamically filled tool box).
        /// </summary>
        public bool IsToolWindowAvailable
        {
            get { return this.IsActivated && this.IsFeatureAvailable; }
        }

        /// <summary>
        /// Gets a value indicating whether the ApoTome feature is available (devices alive and license ok).
        /// </summary>
        public bool IsFeatureAvailable
        {
            // Stays false until the hardware reports alive, which is why InitializeDevices and
            // configuration changes re-raise it.
            get { return this.IsLicenseAvailable && this.apoTome != null && this.apoTome.IsAlive; }
        }

        /// <summary>
        /// Gets and sets the number of images to use for the ApoTome phase acquisition.
        /// </summary>
        public int Images
        {
            // Returns 0 while no setup is assigned; the setter writes straight to
            // Setup.PhaseCount.
            get { return Setup != null ? Setup.PhaseCount : 0; }
            set { Setup.PhaseCount = value; }
        }

        /// <summary>
        /// Gets the minimal allowed number of images.
        /// </summary>
        public int MinImages
        {
            // Read live from the hardware configuration; their notifications come from
            // InitializeDevices and ApoTome_ConfigurationChanged.
            get { return this.apoTome.Configuration.MinImages; }
        }

        /// <summary>
        /// Gets the maximal allowed number of images.
        /// </summary>
        public int MaxImages
        {
            get { return this.apoTome.Configuration.MaxImages; }
        }

        protected override void OnHardwareExperimentChanged()
        {
            if (this.HardwareExperiment != null)
            {
                // Only an AcquisitionBlock carries the phase setup; other block types leave Setup
                // unchanged.
                var block = this.HardwareExperiment.CurrentExperimentBlock as AcquisitionBlock;
                if (block != null)
                {
                    Setup = (ApoTomePhaseSetup)block.GetDimensionSetup(typeof(ApoTomePhaseSetup));
                    this.SetDefaultPhaseCount();
                    this.AdaptExperimentBlocksPhaseSetupActivation();
                }
            }
        }

        /// <summary>
        /// Is called when a hardware experiment property changed.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">Event arguments.</param>
        protected override void HardwareExperiment_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Reacts only to current-block and phase-setup changes; unlike
            // OnHardwareExperimentChanged, this path does not rerun the block activation update.
            if (e.PropertyName.Equals("CurrentExperimentBlock", StringComparison.Ordinal)
                || e.PropertyName.Equals("ApoTomePhaseSetup", StringComparison.Ordinal))
            {
                var block = this.HardwareExperiment.CurrentExperimentBlock as AcquisitionBlock;
                if (block != null)
                {
                    Setup = (ApoTomePhaseSetup)block.GetDimensionSetup(typeof(ApoTomePhaseSetup));
                    this.SetDefaultPhaseCount();
                }
            }
        }

        /// <summary>
        /// Initializes all necessary device commands, properties, events.
        /// </summary>
        private void InitializeDevices()
        {
            // Removing before adding keeps a single subscription when this runs again on each
            // initialization-state change.
            this.apoTome.ConfigurationChanged -= this.ApoTome_ConfigurationChanged;
            this.apoTome.ConfigurationChanged += this.ApoTome_ConfigurationChanged;
            this.apoTome.ConnectComplete();
            this.OnPropertyChanged("IsFeatureAvailable");
            this.OnPropertyChanged("IsToolWindowAvailable");
            this.OnPropertyChanged("MinImages");
            this.OnPropertyChanged("MaxImages");

            this.apoTomeProcessing.ConnectComplete();
            // The camera parameter is found through the processing component's id; if either
            // lookup fails, camera changes are not tracked.
            var pgroup = this.apoTomeProcessing.ActualParameterGroup.Find(this.apoTomeProcessing.ComponentId);
            if (pgroup != null)
            {
                var param = pgroup.Find("ApoTomeGenericCamera");
                if (param != null)
                {
                    param.PropertyChanged -= this.GenericCameraParameter_PropertyChanged;
                    param.PropertyChanged += this.GenericCameraParameter_PropertyChanged;
                }
            }

            this.SetDefaultPhaseCount();
        }

        private void DeviceManager_MicroscopeInitializationStateChanged(object sender, EventArgs<bool> e)
        {
            // Reinitializes on every state change, whatever bool the event carries.
            this.InitializeDevices();
        }

        private void ApoTome_ConfigurationChanged(object sender, EventArgs e)
        {
            this.OnPropertyChanged("IsFeatureAvailable");
            this.OnPropertyChanged("IsToolWindowAvailable");
            this.OnPropertyChanged("MinImages");
            this.OnPropertyChanged("MaxImages");
        }

        private void GenericCameraParameter_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only a change of the parameter's Value affects which blocks have phase acquisition
            // active.
            if (e.PropertyName == "Value")
                this.AdaptExperimentBlocksPhaseSetupActivation();
        }

        private void SetDefaultPhaseCount()
        {
            if (Setup != null && apoTomeProcessing != null && apoTomeProcessing.IsConnected)
            {
                var phaseCount = Setup.PhaseCount;
                // Only a non-positive count is replaced; for example, PhaseCount 0 with
                // ActualPhaseCount 5 becomes 5, while an existing 3 is kept.
                if (phaseCount <= 0)
                {
                    // The same key string is passed to the deactivate and activate calls around
                    // the write, so both must be changed together.
                    this.DeactivateExperimentModification("ApoTomePhaseAcquisitionViewModel_SetDefaultPhaseCount");
                    Setup.PhaseCount = this.apoTomeProcessing.ActualPhaseCount; // set phases counts to processing default
                    this.ActivateExperimentModification("ApoTomePhaseAcquisitionViewModel_SetDefaultPhaseCount");
                    base.OnPropertyChanged("Images");
                }
            }
        }

        private void AdaptExperimentBlocksPhaseSetupActivation()
        {
            if (Setup != null && apoTomeProcessing != null && apoTomeProcessing.IsConnected)
            {
                // Phase acquisition is enabled exactly when the processing reports a non-empty
                // generic camera name.
                var bIsPhaseEnabled = !string.IsNullOrEmpty(apoTomeProcessing.ActualGenericCamera);
                if (HardwareExperiment != null)
                {
                    // Applies to every acquisition block of the experiment, not just the current
                    // one; blocks without a phase setup are skipped.
                    foreach (ExperimentBlockBase experimentBlock in this.HardwareExperiment.ExperimentBlocks)
                    {
                        var acquisitionBlock = experimentBlock as AcquisitionBlock;
                        if (acquisitionBlock != null)
                        {
                            var phaseSetup = acquisitionBlock.GetDimensionSetup<ApoTomePhaseSetup>();
                            if (phaseSetup != null)
                            {
                                phaseSetup.IsActivated = bIsPhaseEnabled;
                            }
                        }
                    }
                }
            }
        }
    }
}
