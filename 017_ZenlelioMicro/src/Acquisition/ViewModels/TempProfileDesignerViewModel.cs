/*
 * Keeps one on/off state for the temperature profile in step with the LinkamRampSetup helper of
 * every acquisition block, shows the stage temperature from device responses, and sends the
 * snapshot request. Switching this view model on or off pushes the value down to every ramp setup.
 * A newly assigned experiment, or an IsActivated change routed from any ramp setup, makes it
 * rescan the blocks and pull a shared value back up. The lockIsActivated flag is shared by these
 * paths so that a write made by one path does not restart another while it runs.
 */
namespace Zenlelio.Micro.Acquisition.ViewModels
{
  using System;
  using System.ComponentModel;
  using Zenlelio.Micro.Devices;
  using Zenlelio.Micro.Metadata;
  using Zenlelio.Micro.Acquisition;
    public class TempProfileDesignerViewModel : MultiExperimentBlockViewModel
    {
        /// <summary>
        /// Re-entrancy guard for SetLinkamRampIsActivated, SetThisIsActivated and
        /// NewAcquisitionBlockWasAdded; while it is true both sync methods return at once, so the
        /// IsActivated writes they make cannot start another sync round.
        /// </summary>
        private bool lockIsActivated;

        public TempProfileDesignerViewModel(TransactedExperimentViewModel owner) : base(owner)
        {
            // Subscribes to the singleton device manager's event, so LinkamTemperature follows the
            // recording responses it raises.
            Zenlelio.Micro.Devices.DeviceManager.Instance.ServiceResponseAvailable += new System.EventHandler<Zenlelio.Micro.Devices.ServiceResponseAvailableEventArgs>(DeviceManager_ServiceResponseAvailable);
        }

        public override bool IsLicenseAvailable
        {
            get { return Zenlelio.Micro.ZENLicensor.Instance.IsEnabledExperimentDesigner; }
        }

        public override bool IsFeatureAvailable
        {
            get { return IsLicenseAvailable; }
        }

        public override bool IsToolWindowAvailable
        {
            get { return IsFeatureAvailable; }
        }

        /// <summary>
        /// Fixed bounds and steps exposed for binding: rate 0.1 to 100, limit 0 to 1200, hold time
        /// 0.1 to 100, each with a small change of 0.1; LinkamRampViewModel repeats the same
        /// values.
        /// </summary>
        public double MinRate
        {
            get { return 0.1; }
        }

        public double MaxRate
        {
            get { return 100; }
        }

        public double RateSmallChange
        {
            get { return 0.1; }
        }

        public double MinLimit
        {
            get { return 0; }
        }

        public double MaxLimit
        {
            get { return 1200; }
        }

        public double LimitSmallChange
        {
            get { return 0.1; }
        }

        public double MinHoldTime
        {
            get { return 0.1; }
        }

        public double MaxHoldTime
        {
            get { return 100; }
        }

        public double HoldTimeSmallChange
        {
            get { return 0.1; }
        }

        private double temperature;

        public double LinkamTemperature
        {
            get { return temperature; }
            private set { temperature = value; OnPropertyChanged("LinkamTemperature"); }
        }

        public void TriggerSnapAcquisition()
        {
            // Sends a request with id TempProfileSnap and returns without waiting; this class
            // handles no response to it.
            ServiceRequest cmd = new ServiceRequest("TempProfileSnap");
            DeviceManager.Instance.SendServiceRequest(cmd);
        }

        protected override void OnHardwareExperimentChanged()
        {
            base.OnHardwareExperimentChanged();
            if (HardwareExperiment != null)
            {
                SetThisIsActivated();
            }
        }

        protected override void HardwareExperiment_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.HardwareExperiment_PropertyChanged(sender, e);

            if (e.PropertyName == "IsActivated")
            {
                var rpe = e as Zenlelio.Micro.RoutedPropertyChangedEventArgs;

                // Only IsActivated changes routed from a LinkamRampSetup start a rescan; a plain
                // PropertyChangedEventArgs makes the as-cast yield null and is ignored.
                if (null != rpe && rpe.OriginalSource is LinkamRampSetup)
                {
                    SetThisIsActivated();
                }
            }
        }

        /// <summary>
        /// A new ExperimentBlock has been added to the Experiment
        /// </summary>
        /// <param name="acquisitionBlock">The acquisition block.</param>
        protected override void NewAcquisitionBlockWasAdded(AcquisitionBlock acquisitionBlock)
        {
            if (acquisitionBlock != null)
                {
                    var setup = acquisitionBlock.GetHelperSetup(typeof(LinkamRampSetup)) as LinkamRampSetup;

                    if (null != setup)
                    {
                        // The guard is raised around the write, so the new block's ramp setup
                        // takes the designer's current state and the sync methods return at once
                        // if that write leads back to them.
                        lockIsActivated = true;
                        setup.IsActivated = IsActivated;
                        lockIsActivated = false;
                    }
                }
        }

        protected override void OnIsActivatedChanged()
        {
            base.OnIsActivatedChanged();

            SetLinkamRampIsActivated();
        }

        private void SetLinkamRampIsActivated()
        {
            // Nothing is pushed while another sync holds the guard, when no experiment is
            // assigned, or when the experiment has no blocks.
            if (lockIsActivated || HardwareExperiment == null || HardwareExperiment.ExperimentBlocks.Count == 0)
            {
                return;
            }

            lockIsActivated = true;
                        
            foreach (ExperimentBlockBase eb in HardwareExperiment.ExperimentBlocks)
            {
                AcquisitionBlock ab = eb as AcquisitionBlock;

                if (null != ab)
                {
                    SetupBase rampSetup = ab.GetHelperSetup<LinkamRampSetup>();

                    if (null != rampSetup)
                    {
                            rampSetup.IsActivated = IsActivated;
                        }
                    }
                }

            lockIsActivated = false;
        }

        /// <summary>
        /// Turns the ramp on for all blocks if it is on for any one, then mirrors the result into
        /// IsActivated; HardwareExperiment must be non-null. Example: ramps off, on, off across
        /// three blocks stop the scan at the second block, then all three are set on and
        /// IsActivated becomes true; with no ramp setup anywhere the result is false.
        /// </summary>
        private void SetThisIsActivated()
        {
            if (lockIsActivated)
            {
                return;
            }

            lockIsActivated = true;

            bool isPartOfLinkamTempProfile = false;

            foreach (ExperimentBlockBase eb in HardwareExperiment.ExperimentBlocks)
            {
                AcquisitionBlock ab = eb as AcquisitionBlock;

                if (null != ab)
                {
                    SetupBase rampSetup = ab.GetHelperSetup<LinkamRampSetup>();

                    if (null != rampSetup)
                    {
                        isPartOfLinkamTempProfile |= rampSetup.IsActivated ? true : false;
                    }
                }

                if (isPartOfLinkamTempProfile)
                {
                    break;
                }
            }

            foreach (ExperimentBlockBase eb in HardwareExperiment.ExperimentBlocks)
            {
                AcquisitionBlock ab = eb as AcquisitionBlock;

                if (null != ab)
                {
                    SetupBase rampSetup = ab.GetHelperSetup<LinkamRampSetup>();

                    if (null != rampSetup)
                    {
                        rampSetup.IsActivated = isPartOfLinkamTempProfile;
                    }
                }
            }

            // If this write reaches OnIsActivatedChanged, SetLinkamRampIsActivated returns at once
            // because the guard is still set; the blocks were already updated above.
            IsActivated = isPartOfLinkamTempProfile;

            lockIsActivated = false;
        }

        void DeviceManager_ServiceResponseAvailable(object sender, ServiceResponseAvailableEventArgs e)
        {
            // Only LinkamRecording responses are read; the payload's Temperature is nullable, and
            // a response without a value leaves the last shown temperature in place.
            if (e.Response.Id == "LinkamRecording")
            {
                LinkamRecordingEventMetadata recordingAsyncEvent = e.Response.GetPayload<LinkamRecordingEventMetadata>();

                if (recordingAsyncEvent.Temperature != null)
                {
                    LinkamTemperature = recordingAsyncEvent.Temperature.Value;
                }
            }
        }
    }
}
