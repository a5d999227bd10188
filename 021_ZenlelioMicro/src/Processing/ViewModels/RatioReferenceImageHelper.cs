/*
 * Builds a ratio reference image in two passes. First it makes a copy in which the mean background
 * value is subtracted from each of the two reference channels, then it averages that copy over
 * time. Background values come from a physiology measurement accessor that is built lazily and
 * reuses an open Dynamics view's measurement data where it can. Set TimeRange before calling
 * CreateReferenceImage. Saving the result is a separate call.
 */
using System;
using System.Collections.Generic;
using Zenlelio.Micro.Acquisition;
using Zenlelio.Micro.Acquisition.Processing;
using Zenlelio.Micro.Application;
using Zenlelio.Micro.Controls;
using CyriTix;

namespace Zenlelio.Micro.Processing.ViewModels
{
    public class RatioReferenceImageHelper
    {
        private PhysiologyMeasurementAccessor measurementAccessor;
        /// <summary>
        /// Frames to correct, where null means every frame of ImageData. It is read when
        /// CreateReferenceImage runs.
        /// </summary>
        private ImageDimensionRange timeRange;

        public RatioReferenceImageHelper(ImageDocument imageDocument, RatioSetup ratioSetup, IList<ChannelSetup> availableChannels)
        {
            ImageData = imageDocument;
            RatioSetup = ratioSetup;
            AvailableChannels = availableChannels;
        }

        public ImageDimensionRange TimeRange
        {
            get { return timeRange; }
            set { timeRange = value; }
        }

        private ImageDocument ImageData { get; set; }

        private RatioSetup RatioSetup{ get; set; }

        private IList<ChannelSetup> AvailableChannels { get; set; }

        /// <summary>
        /// Built on first use and then kept for the life of this helper, so a Dynamics view opened
        /// later is not picked up. Without such a view, a new provider gets time-series storage
        /// created from ImageData so background values can still be read.
        /// </summary>
        private PhysiologyMeasurementAccessor MeasurementAccessor
        {
            get
            {
                if (measurementAccessor == null)
                {
                    MeasurementDataProvider measurementData = null;
                    ViewInfo viewInfo = DocumentContainerArea.Instance.CurrentDocumentContainer.ViewInfos["Dynamics"];
                    if (viewInfo != null)
                    {
                        ImagePhysiologyViewModel imagePhysiologyViewModel = viewInfo.Viewer as ImagePhysiologyViewModel;
                        if (imagePhysiologyViewModel != null)
                        {
                            measurementData = imagePhysiologyViewModel.PhysiologyMeasurementViewModel.PhysiologyMeasurementOperator.MeasurementData;
                        }
                    }
                    if (measurementData == null)
                    {
                        measurementData = new MeasurementDataProvider();
                        measurementData.TimeSeriesMeasurementsStorage = PhysiologyHelper.CreateTimeSeriesMeasurementsStorage(ImageData, "TimeSeriesMeasurements", false);
                    }
                    measurementAccessor = new PhysiologyMeasurementAccessor(RatioSetup, measurementData, AvailableChannels);
                }
                return measurementAccessor;
            }
        }

        /// <summary>
        /// Returns null when there is no image data or when averaging fails. A corrected image with
        /// fewer than two frames is returned without averaging.
        /// </summary>
        public ImageDocument CreateReferenceImage()
        {
            ImageDocument correctedImage = ApplyBackgroundCorrection();
            return CalculateAverageReferenceImage(correctedImage);
        }

        /// <summary>
        /// Saves a given reference image and retuns the path of the saved file.
        /// </summary>
        public string SaveReferenceImage(ImageDocument referenceImage)
        {
            PhysiologyImageImportExport imageIO = new PhysiologyImageImportExport();
            return imageIO.Save(referenceImage, "RatioReference");             
        }

        private ImageDocument CalculateAverageReferenceImage(ImageDocument imageDocument)
        {
            if (imageDocument == null)
            {
                return null;
            }

            if (imageDocument.Bounds.SizeT < 2)
            {
                return imageDocument;
            }

            try
            {
                ImageDocument averageImage = new ImageDocument(imageDocument.PixelType, imageDocument.Bounds);

                // The total frame count (e.g. 20 for a 20-frame series) and a factor of 1 are
                // passed to TimeAverage with a target of the same bounds.
                int index_mean = imageDocument.Bounds.SizeT;
                float factor = 1.0f;

                TimeAverage.Execute(imageDocument, averageImage, index_mean, factor);

                return averageImage;
            }
            catch (Exception e)
            {
                // Errors are shown to the user instead of thrown, and the method falls through to
                // return null.
                ExtendedMessageBox.Show(e.Message);
            }

            return null;
        }

        private ImageDocument ApplyBackgroundCorrection()
        {
            if (ImageData == null)
            {
                return null;
            }
            // Background means cover all frames of ImageData, even when TimeRange narrows the
            // output.
            double[] bgValues = GetAverageBackgroundValues();
            var correctedImage = new ImageDocument();

            // With a range, the copy keeps the source bounds except for a time axis of
            // TimeRange.Size frames starting at 0, and it takes a metadata clone.
            if (timeRange == null)
            {
                correctedImage.InitializeFrom(ImageData, ImageInitializeModes.All);
            }
            else
            {
                var bounds = ImageData.Bounds.Clone();
                bounds.StartT = 0;
                bounds.SizeT = timeRange.Size;
                correctedImage.Initialize(ImageData.PixelType, bounds);
                correctedImage.SetMetadata(ImageData.Metadata.Clone(false));
            }
            
            // Background index 0 pairs with reference channel 1 and index 1 with channel 2.
            SubstractBackground(bgValues[0], RatioSetup.SelectedReferenceIdChannel1, correctedImage);
            SubstractBackground(bgValues[1], RatioSetup.SelectedReferenceIdChannel2, correctedImage);
            return correctedImage;
        }

        private double[] GetAverageBackgroundValues()
        {
            double[] bgValues = new double[2];

            // Sums each channel's background over absolute frames StartT to StartT+SizeT-1, then
            // divides by the frame count. For example, 100 and 110 over two frames give 105.
            for (int i = ImageData.Bounds.StartT; i < ImageData.Bounds.StartT + ImageData.Bounds.SizeT; i ++)
            {
                double[] bgValuesCurrentT = MeasurementAccessor.GetBackgroundValues(i);
                bgValues[0] += bgValuesCurrentT[0];
                bgValues[1] += bgValuesCurrentT[1];
            }
            bgValues[0] /= ImageData.Bounds.SizeT;
            bgValues[1] /= ImageData.Bounds.SizeT;
            return bgValues;
        }

        private void SubstractBackground(double backgroundValue, long referenceChannelId, ImageDocument correctedImage)
        {
            // A result of -1 means no matching channel, and nothing is subtracted.
            int channelId = MeasurementAccessor.GetChannelId(referenceChannelId);
            if ( channelId == -1)
            {
                return;
            }
            AddConstant addConstant = new AddConstant();
            var sourceBounds = ImageData.Bounds.Clone();
            sourceBounds.StartC = channelId;
            sourceBounds.SizeC = 1;
            // With a range of Start 10 and Size 5, source frames 10 to 14 are written to
            // destination frames 0 to 4.
            var destBounds = sourceBounds.Clone();
            if (timeRange != null)
            {
                sourceBounds.StartT = timeRange.Start;
                sourceBounds.SizeT = timeRange.Size;
                destBounds.StartT = 0;
                destBounds.SizeT = timeRange.Size;
            }
            addConstant.Input = ImageData.CreateAccessor(sourceBounds);
            addConstant.Output = correctedImage.CreateAccessor(destBounds);
            // Subtracts by adding the negated background, so 105 lowers every pixel of that
            // channel by 105.
            addConstant.Operand = - backgroundValue;
            addConstant.Execute();
        }
    }
}
