/*
 * Feeds camera frames into a processing graph whose default form is a single CZI file sink.
 * Initialize resolves the scaling and storage helpers and the focus and stage axes. The AddFrame
 * overloads count each frame in the shared experiment state under a lock, then pass the frame to
 * the base AddSubBlock. Around that call, the before-hook turns the stage position into a pixel
 * start offset and adds the channel's pixel shift. GetCoordinates fills in missing positions from
 * the hardware. The after-hook updates timestamps. Only for the first frame does it write scaling,
 * document subtype, display range and metadata.
 */
using System;
using System.Windows;
using Zenlelio.Micro.Acquisition;
using Zenlelio.Micro.AcquisitionEngine;
using Zenlelio.Micro.Acquisition.Processing;
using Zenlelio.Micro.Cameras;
using Zenlelio.Micro.Cameras.Primitives;
using Zenlelio.Micro.Components.Mtb;
using Zenlelio.Micro.Devices;
using Zenlelio.Micro.Hardware;
using CyriTix;

namespace Zenlelio.Micro.LM.AcquisitionEngine
{
    public partial class LiMiProcessingGraphHelper : ProcessingGraphHelper
    {
        /// <summary>
        /// Set only at the end of UpdateOneTimeSettings, so an exception before that point leaves
        /// it false and the work is retried on the next frame.
        /// </summary>
        private bool updateOneTimeSettingsCalled;
        private ScalingHelper scalingHelper;
        private LiMiStorageHelper storageHelper;
        /// <summary>
        /// These stay null when the hardware manager has no matching component, and GetCoordinates
        /// then uses 0 for that axis.
        /// </summary>
        private MtbFocus focus;
        private MtbAxis xaxis, yaxis;

        /// <summary>
        /// Guards the read-increment-copy of the acquisition counters, so frames arriving on
        /// different threads each get their own count.
        /// </summary>
        private readonly object stateLock = new object();

        public LiMiProcessingGraphHelper(ExperimentContext context)
            : base(context)
        {
        }

        public override void Initialize()
        {
            base.Initialize();
            this.scalingHelper = this.Context.Get<ScalingHelper>();
            this.storageHelper = this.Context.StorageHelper as LiMiStorageHelper;
            if (this.storageHelper == null)
            {
                // A storage helper of any other type is rejected at startup, because later steps
                // need LiMiStorageHelper.UpdateTimestamps.
                throw new NullReferenceException("Error: storage helper cannot be accessed");
            }

            this.focus = HardwareManager.Instance.HardwareComponentById("MTBFocus") as MtbFocus;
            this.xaxis = HardwareManager.Instance.HardwareComponentById("MTBStageAxisX") as MtbAxis;
            this.yaxis = HardwareManager.Instance.HardwareComponentById("MTBStageAxisY") as MtbAxis;
        }

        /// <summary>
        /// A null image returns false before any counter is touched. Otherwise both live counters
        /// go up by one and are copied into the clone, so with ImagesAcquired at 4, both the live
        /// state and the clone show 5.
        /// </summary>
        public bool AddFrame(ImageSubBlock image, ExperimentStateData clonedExperimentState, ExperimentStateData experimentState, double? x, double? y, double? z, DateTime? t,
                             IDataGrabberComponent camera)
        {
            if (image == null)
            {
                return false;
            }
            lock (this.stateLock)
            {
                if (experimentState != null)
                {
                    experimentState.ImagesAcquired += 1;
                    experimentState.TotalImagesAcquired += 1;
                    clonedExperimentState.ImagesAcquired = experimentState.ImagesAcquired;
                    clonedExperimentState.TotalImagesAcquired = experimentState.TotalImagesAcquired;
                }
            }

            return base.AddSubBlock(image, clonedExperimentState, x, y, z, t, null, camera);
        }

        /// <summary>
        /// Pulls the pooled stream, delegates to the stream overload, and then ends the pull. A
        /// null pull result makes the result false.
        /// </summary>
        public bool AddFrame(int poolId, ExperimentStateData clonedExperimentState, ExperimentStateData experimentState, double? x, double? y, double? z, DateTime? t, IDataGrabberComponent camera, SubsetBounds bounds = null)
        {
            var camImage = CameraImageStreamPool.Instance.BeginPull(poolId, false) as CameraImageStream;
            try
            {
                return this.AddFrame(camImage, clonedExperimentState, experimentState, x, y, z, t, camera, bounds);
            }
            finally
            {
                CameraImageStreamPool.Instance.EndPull(poolId);
            }
        }

        public bool AddFrame(CameraImageStream imageStream, ExperimentStateData clonedExperimentState, ExperimentStateData experimentState, double? x, double? y, double? z, DateTime? t, IDataGrabberComponent camera, SubsetBounds bounds = null)
        {
            if (imageStream == null)
            {
                return false;
            }
            // The frame is swapped into a new stream and that instance is wrapped, so the stream
            // passed in is not the object handed on to the graph.
            var tempVar = new CameraImageStream();
            tempVar.Swap(imageStream);
            var image = CameraImageStreamToImageSubBlockAdapter.Wrap(tempVar, bounds, null);
            // The ImageType tag is carried on the image so that UpdateOneTimeSettings can copy it
            // into the document subtype.
            if (!string.IsNullOrEmpty(tempVar.ImageType))
            {
                image.Metadata.Tags["ImageType"] = tempVar.ImageType;
            }
            lock (this.stateLock)
            {
                if (experimentState != null)
                {
                    experimentState.ImagesAcquired += 1;
                    experimentState.TotalImagesAcquired += 1;
                    clonedExperimentState.ImagesAcquired = experimentState.ImagesAcquired;
                    clonedExperimentState.TotalImagesAcquired = experimentState.TotalImagesAcquired;
                }
            }

            // An explicit time wins; otherwise the stream's own acquisition time is used.
            return base.AddSubBlock(image, clonedExperimentState, x, y, z, t.HasValue ? t : tempVar.AcquisitionTime, null, camera);
        }

        /// <summary>
        /// Each coordinate is taken from the explicit value first, then from the live hardware
        /// position, and falls back to 0. The time falls back to the image metadata's acquisition
        /// time.
        /// </summary>
        protected override Tuple<double, double, double, DateTime> GetCoordinates(ImageSubBlock image, double? x, double? y, double? z, DateTime? t)
        {
            double resultX = 0;
            double resultY = 0;
            double resultZ = 0;

            if(x.HasValue)
            {
                resultX = x.Value;
            } 
            else if (this.xaxis != null)
            {
                resultX = this.xaxis.GetPosition();
            }

            if(y.HasValue)
            {
                resultY = y.Value;
            }
            else if (this.yaxis != null)
            {
                resultY = this.yaxis.GetPosition();
            }

            if(z.HasValue)
            {
                resultZ = z.Value;
            }
            else if (this.focus != null)
            {
                resultZ = this.focus.GetPosition();
            }

            DateTime resultTime = t.HasValue ? t.Value : image.Metadata.AcquisitionTime;
            return new Tuple<double, double, double, DateTime>(resultX, resultY, resultZ, resultTime);
        }

        /// <summary>
        /// The base step runs first, and the start position set here is then offset by the
        /// channel's pixel shift.
        /// </summary>
        protected override void BeforeAddingImageSubBlockToProcessingGraph(ImageSubBlock image, ExperimentStateData state, object userData)
        {
            base.BeforeAddingImageSubBlockToProcessingGraph(image, state, userData);

            var grabber = userData as IDataGrabberComponent;
            if (grabber != null)
            {
                // ChannelsCurrent is 1-based, so values of 0 or beyond the scaling list, and
                // channels without scaling, skip positioning and leave the bounds as the base set
                // them.
                if (state.ChannelsCurrent > 0 && state.ChannelsCurrent <= this.scalingHelper.ChannelScalingInformations.Count
                    && this.scalingHelper.ChannelScalingInformations[state.ChannelsCurrent - 1] != null)
                {
                    // calculate ComputeFrame in relation to ComputeFrameMax and adjust image position accordingly
                    var totalMagnification = grabber.TotalMagnification;
                    var scaling = this.scalingHelper.ChannelScalingInformations[state.ChannelsCurrent - 1];
                    var frame = TilesHelper.GetScaledAcquisitionFrame(scaling, totalMagnification);
                    // A NaN stage position counts as 0. The frame is centred on the stage position
                    // and moved by the frame origin. For example, stage X 1000, frame width 200
                    // and frame X 10 give 1000 - 100 + 10 = 910, which is then converted to
                    // pixels.
                    var x = (double.IsNaN(image.Metadata.StageXPosition) ? 0 : image.Metadata.StageXPosition) - frame.Second.Width / 2 + frame.First.X;
                    var y = (double.IsNaN(image.Metadata.StageYPosition) ? 0 : image.Metadata.StageYPosition) - frame.Second.Height / 2 + frame.First.Y;
                    image.Bounds.StartX = Convert.ToInt32(ScalingCalculator.ConvertDistanceToPixels(x, totalMagnification, scaling.ImagePixelDistance.Width));
                    image.Bounds.StartY = Convert.ToInt32(ScalingCalculator.ConvertDistanceToPixels(y, totalMagnification, scaling.ImagePixelDistance.Height));
                }
            }

            // process image shift
            var multiTrackData = (this.Context.ExperimentBlock as AcquisitionBlockData).MultiTrackData();
            if (multiTrackData != null)
            {
                // The channel is looked up by the image's StartC. The shift applies even when no
                // grabber was given.
                var channelData = multiTrackData.GetChannelData(image.Bounds.StartC);
                if (channelData != null)
                {
                    image.Bounds.StartX += channelData.PixelShiftX;
                    image.Bounds.StartY += channelData.PixelShiftY;
                }
            }
        }

        /// <summary>
        /// The camera may be null when userData is not a camera; in that case the first frame
        /// writes no scaling.
        /// </summary>
        protected override void AfterAddingImageSubBlockToProcessingGraph(ImageSubBlock image, ExperimentStateData state, object userData)
        {
            var camera = userData as ICameraComponent;
            this.storageHelper.UpdateTimestamps(image.Metadata.AcquisitionTime, state);

            UpdateOneTimeSettings(image, state, camera);
        }

        protected override ProcessingGraph CreateDefaultProcessingGraph()
        {
            // The graph has a single active CZI sink that writes all scenes into one file.
            var graph = new ProcessingGraph("DefaultProcessingGraph");
            var fileSink = new CziFileSinkFilter("FileSink");
            fileSink.IsActive = true;
            fileSink.IsSplitScenes = false;
            graph.Add(fileSink, 1);
            return graph;
        }

        /// <summary>
        /// Initialize several settings from first incoming image
        /// </summary>
        private void UpdateOneTimeSettings(ImageSubBlock image, ExperimentStateData experimentState, ICameraComponent camera)
        {
            if (this.updateOneTimeSettingsCalled)
            {
                return;
            }

            if (camera != null)
            {
                // onlyOnce is true here, so scaling already written by another caller is left
                // alone.
                this.scalingHelper.AddScalingToDocument(camera, experimentState, true);
            }

            if (image.Metadata.Tags.Contains("ImageType"))
            {
                this.storageHelper.Document.Metadata.Information.Document.SubType = image.Metadata.Tags["ImageType"];
            }

            // check if SIM setup is activated
            var simActive = false;
            // The search stops at the first acquisition block with an activated ApoTome phase
            // setup. SIM then overrides any subtype taken from the ImageType tag.
            foreach (var experimentBlock in this.Context.Experiment.ExperimentBlocks)
            {
                var block = experimentBlock as AcquisitionBlock;
                if (block != null)
                {
                    var apoTomeData = block.GetDimensionSetup<ApoTomePhaseData>();
                    if (apoTomeData != null &&
                        apoTomeData.IsActivated)
                    {
                        simActive = true;
                        break;
                    }
                }
            }

            if (simActive)
            {
                this.storageHelper.Document.DocumentSubType = "SIM";
                this.storageHelper.Document.Metadata.Information.Document.SubType = "SIM";
            }

            // The display range is set from the first image's valid bits and pixel type, and the
            // result is written out with the metadata.
            this.storageHelper.Document.Metadata.DisplaySetting.InitializeRange(image.ValidBitsPerPixel, image.PixelType);
            this.storageHelper.File.WriteMetadata(this.storageHelper.Document.Metadata);

            this.updateOneTimeSettingsCalled = true;
        }
    }
}
