/*
 * Tracks experiment timeline phases from device-layer service responses. Each instance subscribes
 * to the shared DeviceManager when it is constructed. For every ExperimentState response, the
 * payload's custom marker is turned into phase feedback and passed to GetTimeLinePhase. The image
 * is set through Initialize or OnImageDataChanged, and a time-series setup can be read from its
 * experiment metadata.
 */
using Zenlelio.Micro.Acquisition;
using Zenlelio.Micro.Devices;
using Zenlelio.Micro.Controls;
using CyriTix;

namespace Zenlelio.Micro.Processing.ViewModels
{
    public class TimeLinePhaseViewModel
    {
        /// <summary>
        /// Id of the acquisition block whose time-series setup is taken from the experiment
        /// metadata.
        /// </summary>
        private const int experimentBlockId = 0;

        private TimeSeriesSetup timeSeriesSetup;
        private BindableObjectCollection<TimeSeriesPhaseTrack> phaseTracks;

        public TimeLinePhaseViewModel()
        {
            // Responses start arriving as soon as the instance exists, even before an image is
            // set.
            DeviceManager.Instance.ServiceResponseAvailable += DeviceManager_ExperimentStateChanged;
        }

        public ImageDocument ImageData
        {
            get;
            set;
        }

        public TimeSeriesSetup TimeSeriesSetup
        {
            // Never returns null, because a default setup is created on first read if none was
            // assigned.
            get
            {
                if (timeSeriesSetup == null)
                {
                    timeSeriesSetup = new TimeSeriesSetup();
                }
                return timeSeriesSetup;
            }

            set
            {
                if (timeSeriesSetup != value)
                {
                    timeSeriesSetup = value;
                }
            }
        }

        public BindableObjectCollection<TimeSeriesPhaseTrack> PhaseTracks
        {
            get { return phaseTracks; }
            set { phaseTracks = value; }
        }

        public void Initialize(ImageDocument imageDocument)
        {
            ImageData = imageDocument;
        }

        public void OnImageDataChanged(ImageDocument oldImage, ImageDocument newImage)
        {
            // A null new image is ignored, so the previous image stays.
            if (newImage == null)
            {
                return;
            }
            ImageData = newImage;
        }

        private void DeviceManager_ExperimentStateChanged(object sender, ServiceResponseAvailableEventArgs e)
        {
            var response = e.Response;

            // Every other service response is ignored. The checks below repeat the id test and
            // also skip a null payload.
            if (response.Id != "ExperimentState")
            {
                return;
            }

            var serviceRespons = e;

            if (serviceRespons != null)
            {
                var rsp = serviceRespons.Response;
                if (rsp != null)
                {
                    if (rsp.Id == "ExperimentState")
                    {
                        var experimentState = rsp.GetPayload<ExperimentStateData>();
                        if (experimentState != null)
                        {
                            var feedback = TimeLinePhaseFeedback.GetTimeLinePhaseFeedbackFrom(experimentState.CustomMarker);
                            GetTimeLinePhase(feedback);
                        }
                    }
                }
            }
        }

        private void InitializeTimeSeriesSetupFromMetadata()
        {
            // Without an Experiment element, the current setup is left unchanged.
            var experimentStorage = ImageData.Metadata.Storage.GetElement("Experiment");
            if (experimentStorage == null)
            {
                return;
            }
            var exp = new HardwareExperiment();
            exp.LoadFromXml(experimentStorage);

            AcquisitionBlock experimentBlock = null;
            // Only the first acquisition block with the expected id is used. It is made the
            // current block before its time-series setup is read.
            foreach (var block in exp.ExperimentBlocks)
            {
                if ((block is AcquisitionBlock) && (block.BlockId == experimentBlockId))
                {
                    experimentBlock = (AcquisitionBlock)block;
                    break;
                }
            }
            if (experimentBlock != null)
            {
                exp.CurrentExperimentBlock = experimentBlock;
                timeSeriesSetup = (TimeSeriesSetup)experimentBlock.GetDimensionSetup(typeof(TimeSeriesSetup));
            }
        }

        private void GetCurrentPhase()
        {
        }

        private void GetTimeLinePhase(TimeLinePhaseFeedback feedback)
        {
        }
    }
}
