/*
 * Derives and records pixel scaling for the acquisition document. For each activated channel,
 * InitializeDataGrabberScalingInformations reads the camera parameters of its imaging device into
 * scaling entries, in channel order. These entries are indexed later by the 1-based current
 * channel. AddScalingToDocument turns the current channel's pixel distance and the grabber's
 * magnification into X, Y and optionally Z scaling in the document. It is guarded by a lock, an
 * only-once flag and the last magnification written.
 */
using System.Collections.Generic;
using System.Windows;
using Zenlelio.Micro.AcquisitionEngine;
using Zenlelio.Micro.Algorithm;
using Zenlelio.Micro.Components.Cameras;
using Zenlelio.Micro.Devices;
using Zenlelio.Micro.Diagnostics;
using Zenlelio.Micro.Hardware;
using CyriTix;
using Zenlelio.Micro.Utilities;

namespace Zenlelio.Micro.LM.AcquisitionEngine
{
    internal class ScalingHelper : ExperimentContextEntry
    {
        private static readonly ILog2 Log = Log4NetWrapper.GetLogger(typeof(ScalingHelper));
        public ScalingHelper(ExperimentContext context) : base(context)
        {
            this.DataGrabberScalingInformations = new List<DataGrabberScalingInformation>();
            this.AllDataGrabberScalingInformations = new List<DataGrabberScalingInformation>();
            this.ChannelScalingInformations = new List<DataGrabberScalingInformation>();
        }

        /// <summary>
        /// Rebuilt on each initialization. Entries are added only for channels whose scaling
        /// parameters are all present.
        /// </summary>
        public List<DataGrabberScalingInformation> DataGrabberScalingInformations { get; private set; }

        /// <summary>
        /// Never cleared, so it keeps entries from earlier initializations as well as the current
        /// ones.
        /// </summary>
        public List<DataGrabberScalingInformation> AllDataGrabberScalingInformations { get; private set; }

        private bool wasScalingAlreadyAdded;
        /// <summary>
        /// The magnification last written to the document, or null before the first write.
        /// </summary>
        private double? totalMagnification;

        private readonly object wasScalingAlreadyAddedLock = new object();

        /// <summary>
        /// One slot per activated channel, in channel order; null when the channel has no scaling.
        /// </summary>
        public List<DataGrabberScalingInformation> ChannelScalingInformations { get; private set; }

        /// <summary>
        /// A null or non-acquisition block leaves the per-block list empty. A channel is skipped
        /// when its device is not a data grabber or its parameters are incomplete.
        /// </summary>
        public void InitializeDataGrabberScalingInformations()
        {
            var acquistionBlock = this.Context.ExperimentBlock as AcquisitionBlockData;
            this.DataGrabberScalingInformations.Clear();
            this.ChannelScalingInformations.Clear();
            if (acquistionBlock == null)
            {
                return;
            }

            foreach (var track in acquistionBlock.MultiTrackData().Tracks)
            {
                if (track.IsActivated)
                {
                    foreach (var channel in track.Channels)
                    {
                        if (channel.IsActivated)
                        {
                            DataGrabberScalingInformation scalingInformation = null;
                            var grabberComponent = HardwareManager.Instance.HardwareComponentById(channel.ImagingDeviceName) as IDataGrabberComponent;
                            if (grabberComponent != null)
                            {
                                scalingInformation = this.GetScalingInformation(grabberComponent, channel.ValidatedCameraParameters);
                                if (scalingInformation != null)
                                {
                                    this.DataGrabberScalingInformations.Add(scalingInformation);
                                    this.AllDataGrabberScalingInformations.Add(scalingInformation);
                                }
                            }

                            this.ChannelScalingInformations.Add(scalingInformation);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns true only when scaling was written. It returns false when scaling was already
        /// written and onlyOnce is set, or when the grabber's magnification equals the one last
        /// written, even if onlyOnce is false.
        /// </summary>
        public bool AddScalingToDocument(IDataGrabberComponent dataGrabber, ExperimentStateData experimentState, bool onlyOnce)
        {
            var acquistionBlock = this.Context.ExperimentBlock as AcquisitionBlockData;
            lock (this.wasScalingAlreadyAddedLock)
            {
                var storageHelper = this.Context.StorageHelper;

                if (this.wasScalingAlreadyAdded && onlyOnce)
                {
                    return false;
                }

                var totalMagnification = dataGrabber.TotalMagnification;
                if (this.totalMagnification != null && totalMagnification == this.totalMagnification)
                {
                    return false;
                }

                // The new magnification is stored before anything is written, so it is the value
                // compared on later calls.
                this.totalMagnification = totalMagnification;

                var cameraPixelDistance = new Size(0, 0);
                // When the current channel has no entry, the pixel distance stays 0 x 0 and the
                // X/Y scaling is computed from zero.
                if (experimentState.ChannelsCurrent > 0 && experimentState.ChannelsCurrent <= this.ChannelScalingInformations.Count
                    && this.ChannelScalingInformations[experimentState.ChannelsCurrent - 1] != null)
                {
                    cameraPixelDistance = this.ChannelScalingInformations[experimentState.ChannelsCurrent - 1].ImagePixelDistance;
                }

                // X and Y are each the distance covered by one pixel at the given magnification,
                // with the camera pixel distance read as micrometres.
                var xScaling = ScalingCalculator.ConvertPixelsToDistanceUnitItem(1, this.totalMagnification.Value, DistanceUnitItem.FromMicrometers(cameraPixelDistance.Width));
                var yScaling = ScalingCalculator.ConvertPixelsToDistanceUnitItem(1, this.totalMagnification.Value, DistanceUnitItem.FromMicrometers(cameraPixelDistance.Height));
                var defaultScalingUnit = "um";
                // The grabber's DefaultScalingUnit parameter, when present, replaces the "um"
                // default for every axis written here.
                var scalingParam = dataGrabber.GetParameter("DefaultScalingUnit");
                if (scalingParam != null)
                {
                    defaultScalingUnit = scalingParam.Value;
                }
                xScaling.DefaultUnitFormat = defaultScalingUnit;
                yScaling.DefaultUnitFormat = defaultScalingUnit;

                if (Log.IsDebugEnabled)
                {
                    Log.DebugFormat("AddScalingToDocument(): Writing the following x/y scaling to document: {0} / {1}", xScaling, yScaling);
                }

                storageHelper.Document.Metadata.Scaling[ImageDimension.X] = xScaling;
                storageHelper.Document.Metadata.Scaling[ImageDimension.Y] = yScaling;

                if (acquistionBlock != null && acquistionBlock.ZStackData().IsActivated)
                {
                    // Magnification 1 is passed, so only the stack Interval in micrometres
                    // determines the z step. Z is written only when the z-stack is activated.
                    var zScaling = ScalingCalculator.ConvertPixelsToDistanceUnitItem(1, 1, DistanceUnitItem.FromMicrometers(acquistionBlock.ZStackData().Interval));
                    zScaling.DefaultUnitFormat = defaultScalingUnit;
                    if (Log.IsDebugEnabled)
                    {
                        Log.DebugFormat("AddScalingToDocument(): Writing the following z scaling to document: {0}", zScaling);
                    }
                    storageHelper.Document.Metadata.Scaling[ImageDimension.Z] = zScaling;
                }

                storageHelper.Document.Metadata.Scaling.CameraPixelDistance = cameraPixelDistance;
                storageHelper.Document.Metadata.Scaling.CameraName = dataGrabber.Configuration.Name;

                // Set only after every write succeeds, so a failed attempt does not block later
                // calls that use onlyOnce.
                this.wasScalingAlreadyAdded = true;

                return true;
            }
        }

        /// <summary>
        /// Pixel distance, image frame and maximum frame must all be present; if any is missing, a
        /// warning is logged and null is returned. An empty size or rectangle is passed as the
        /// fallback for each value read.
        /// </summary>
        private DataGrabberScalingInformation GetScalingInformation(IDataGrabberComponent dataGrabber, ParameterCollection parameters)
        {
            var result = new DataGrabberScalingInformation();
            result.DataGrabber = dataGrabber;
            var imagePixelDistance = parameters.Find("ImagePixelDistances");
            var imageFrame = parameters.Find("ImageFrame");
            var maxImageFrame = parameters.Find("ImageFrame.Max");
            if (imagePixelDistance != null)
            {
                result.ImagePixelDistance = PropertyConverter.GetSizeFromString(imagePixelDistance.Value, new Size(0, 0));
            }
            else
            {
                Log.Warn("GetScalingInformation(): Can't get image pixel distance: No according parameter available.");
                return null;
            }

            if (imageFrame != null)
            {
                result.ImageRectangle = PropertyConverter.GetRectFromString(imageFrame.Value, new Rect());
            }
            else
            {
                Log.Warn("GetScalingInformation(): Can't get image rectangle: No according parameter available.");
                return null;
            }

            if (maxImageFrame != null)
            {
                // Only the size of the maximum frame is kept, and its position is dropped.
                result.MaxImageSize = PropertyConverter.GetRectFromString(maxImageFrame.Value, new Rect()).Size;
            }
            else
            {
                Log.Warn("GetScalingInformation(): Can't get maximum image size: No according parameter available.");
                return null;
            }

            if (Log.IsDebugEnabled)
            {
                Log.DebugFormat("GetScalingInformation(): {0}", result.ToString());
            }
            return result;
        }
    }
}
