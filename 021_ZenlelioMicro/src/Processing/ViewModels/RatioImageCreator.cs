/*
 * Builds a single-channel float ratio image from a multi-channel fluorescence time series, with
 * one frame per time point. A frame comes either from one channel set against a reference, which
 * is a one-frame reference image or an average of nearby frames, or from two channels at the same
 * time point. Both cases use background values and optional thresholds from the ratio setup.
 * Frames are computed all at once on a background task, or one at a time through a delegate whose
 * completion is posted back to the caller's synchronization context. A shared lock and a list of
 * computed time indexes keep a frame from being computed twice. Computed frames are tagged in
 * metadata and announced through the ratio image's DataChanged event, and CreateInitialRatioImage
 * must allocate the ratio image before any calculation succeeds.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Threading.Tasks;

using Zenlelio.Micro.Acquisition;
using Zenlelio.Micro.Acquisition.Processing;
using Zenlelio.Micro.Diagnostics;
using Zenlelio.Micro.Document;
using CyriTix;
using Zenlelio.Micro.Metadata;
using RatioMethod = Zenlelio.Micro.Acquisition.RatioSetup.RatioMethod;

namespace Zenlelio.Micro.Processing.ViewModels
{
    public class RatioImageCreator
    {
        // members

        private delegate void AsyncCalculateRatioImageDelegate(AsyncOperation asyncOperation, int timeIndex);

        /// <summary>
        /// Time indexes whose ratio frame has been computed; checked before each calculation so a
        /// frame is not redone, and cleared by Reset and Initialize.
        /// </summary>
        private Collection<int> availableRatioImageTimeIndexes = new Collection<int>();
        /// <summary>
        /// Shared lock that serialises ratio calculations; Monitor locks are reentrant, so the
        /// nested lock in CalculateRatioImage(int) on the same thread does not block.
        /// </summary>
        private readonly object syncObject = new object();
        private RatioSetup ratioSetup;
        /// <summary>
        /// When false, UpdateCurrentRatioImage and the full-series CalculateRatioImage do nothing.
        /// </summary>
        private bool isRatioEnabled = true;

        public RatioImageCreator(ImageDocument imageData, RatioSetup ratioSetup, MeasurementDataProvider measurementData,
            IList<ChannelSetup> availableChannels)
        {
            ImageData = imageData;
            RatioSetup = ratioSetup;
            // The accessor supplies channel ids and background values for each time point; it gets
            // the same setup, data and channels both as constructor arguments and through its
            // setters.
            PhysiologyMeasurementAccessor = new PhysiologyMeasurementAccessor(ratioSetup, measurementData, availableChannels)
            {
                RatioSetup = ratioSetup,
                MeasurementData = measurementData,
                AvailableChannels = availableChannels
            };
        }
        
        // properties

        public PhysiologyMeasurementAccessor PhysiologyMeasurementAccessor { get; set; }
        public ImageDocument ImageData { get; set; }
        public ImageDocument RatioImage { get; set; }

        public RatioSetup RatioSetup
        {
            get
            {
                return ratioSetup;
            }
            set
            {
                // Forwards a changed setup to the measurement accessor so both objects use the
                // same ratio configuration; assigning the same instance again does nothing.
                if (ratioSetup != value)
                {
                    ratioSetup = value;
                    if (PhysiologyMeasurementAccessor != null)
                    {
                        PhysiologyMeasurementAccessor.RatioSetup = value;
                    }
                }
            }
        }

        public ImageDocument ReferenceImage { get; set; }

        public bool IsRatioEnabled
        {
            get { return isRatioEnabled; }
            set { isRatioEnabled = value; }
        }

        // methods

        public ImageDocument CreateInitialRatioImage()
        {
            // Returns null without touching any state when no source image is set; otherwise
            // Initialize clears the computed indexes and allocates a fresh ratio image.
            if (ImageData == null)
            {
                return null;
            }
            Initialize();
            return RatioImage;
        }

        public void UpdateCurrentRatioImage(int timeIndex, AsyncCallback callback = null)
        {
            if (isRatioEnabled)
            {
                CalculateRatioImageAsync(timeIndex, callback);
            }
        }

        public bool IsRatioCalculationEnabled()
        {
            // Dual wavelength needs no extra input, while single wavelength counts as enabled only
            // when a reference image name is set, and any other method gives false. && binds
            // tighter than ||, so the name test applies only to the single-wavelength case.
            return PhysiologyMeasurementAccessor != null && PhysiologyMeasurementAccessor.RatioSetup != null 
                && PhysiologyMeasurementAccessor.RatioSetup.IsRatioCalculationEnabled 
                && (PhysiologyMeasurementAccessor.RatioSetup.SelectedMethod == RatioMethod.DualWavelength ||
                    PhysiologyMeasurementAccessor.RatioSetup.SelectedMethod == RatioMethod.SingleWavelength && 
                    !String.IsNullOrEmpty(PhysiologyMeasurementAccessor.RatioSetup.RatioReferenceImageName));
        }

        public bool CalculateRatioImage()
        {
            if (RatioImage == null || ImageData == null || RatioSetup == null || !isRatioEnabled)
            {
                return false;
            }
            // Covers every time point of the source image, from StartT up to but excluding StartT
            // + SizeT; for example StartT 0 and SizeT 5 computes indexes 0 to 4.
            int start = ImageData.Bounds.StartT;
            int end = ImageData.Bounds.StartT + ImageData.Bounds.SizeT;
            for (int i = start; i < end; i++)
            {
                bool success = CalculateRatioImage(i);
                if (success)
                {
                    RecordRatioImageTimeIndex(i);
                }
            }
            // Returns true once the preconditions pass, even if some frames failed; only the
            // frames that succeeded are recorded.
            return true;
        }

        public void CalculateAndSaveRatioImage()
        {
            if (!RatioSetup.IsRatioImageGenerated)
            {
                return;
            }
            // Runs the full-series calculation on a background task and saves the ratio image only
            // if that calculation returned true.
            Task.Factory.StartNew(() => CalculateRatioImage()).ContinueWith(t =>
            {
                if (t.Result)
                {
                    SaveRatioImage();
                }
            }
            );
        }

        public void Reset()
        {
            // Clearing the indexes lets every frame be computed again; the ratio image itself is
            // left as it is.
            availableRatioImageTimeIndexes.Clear();
        }

        /// <summary>
        /// Calculates the Ratio for all time points in a background task.
        /// </summary>
        /// <param name="callbackAction">function to be called when processing has finished</param>
        public void CalculateRatioImageAsync(Action callbackAction = null)
        {
            try
            {
                // The continuation announces the change with time index 0 after the whole series
                // is done, then calls the callback whether or not the calculation succeeded.
                Task.Factory.StartNew(() => CalculateRatioImage()).ContinueWith(t =>
                {
                    if (t.Result)
                    {
                        NotifyRatioImageDataChanged(0);
                    }
                    if(callbackAction != null)
                    {
                        callbackAction();
                    }
                }
                );
            }
            catch
            {
            }
        }

        // helpers

        /// <summary>
        /// initialize the ratio image with the given image data
        /// </summary>
        private void Initialize()
        {
            availableRatioImageTimeIndexes.Clear();
            
            if (ImageData == null)
            {
                return;
            }
            // initialize ratio image
            InitializeRatioImage();
            // Only a running experiment subscribes to DataChanged; removing the handler before
            // adding it keeps repeated initialisation from subscribing twice.
            if (ExperimentHelper.IsExperimentRunning(ImageData))
            {
                // get notifications about new images
                ImageData.DataChanged -= OnImageDocumentDataChanged;
                ImageData.DataChanged += OnImageDocumentDataChanged;
            }
        }

        private void OnImageDocumentDataChanged(object sender, EventArgs eventArgs)
        {
            DataChangedEventArgs e = eventArgs as DataChangedEventArgs ?? new DataChangedEventArgs(DataChangeHints.All);
            var imageDocument = sender as ImageDocument;
            if (imageDocument == null)
            {
                return;
            }
            // getting notification about new images
            if (e.Hints.HasFlag(DataChangeHints.Bounds))
            {
                // The interval is clamped to 1 or 2, so at most every second new image triggers a
                // ratio update.
                int updateInterval = Math.Max(1, Math.Min(2, PhysiologyHelper.UpdateInterval));
                // When StartT is 0 the newest frame is the last one, StartT + SizeT - 1; for
                // example SizeT 5 gives 4, and with an interval of 2 the check passes and frame 3
                // is calculated.
                int currentTime = imageDocument.Bounds.StartT > 0 ? imageDocument.Bounds.StartT : imageDocument.Bounds.StartT + imageDocument.Bounds.SizeT - 1;
                currentTime = Math.Max(0, currentTime);
                // When no frame has been computed yet, the first notification triggers a
                // calculation whatever the interval.
                if (currentTime % updateInterval == 0 || availableRatioImageTimeIndexes.Count == 0)
                {
                    // Calculates the frame before the newest one, never going below 0.
                    UpdateCurrentRatioImage(Math.Max(0, currentTime - 1));
                }
            }
        }
        
        /// <summary>
        /// copy last ratio subblocks
        /// </summary>
        private void CopyLastSubblocks(int timeIndex)
        {
            // Does nothing when the target frame is already computed or no frame exists to copy
            // from; the source is the most recently recorded index, not necessarily the nearest
            // one.
            if(availableRatioImageTimeIndexes.Contains(timeIndex) || availableRatioImageTimeIndexes.Count == 0)
            {
                return;
            }
            int tLast = availableRatioImageTimeIndexes[availableRatioImageTimeIndexes.Count - 1];
            ImageAccessor imageAccessorLast = GetRatioImageAccessor(tLast);
            if (imageAccessorLast == null)
            {
                return;
            }
            ImageAccessor imageAccessor = GetRatioImageAccessor(timeIndex);
            if (imageAccessor == null)
            {
                return;
            }

            var timingSection = new TimingSection(this, 4, "CopyLastSubblocks");
            // copies the image data of the last subblocks into the new ones
            imageAccessor.CopyPixelsFromOtherAccessor(imageAccessorLast);
            NotifyRatioImageDataChanged(timeIndex);
            timingSection.Stop();
        }
        
        private void SaveRatioImage()
        {
            // Nothing is written unless the setup asks for a generated ratio image; the image is
            // then saved under the name "Ratio".
            if (!RatioSetup.IsRatioImageGenerated)
            {
                return;
            }
            var physiologyImageImportExport = new PhysiologyImageImportExport();
            physiologyImageImportExport.Save(RatioImage, "Ratio");
        }

        /// <summary>
        /// Calculate the Ratio for the given timeIndex
        /// </summary>
        /// <param name="timeIndex">time index</param>
        private void CalculateRatioImageTask(int timeIndex)
        {
            lock (syncObject)
            {
                if (availableRatioImageTimeIndexes.Contains(timeIndex))
                {
                    return;
                }
                try
                {
                    Task.Factory.StartNew(() => CalculateRatioImage(timeIndex)).ContinueWith(t =>
                    {
                        if (t.Result)
                        {
                           PostCalculation(timeIndex);
                        }
                    }
                    );
                }
                catch
                {
                }
            }
        }

        private void CalculateRatioImageAsync(int timeIndex, AsyncCallback callback = null)
        {
            // CreateOperation captures the current SynchronizationContext, so the completion
            // posted later runs OnRatioCalculationCompleted on the calling thread's context, such
            // as the WPF dispatcher.
            var asyncOperation = AsyncOperationManager.CreateOperation(null);
            var asyncDelegate = new AsyncCalculateRatioImageDelegate(CalculateRatioImageAsync);
            // BeginInvoke runs the calculation on a thread-pool thread, and the optional callback
            // fires when that delegate finishes.
            asyncDelegate.BeginInvoke(asyncOperation, timeIndex, callback, null);
        }

        private void CalculateRatioImageAsync(AsyncOperation asyncOperation, int timeIndex)
        {
            lock (syncObject)
            {
                // A frame that is already computed returns without posting a completion, so no
                // change notification follows.
                if (availableRatioImageTimeIndexes.Contains(timeIndex))
                {
                    return;
                }
                bool success = false;
                try
                {
                    success = CalculateRatioImage(timeIndex);
                }
                finally
                {
                    // Posting from finally ends the operation even when the calculation throws;
                    // success then stays false and nothing is recorded.
                    asyncOperation.PostOperationCompleted(OnRatioCalculationCompleted, new Tuple<bool, int>(success, timeIndex));
                }
            }
        }

        private void OnRatioCalculationCompleted(object arg)
        {
            var tuple = arg as Tuple<bool, int>;
            // Item1 is the success flag and Item2 the time index; a failed frame stays unrecorded,
            // so a later request can try it again.
            if (tuple != null && tuple.Item1)
            {
                PostCalculation(tuple.Item2);
            }
        }

        private void PostCalculation(int timeIndex)
        {
            // Recording first puts the calculated tag on the frame's sub-blocks before listeners
            // hear about the change.
            RecordRatioImageTimeIndex(timeIndex);
            NotifyRatioImageDataChanged(timeIndex);
        }

        private bool CalculateRatioImage(int timeIndex)
        {
            if (RatioImage == null || ImageData == null || RatioSetup == null)
            {
                return false;
            }
            // A frame that is already computed reports false, so callers neither record nor
            // announce it again.
            if (availableRatioImageTimeIndexes.Contains(timeIndex))
            {
                return false;
            }

            lock (syncObject)
            {
                bool success = false;
                // Only the single- and dual-wavelength methods compute anything; any other method
                // returns false.
                switch (RatioSetup.SelectedMethod)
                {
                    case RatioMethod.SingleWavelength:
                        success = CalculateSingleWavelengthRatioImage(timeIndex);
                        break;
                    case RatioMethod.DualWavelength:
                        success = CalculateDualWavelengthRatioImage(timeIndex);
                        break;
                }
                return success;
            }
        }

        private bool CalculateSingleWavelengthRatioImage(int timeIndex)
        {
            var timingSection = new TimingSection(this, 1, "CalculateSingleWavelengthRatioImage");

            try
            {
                // The first input comes from the first reference channel at this time point; a
                // missing channel or sub-block gives null and a false result.
                ImageAccessor imageAccessorRatio1 = GetChannelImageAccessor(RatioSetup.SelectedReferenceIdChannel1, timeIndex);
                if (imageAccessorRatio1 == null)
                {
                    timingSection.Stop();
                    return false;
                }
                ImageAccessor imageAccessorResult = GetRatioImageAccessor(timeIndex);
                if (imageAccessorResult == null)
                {
                    timingSection.Stop();
                    return false;
                }
                var backgroundValues = PhysiologyMeasurementAccessor.GetBackgroundValues(timeIndex);
                int channelId = PhysiologyMeasurementAccessor.GetChannelId(RatioSetup.SelectedReferenceIdChannel1);
                // A reference image with fewer than two time points is the fixed second input,
                // read at its own start time. Otherwise the second input averages up to
                // AverageFrame frames of the same channel around timeIndex.
                ImageAccessor imageAccessorRatio2 = 
                    ReferenceImage != null && ReferenceImage.Bounds.SizeT < 2
                        ? GetConvertionImageAccessor(ReferenceImage, RatioSetup.SelectedReferenceIdChannel1, ReferenceImage.Bounds.StartT)
                        : CalculateAverageImage(channelId, timeIndex);
                if (imageAccessorRatio2 == null)
                {
                    timingSection.Stop();
                    return false;
                }

                var timingSectionRatio = new TimingSection(this, 3, "ImageRatio");
                // Only the first channel's background goes in, negated, as Offset1, and Threshold1
                // is 0 unless the optional threshold is switched on.
                var imageRatio = new ImageRatio
                {
                    RatioMode = RatioMode.Ratio,
                    ClipNegativeToZero = true,
                    Factor = (float)(RatioSetup.Multiplicator),
                    Offset1 = -(float)backgroundValues[0],
                    Input = imageAccessorRatio1,
                    Input2 = imageAccessorRatio2,
                    Output = imageAccessorResult,
                    OutputPixelType = PixelType.Gray32Float,
                    Threshold1 = RatioSetup.IsOptionalThreshold ? RatioSetup.OptionalThresholdChannel1 : 0
                };
                imageRatio.Execute();
                timingSectionRatio.Stop();
                timingSection.Stop();
                return true;
            }
            catch
            {
                // Any exception during setup or execution makes the frame count as failed.
                timingSection.Stop();
                return false;
            }
        }

        private bool CalculateDualWavelengthRatioImage(int timeIndex)
        {
            try
            {
                // Both channels must have a sub-block at this time point; if either is missing the
                // method returns false before anything is written.
                ImageAccessor imageAccessorRatio1 = GetChannelImageAccessor(RatioSetup.SelectedReferenceIdChannel1, timeIndex);
                ImageAccessor imageAccessorRatio2 = GetChannelImageAccessor(RatioSetup.SelectedReferenceIdChannel2, timeIndex);
                if (imageAccessorRatio1 == null || imageAccessorRatio2 == null)
                {
                    return false;
                }

                var timingSection = new TimingSection(this, 1, "CalculateDualWavelengthRatioImage");
                
                ImageAccessor imageAccessorResult = GetRatioImageAccessor(timeIndex);
                if (imageAccessorResult == null)
                {
                    return false;
                }
                var backgroundValues = PhysiologyMeasurementAccessor.GetBackgroundValues(timeIndex);
                // backgroundValues[0] and [1] belong to the first and second channel and go in
                // negated as the two offsets; both thresholds are 0 unless the optional threshold
                // is on.
                var imageRatio = new ImageRatio
                {
                    RatioMode = RatioMode.Ratio2,
                    ClipNegativeToZero = true,
                    Factor = (float)(RatioSetup.Multiplicator),
                    Offset1 = -(float)backgroundValues[0],
                    Offset2 = -(float)backgroundValues[1],
                    Input = imageAccessorRatio1,
                    Input2 = imageAccessorRatio2,
                    Output = imageAccessorResult,
                    OutputPixelType = PixelType.Gray32Float,
                    Threshold1 = RatioSetup.IsOptionalThreshold ? RatioSetup.OptionalThresholdChannel1 : 0,
                    Threshold2 = RatioSetup.IsOptionalThreshold ? RatioSetup.OptionalThresholdChannel2 : 0
                };
                imageRatio.Execute();
                timingSection.Stop();
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// raize the ratio image data changed event
        /// </summary>
        private void NotifyRatioImageDataChanged(int timeIndex)
        {
            // Keeps the full ratio bounds but moves StartT to the given index; exceptions thrown
            // by DataChanged handlers are swallowed.
            var bounds = RatioImage.Bounds.Clone();
            bounds.StartT = timeIndex;
            try
            {
                RatioImage.RaiseDataChanged(new DataChangedEventArgs(DataChangeHints.Bounds | DataChangeHints.Pixels, bounds));
            }
            catch
            { }
        }
        
        private void RecordRatioImageTimeIndex(int timeIndex)
        {
            // The guard keeps each index listed once, even when this is called for a frame that is
            // already recorded.
            lock (syncObject)
            {
                if (!availableRatioImageTimeIndexes.Contains(timeIndex))
                {
                    availableRatioImageTimeIndexes.Add(timeIndex);
                }
            }
            // set the TagRatioIsCalculated marker
            var bounds = RatioImage.Bounds.Clone();
            bounds.StartT = timeIndex;
            bounds.SizeT = 1;
            // Every sub-block at this time point gets the tag, with the tag name stored as its own
            // value.
            var ratioSubblocks = RatioImage.SubBlocks.GetSubset(bounds);
            foreach (ImageSubBlock ratioSubblock in ratioSubblocks)
            {
                ratioSubblock.Metadata.Tags[PhysiologyHelper.TagRatioIsCalculated] = PhysiologyHelper.TagRatioIsCalculated;
            }
        }

        /// <summary>
        /// initialize ratio image
        /// </summary>
        private void InitializeRatioImage()
        {
            if (ImageData == null)
            {
                return;
            }
            // copy the image bounds (without channel dimension) into ratio image
            var bounds = ImageData.Bounds.Clone();
            // One channel, with the same X, Y and T extent as the source otherwise; pixel type and
            // spatial scaling are copied into the metadata.
            bounds.SizeC = 1;
            RatioImage = new ImageDocument(PixelType.Gray32Float, bounds);
            RatioImage.Metadata.Information.Image.PixelType = RatioImage.PixelType;
            RatioImage.Metadata.Scaling = ImageData.Metadata.Scaling;
        }

        /// <summary>
        /// the ratio image accessor relevant to the current ratio
        /// </summary>
        private ImageAccessor GetRatioImageAccessor(int timeIndex)
        {
            // Creates the ratio image on demand when it is missing but source data exist.
            if (RatioImage == null)
            {
                if (ImageData == null)
                {
                    return null;
                }
                InitializeRatioImage();
            }
            var bounds = RatioImage.Bounds.Clone();
            bounds.StartT = timeIndex;
            bounds.SizeT = 1;
            var subsets = RatioImage.SubBlocks.GetSubset(bounds);
            bool consistent = true; // indicates if all subblocks have the same bounds
            // A time point outside the ratio image, or one without sub-blocks, gets a new
            // sub-block sized to the source X and Y, and that sub-block is added to the image.
            if (!RatioImage.Bounds.GetRange(ImageDimension.T).Contains(timeIndex) || subsets.Count == 0)
            {
                consistent = false;
                bounds.StartX = ImageData.Bounds.StartX;
                bounds.SizeX = ImageData.Bounds.SizeX;
                bounds.StartY = ImageData.Bounds.StartY;
                bounds.SizeY = ImageData.Bounds.SizeY;
                // create a new subblock
                var subblock = new ImageSubBlock(RatioImage.PixelType, bounds);
                RatioImage.SubBlocks.Add(subblock);
            }
            else
            {
                bounds.StartX = ImageData.Bounds.StartX;
                bounds.SizeX = ImageData.Bounds.SizeX;
                bounds.StartY = ImageData.Bounds.StartY;
                bounds.SizeY = ImageData.Bounds.SizeY;
                 // check for consistency, since the first time point (background time point) might have different bounds
                foreach (ImageSubBlock subblock in subsets)
                {
                    // Sub-blocks whose bounds differ from the source X and Y at this time point
                    // are re-initialised to those bounds.
                    if (!subblock.Bounds.Matches(bounds))
                    {
                        consistent = false;
                        subblock.Initialize(RatioImage.PixelType, bounds);
                    }
                }
            }
            // Image bounds are recomputed only after a sub-block was added or re-initialised.
            if (!consistent)
            {
                RatioImage.RecalculateBounds();
            }
            // The accessor covers one time point and the source's X and Y range.
            return RatioImage.CreateAccessor(bounds); 
        }

        private ImageAccessor GetChannelImageAccessor(long referenceChannelId, int timeIndex)
        {
            return GetConvertionImageAccessor(ImageData, referenceChannelId, timeIndex);
        }

        /// <summary>
        /// returns a conversion ImageAccessor with specified channel and the specified timepoint dimension
        /// for projects, this ImageAccessor will return null, since it wouldn't be a conversion ImageAccessor
        /// </summary>
        private ImageAccessor GetConvertionImageAccessor(ImageDocument imageDocument ,long referenceChannelId, int timeIndex)
        {
            // GetChannelId maps the reference id to a channel index; a negative result means no
            // channel, and the method returns null.
            var channelId = PhysiologyMeasurementAccessor.GetChannelId(referenceChannelId); // undefined channel = -1
            if (channelId < 0
                || imageDocument == null || !imageDocument.Bounds.ValidX || !imageDocument.Bounds.ValidY
                || PhysiologyHelper.GetImageSubBlock(imageDocument, channelId, timeIndex) == null)
            {
                return null;
            }
            var bounds = imageDocument.Bounds.Clone();
            // T and C are narrowed only when the document has those dimensions, so a document
            // without a time or channel axis is accessed as a whole.
            if (bounds.ValidT)
            {
                // time point specified
                bounds.StartT = timeIndex;
                bounds.SizeT = 1;
            }
            if (bounds.ValidC)
            {
                // channel specified
                bounds.StartC = channelId;
                bounds.SizeC = 1;
            }
            return imageDocument.CreateAccessor(bounds);
        }

        /// <summary>
        /// Calculates a temporary image containing the average of all or "n" frames
        /// </summary>
        private ImageAccessor CalculateAverageImage(ImageDocument imageDocument, int channelId, int startT)
        {
            // create temp image
            var bounds = imageDocument.Bounds.Clone();
            
            // The start is clamped to the last frame and the span to at most AverageFrame frames;
            // for example SizeT 10, AverageFrame 4 and startT 3 average frames 3 to 6.
            bounds.StartT = Math.Min(startT, bounds.StartT + bounds.SizeT - 1);
            bounds.SizeT = Math.Min(RatioSetup.AverageFrame, bounds.SizeT);
            bounds.StartC = channelId;
            bounds.SizeC = 1;

            var inputImageAccessorAverage = imageDocument.CreateAccessor(bounds);

            var boundsOutput = bounds.Clone();
            // The result is held in a new one-frame temporary document at T 0, kept apart from the
            // source and ratio images.
            boundsOutput.StartT = 0;
            boundsOutput.SizeT = 1;
            var imageDocumentAverage = new ImageDocument(imageDocument.PixelType, boundsOutput);

            var outputImageAccessorAverage = imageDocumentAverage.CreateAccessor(boundsOutput);

            int averageSpan = Math.Min(RatioSetup.AverageFrame, bounds.SizeT);
            const float offset = 1f;
            TimeAverage.Execute(inputImageAccessorAverage, outputImageAccessorAverage, averageSpan, offset);
            return outputImageAccessorAverage;
        }

        /// <summary>
        /// returns a temporary image containing the average of all or "n" frames
        /// </summary>
        private ImageAccessor CalculateAverageImage(int channelId, int timeIndex)
        {
            // Centres the window on timeIndex by integer halving, shifts it back near the end and
            // clamps it at 0. For example, with SizeT 20 and AverageFrame 4, timeIndex 10 gives 8,
            // timeIndex 19 gives 16 and timeIndex 1 gives 0.
            int startT = ImageData.Bounds.SizeT < timeIndex + RatioSetup.AverageFrame - RatioSetup.AverageFrame / 2 ? ImageData.Bounds.SizeT - RatioSetup.AverageFrame : timeIndex - RatioSetup.AverageFrame / 2;
            startT = Math.Max(0, startT); // not before start time
            return CalculateAverageImage(ImageData, channelId, startT);
        }
    }
}
