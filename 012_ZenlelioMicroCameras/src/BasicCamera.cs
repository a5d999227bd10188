/*
 * Turns raw camera frames into finished microscope images and manages the reference data this
 * needs. Every acquisition path (auto-exposure snap, average, HDR, graph, external, live and
 * continuous) gets pixels through GetSnapImageCore or a delegate. It then calls
 * PerformImagePostProcessing, which runs colour profile and pre-LUT, black reference, shading
 * reference, noise filter, unsharp mask and a brightness/contrast/gamma table, then orientation
 * and dual camera calibration. These steps run either directly on the image or through processing
 * graphs, which are built only when the UsePostProcessingGraphs setting is on. Shading references
 * and dual camera calibrations live in dictionaries keyed by identifier and are selected per
 * acquisition. Live mode works on the liveParameters clone made in StartLive, which GetLiveImage
 * reads every frame and merges back when it changes.
 */
#pragma warning disable 1591, 0114

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows;

using Zenlelio.Micro.Acquisition;
using Zenlelio.Micro.Acquisition.Processing;
using Zenlelio.Micro.Cameras;
using Zenlelio.Micro.Cameras.Primitives;
using Zenlelio.Micro.Devices;
using Zenlelio.Micro.Diagnostics;
using Zenlelio.Micro.Document;
using CyriTix;
using CyriTix.Codecs;
using CyriTix.Primitives;
using Zenlelio.Micro.Processing;
using Zenlelio.Micro.Processing.Primitives;
using Zenlelio.Micro.RawImageDecoders;
using Zenlelio.Micro.Utilities;
using Zenlelio.Micro.Win32;
using Zenlelio.Micro.Interfaces;


namespace Zenlelio.Micro.Cameras
{
    /// <summary>
    /// This class implements <see cref="Camera"/> acquisition functions based on utilities
    /// such as <see cref="CameraBlackReference"/> or <see cref="CameraShadingReference"/>
    /// and <see cref="ProcessingGraph"/> for pre and post processing.
    /// </summary>
    public class BasicCamera : Camera
    {
        /// <summary>
        /// Polling interval in milliseconds for waits on graph finished events, and the pause after
        /// a graph is force-stopped. StartLive also subtracts it from the frame period when seeding
        /// the live delay. StartTemperatureUpdateTask passes the same number as the seconds field
        /// of a TimeSpan, so that task is delayed by 10 seconds.
        /// </summary>
        private const int GraphStopDelay = 10;

        private static readonly ILog2 log = Log4NetWrapper.GetLogger(typeof(BasicCamera));

        /// <summary>
        /// Calibration chosen by UseDualCameraCalibration, or null when none is selected.
        /// PrepareDelivery builds per-slot decoder parameters only while this is non-null.
        /// </summary>
        private Zenlelio.Micro.Cameras.Primitives.DualCameraCalibration dualCameraCalibration;
        /// <summary>
        /// Loaded dual camera calibration documents keyed by identifier. The dictionary object is
        /// also the lock taken by the add, clear and select methods and by the lookups in
        /// PrepareDelivery and both post-processing paths.
        /// </summary>
        private Dictionary<string, DualCameraCalibration> dualCameraCalibrationDictionary =
            new Dictionary<string, DualCameraCalibration>();
        /// <summary>
        /// Copied from IsDualCameraCalibrationEnabled in StartContinuousAcquisition and written
        /// nowhere else. It decides whether PrepareDelivery and DeliverImage wrap images for the
        /// dual camera decoder during that run.
        /// </summary>
        private bool useDualCameraCalibration;
        /// <summary>
        /// Per-slot decoder contexts built by PrepareDelivery. DeliverImage picks slot imageIndex
        /// modulo the length. StopContinuousAcquisition sets it to null, which sends DeliverImage
        /// back to plain delivery.
        /// </summary>
        private object[] dualCameraCalibrationContexts;
        /// <summary>
        /// Per-slot dual camera decoder parameters, parallel to dualCameraCalibrationContexts. An
        /// entry is null when no calibration was selected at preparation time.
        /// </summary>
        private Zenlelio.Micro.RawImageDecoders.DualCameraDecoderParameters[] dualCameraCalibrationParameters;
        /// <summary>
        /// Counts images delivered with dual camera wrapping since the run started. It selects the
        /// context slot in rotation.
        /// </summary>
        private int imageIndex;
        /// <summary>
        /// Value of the DualCameraCalibration flag at the end of the previous validation. A
        /// difference against the current flag is what makes ValidateDualCameraParameterCollection
        /// read frame, binning and orientation from the file again.
        /// </summary>
        private bool wasDualCameraCalibrationActiveLastTime;
        /// <summary>
        /// Guards the one-time setup in the constructor.
        /// </summary>
        private bool isOpen;

        /// <summary>
        /// Position in continuousAcquisitionDecodersUsedIndex for the current image. SwitchDecoder
        /// advances it and wraps it to 0, and InitializeDecoderArray resets it.
        /// </summary>
        private int continuousAcquisitionShadingIndex;
        /// <summary>
        /// One entry per shading identifier in the parameters, giving the decoder slot to use for
        /// it. Slot 0 is the decoder without shading correction.
        /// </summary>
        private int[] continuousAcquisitionDecodersUsedIndex;
        /// <summary>
        /// Serialized decoder settings per decoder slot, handed to PrepareDelivery as contexts. A
        /// slot whose serialization came out empty holds null.
        /// </summary>
        private SegmentedBinaryData[] continuousAcquisitionBinaryData;
        /// <summary>
        /// Decoder parameters per slot. Slot 0 never has shading, and slot i&gt;0 belongs to the
        /// i-th entry of shadingReferenceDictionary.
        /// </summary>
        private BasicCameraGraphDecoderParameters[] continuousAcquisitionDecoderParameters;

        /// <summary>
        /// Colour and pre-LUT graph created and started once by InitializeImagePostProcessing, then
        /// left running. When it is non-null, PerformRawImageIntensityProcessing feeds images
        /// through it instead of converting directly.
        /// </summary>
        private ProcessingGraph preProcessingGraph;
        /// <summary>
        /// Copy of RawProcessingGraph rebuilt by PrepareRawProcessingGraph for each image. It stays
        /// null when no filter apart from the event sink is active, and then the graph path leaves
        /// the image untouched.
        /// </summary>
        private ProcessingGraph compressedRawProcessingGraph;
        /// <summary>
        /// Finished event of the compressed graph's EventSink, captured by
        /// UpdateRawProcessingGraph. ExecuteRawProcessingGraph waits on it.
        /// </summary>
        private ManualResetEvent compressedRawFinishedEvent;
        /// <summary>
        /// Orientation and dual camera graph started once by InitializeImagePostProcessing. When it
        /// is non-null, FinishRawImagePostProcessing routes every image through it.
        /// </summary>
        private ProcessingGraph postProcessingGraph;

        /// <summary>
        /// Clears all loaded dual camera calibration files.
        /// </summary>
        public override void ClearDualCameraCalibrations()
        {
            // Documents are disposed while holding the same lock that the lookups in
            // PrepareDelivery and the post-processing paths take. A lookup therefore sees either
            // the full dictionary or the cleared one.
            lock (this.dualCameraCalibrationDictionary)
            {
                foreach (KeyValuePair<string, DualCameraCalibration> pair in this.dualCameraCalibrationDictionary)
                {
                    IDisposable doc = pair.Value;
                    doc.Dispose();
                }
                this.dualCameraCalibrationDictionary.Clear();
            }
        }

        /// <summary>
        /// Adds a dual camera calibration to the list of loaded dual camera calibrations.
        /// </summary>
        /// <param name="calibration">dual camera calibration document to add</param>
        /// <param name="identifier">unique identifier for the dual camera calibration</param>
        public override void AddDualCameraCalibration(Zenlelio.Micro.Cameras.Primitives.DualCameraCalibration calibration, string identifier)
        {
            lock (this.dualCameraCalibrationDictionary)
            {
                // A new identifier is added. A known identifier has its document replaced, so the
                // last document added under a name is the one later lookups return.
                if (!this.dualCameraCalibrationDictionary.ContainsKey(identifier))
                {
                    this.dualCameraCalibrationDictionary.Add(identifier, calibration);
                }
                else
                {
                    this.dualCameraCalibrationDictionary[identifier] = calibration;
                }

                // Both cached dual calibration values are dropped. The next validation then
                // compares against nothing cached for these keys, so it can pick up the new
                // document even when the identifier text has not changed.
                this.RemoveCachedParameter("DualCameraCalibrationId");
                this.RemoveCachedParameter("DualCameraCalibration");
            }
        }

        /// <summary>
        /// Uses the dual camera calibration specified.
        /// </summary>
        /// <param name="identifier">dual camera calibration identifier</param>
        /// <returns>true if the dual camera calibration was successfully enabled</returns>
        protected override bool UseDualCameraCalibration(string identifier)
        {
            lock (this.dualCameraCalibrationDictionary)
            {
                // "None" and the empty string clear the selection and reach the final return
                // false. An unknown identifier also returns false, but leaves the earlier
                // selection in place.
                if (identifier == "None" || identifier == string.Empty)
                {
                    this.dualCameraCalibration = null;
                }
                else if (this.dualCameraCalibrationDictionary.ContainsKey(identifier))
                {
                    // True is returned only when a loaded document was found and selected.
                    this.dualCameraCalibration = this.dualCameraCalibrationDictionary[identifier];
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// This operation is only called before the live acquisition loop or
        /// continuous acquisition gets started. The input parameter collection
        /// describes the camera settings foer the active mode.
        /// </summary>
        /// <param name="taskId"></param>
        /// <param name="parameters"></param>
        protected override void StartContinuousAcquisition(
            int taskId,
            CameraParameterCollection parameters)
        {
            // The enable flag is latched once per run. Only a new StartContinuousAcquisition
            // changes it, and imageIndex restarts so the first image uses slot 0.
            base.StartContinuousAcquisition(taskId, parameters);
            this.useDualCameraCalibration = parameters.IsDualCameraCalibrationEnabled;
            this.imageIndex = 0;
        }

        /// <summary>
        /// This operation is only called before the live acquisition loop or
        /// continuous acquisition gets cancelled.
        /// </summary>
        protected override void StopContinuousAcquisition()
        {
            // Dropping contexts and parameters makes any later DeliverImage call take the plain
            // path, because it checks the contexts for null.
            base.StopContinuousAcquisition();
            this.dualCameraCalibrationContexts = null;
            this.dualCameraCalibrationParameters = null;
        }

        /// <summary>
        /// This operation is called before the live acquisition loop or
        /// continuous acquisition gets started. The input parameter collection
        /// describes the camera settings foer the active mode.
        /// </summary>
        /// <param name="contextObjects">context objects</param>
        /// <param name="parameters">camera parameters</param>
        protected override void PrepareDelivery(BinaryData[] contextObjects, CameraParameterCollection parameters)
        {
            // Without dual camera calibration the caller's contexts are passed through untouched.
            if (!this.useDualCameraCalibration)
            {
                base.PrepareDelivery(contextObjects, parameters);
            }
            else
            {
                // At least one slot is always created. A null context array gives one slot with a
                // null original, and an array of three contexts gives three slots that images
                // later rotate through.
                int count = (contextObjects == null) ? 1 : contextObjects.Length;
                this.dualCameraCalibrationContexts = new BinaryData[count];
                this.dualCameraCalibrationParameters = new DualCameraDecoderParameters[count];

                // A BinaryData[] copy is built because the field is typed object[] while the base
                // method takes BinaryData[].
                BinaryData[] contexts = new BinaryData[this.dualCameraCalibrationContexts.Length];
                for (int index = 0; index < this.dualCameraCalibrationContexts.Length; index++)
                {
                    BinaryData original = (contextObjects != null) ? contextObjects[index] : null;

                    // All slots read the same parameters, so every slot resolves to the same
                    // document. It stays null unless HasDualCameraCalibration, the flag and
                    // HasDualCameraCalibrationId are all set and the identifier is loaded.
                    DualCameraCalibration usedDocument = null;
                    lock (this.dualCameraCalibrationDictionary)
                    {
                        string dualCameraCalibrationId = parameters.DualCameraCalibrationId;
                        if (parameters.HasDualCameraCalibration &&
                            parameters.DualCameraCalibration &&
                            parameters.HasDualCameraCalibrationId &&
                            this.dualCameraCalibrationDictionary.ContainsKey(dualCameraCalibrationId))
                        {
                            usedDocument = this.dualCameraCalibrationDictionary[parameters.DualCameraCalibrationId];
                        }
                    }

                    // By default the slot keeps the original context, which may be null. It is
                    // replaced only when the document needs its data shipped to the decoder.
                    var saveContext = original;
                    if (usedDocument != null && usedDocument.IsSaveBinaryDataRequired)
                    {
                        // The wrapper holds the calibration data as segment id 2 and the original
                        // context, when present, as segment id 1. Finish is called only after
                        // every segment has been added.
                        var segmented = new SegmentedBinaryData();
                        saveContext = segmented;
                        BinaryData wrapper = new BinaryData();
                        usedDocument.SaveBinaryDataForDecoder(wrapper);
                        segmented.AddSegment(new SegmentedBinaryData.SegmentEntry(2, wrapper));
                        if (original != null)
                        {
                            segmented.AddSegment(new SegmentedBinaryData.SegmentEntry(1, original));
                        }

                        segmented.Finish();
                    }

                    this.dualCameraCalibrationContexts[index] = saveContext;
                    // Decoder parameters exist only while a calibration is selected through
                    // UseDualCameraCalibration. The document stored in them is the one resolved
                    // from the parameters above, so it can be null even here.
                    if (this.dualCameraCalibration != null)
                    {
                        this.dualCameraCalibrationParameters[index] = new DualCameraDecoderParameters();
                        this.dualCameraCalibrationParameters[index].DualCameraCalibration = usedDocument;
                    }
                    else
                    {
                        this.dualCameraCalibrationParameters[index] = null;
                    }

                    contexts[index] = saveContext;
                }

                // The base implementation receives the possibly wrapped contexts, one per slot.
                base.PrepareDelivery(contexts, parameters);
            }
        }

        /// <summary>
        /// This operation is called after the delivery object is received.
        /// </summary>
        /// <param name="image">current camera image</param>
        protected override void DeliverImage(Zenlelio.Micro.Cameras.Primitives.CameraImageStream image)
        {
            // The plain path is used when wrapping is off for this run, or when no contexts were
            // prepared, for example after StopContinuousAcquisition.
            if (!this.useDualCameraCalibration || this.dualCameraCalibrationContexts == null)
            {
                base.DeliverImage(image);
            }
            else
            {
                if (this.dualCameraCalibrationContexts.Length > 0)
                {
                    // Images rotate through the slots. With three slots, images 0, 1, 2, 3 get
                    // contexts 0, 1, 2, 0. The as-cast yields null for a slot that is not
                    // BinaryData, which clears the image's context.
                    image.DecoderContext = this.dualCameraCalibrationContexts[this.imageIndex % this.dualCameraCalibrationContexts.Length] as BinaryData;
                }

                if (this.dualCameraCalibrationParameters.Length > 0)
                {
                    // The slot's parameters record the encoded width, height, pixel type and valid
                    // bits. The image's current decoder parameters are nested inside them, and the
                    // wrapper becomes the image's decoder parameters. The slot is chosen with the
                    // same modulo of the context array length as above.
                    var nestedParameters = this.dualCameraCalibrationParameters[this.imageIndex % this.dualCameraCalibrationContexts.Length];
                    nestedParameters.EncodedImageWidth = image.Width;
                    nestedParameters.EncodedImageHeight = image.Height;
                    nestedParameters.EncodedImagePixelType = image.PixelType;
                    nestedParameters.EncodedImageValidBits = image.ValidBits;
                    nestedParameters.Parameters = image.DecoderParameters;
                    image.DecoderParameters = nestedParameters;
                }

                // The index advances only after both lookups, so the context and the parameters of
                // one image come from the same slot.
                this.imageIndex++;
                // The image is tagged for the dual camera decoder before the base delivery sees
                // it.
                image.DecoderId = ZisRawCompression.DualCameraProcessing;
                base.DeliverImage(image);
            }
        }

        /// <summary>
        /// Performs a dual camera calibration if requested using the dual camera match file.
        /// </summary>
        /// <param name="image">Image to match.</param>
        /// <param name="parameters">Camera parameters used to take the image.</param>
        /// <param name="gain">Gain applied to the image.</param>
        /// <param name="forLive">true if the image is from live mode, otherwise false.</param>
        private void PerformDualCameraImagePostProcessing(Zenlelio.Micro.Cameras.Primitives.CameraImageStream image, CameraParameterCollection parameters, double gain, bool forLive)
        {
            // Stays null when calibration is off or the identifier is not loaded, in which case
            // the image is left as it is.
            DualCameraCalibration usedDocument = null;

            lock (this.dualCameraCalibrationDictionary)
            {
                // Same three-flag condition and dictionary lookup as in PrepareDelivery and the
                // graph path of FinishRawImagePostProcessing, taken under the dictionary lock.
                if (parameters.HasDualCameraCalibration &&
                    parameters.DualCameraCalibration &&
                    parameters.HasDualCameraCalibrationId &&
                    this.dualCameraCalibrationDictionary.ContainsKey(parameters.DualCameraCalibrationId))
                {
                    usedDocument = this.dualCameraCalibrationDictionary[parameters.DualCameraCalibrationId];
                }
            }

            if (usedDocument != null)
            {
                // A copy of the image is made and swapped with it. PerformCalibration then gets
                // the copy as its first argument and image as its second. image is the object the
                // caller keeps, so what PerformCalibration writes there continues down the
                // pipeline.
                CameraImageStream copy = new CameraImageStream(image);
                copy.Swap(image);
                usedDocument.PerformCalibration(copy, image);
            }
        }

        /// <summary>
        /// Checks if parameter value has changed, caches it if required.
        /// </summary>
        /// <param name="parameters">colection to check</param>
        /// <param name="parameterKey">name of the value to check.</param>
        /// <param name="cacheNewValue">true value will be cached if changed.</param>
        /// <returns>true if parameter value changed.</returns>
        private bool IsParameterValueNew(CameraParameterCollection parameters, string parameterKey, bool cacheNewValue)
        {
            // The comparison is left to the two-argument overload. The new value is cached only
            // when that overload reports a change, so the cache always holds the last value
            // reported as new.
            bool valueUpdated = this.IsParameterValueNew(parameters, parameterKey);

            if (valueUpdated)
            {
                if (cacheNewValue)
                {
                    this.CacheParameter(parameterKey, parameters.Value(parameterKey));
                }
            }

            return valueUpdated;
        }

        /// <summary>
        /// Validates dual camera calibration parameters.
        /// </summary>
        /// <param name="parameters">Camera parameters to validate.</param>
        private void ValidateDualCameraParameterCollection(CameraParameterCollection parameters)
        {
            // Binning handling is skipped entirely for cameras whose binning list is null or
            // empty.
            bool isBinningSupported = parameters.BinningListItems != null && parameters.BinningListItems.Count > 0;

            // Both checks cache their new values. isRoiChanged follows the DualCameraCalibration
            // flag, not Frame, so turning calibration on or off is what re-applies the file's
            // frame and binning.
            bool isNewCalibrationFile = this.IsParameterValueNew(parameters, "DualCameraCalibrationId", true);
            bool isRoiChanged = this.IsParameterValueNew(parameters, "DualCameraCalibration", true);

            // Before validation there may be no calbiration document available, also the value may have
            // been reset with InitializeCameraParameters
            if (parameters.HasDualCameraCalibrationId &&
                !string.IsNullOrEmpty(parameters.DualCameraCalibrationId))
            {
                // if calibration file has changed set IsDualCameraCalibrationEnabled according to identifier
                if (isNewCalibrationFile)
                {
                    // Only a changed identifier re-selects the document. The result becomes
                    // IsDualCameraCalibrationEnabled, so an identifier that is not loaded turns
                    // the feature off.
                    parameters.IsDualCameraCalibrationEnabled = this.UseDualCameraCalibration(parameters.DualCameraCalibrationId);
                }

                // This a new requested change in: ROI, binning or image orientation
                // Also, this is the base state for all other items
                var dualBaseParameters = new DualCalibrationParameters
                {
                    Frame = null,
                    Binning = null,
                    BinningIndex = null,
                    ImageOrientation = null
                };

                // The file is consulted only when the feature is enabled and the identifier is
                // still loaded. Otherwise the flag is forced off further down.
                if (parameters.IsDualCameraCalibrationEnabled && this.dualCameraCalibrationDictionary.ContainsKey(parameters.DualCameraCalibrationId))
                {
                    DualCameraCalibration document = this.dualCameraCalibrationDictionary[parameters.DualCameraCalibrationId];
                    // The file is read only when the flag differs from the last validation. A
                    // switch from false to true reads it, and a repeated true keeps what was
                    // applied before.
                    bool isSetParameters = parameters.DualCameraCalibration != this.wasDualCameraCalibrationActiveLastTime;
                    if (isSetParameters)
                    {
                        dualBaseParameters = this.GetParametersFromCalibrationFile(
                            parameters,
                            document,
                            isBinningSupported);

                        // If the file names an orientation that differs from the current
                        // ImageOrientation, the calibration flag is switched off. The orientation
                        // itself is not changed.
                        if (dualBaseParameters.ImageOrientation.HasValue &&
                            dualBaseParameters.ImageOrientation != parameters.ImageOrientation)
                        {
                            parameters.DualCameraCalibration = false;
                        }
                    }
                }
                else
                {
                    // A disabled feature or an unloaded identifier always leaves the flag off.
                    parameters.DualCameraCalibration = false;
                }

                // Frame and binning from the file are applied only when the flag changed, and only
                // for values the file supplied. Binning needs both its size and the list index
                // found for it.
                if (isRoiChanged)
                {
                    if (dualBaseParameters.Frame != null)
                    {
                        parameters.Frame = dualBaseParameters.Frame.Value;
                    }

                    if (isBinningSupported)
                    {
                        if (dualBaseParameters.Binning != null && dualBaseParameters.BinningIndex != null)
                        {
                            parameters.Binning = dualBaseParameters.Binning.Value;
                            parameters.BinningListItem = dualBaseParameters.BinningIndex.Value;
                        }
                    }
                }
                
                // Recording the final flag makes a later validation with the same flag skip
                // reading the file again.
                this.wasDualCameraCalibrationActiveLastTime = parameters.DualCameraCalibration;
            }
        }

        /// <summary>
        /// Retrieves camera parameters from dual camera calibration file
        /// </summary>
        /// <param name="parameters">Camera parameters.</param>
        /// <param name="dualCameraCalibrationDocument">Dual camera calibration document.</param>
        /// <param name="isBinningSupported">Whether binning is supported by currently selected camera</param>
        /// <returns>Struct containing all properties parsed from calibration file.</returns>
        /// <exception cref="Exception">Requested binning is not available.</exception>
        private DualCalibrationParameters GetParametersFromCalibrationFile(
            CameraParameterCollection parameters,
            DualCameraCalibration dualCameraCalibrationDocument,
            bool isBinningSupported)
        {
            // Every member starts as null, meaning "not specified by the file", so callers apply
            // only what is found.
            var dualBaseParameters = new DualCalibrationParameters
            {
                Frame = null,
                Binning = null,
                BinningIndex = null,
                ImageOrientation = null
            };

            // Entries have the form "componentId:Property". Entries without a colon are dropped,
            // and the text is split at the first colon only. Only components whose secondary part
            // equals this Model and primary part equals this Location are kept. The dictionary
            // maps the property name to the full entry, which is the key the document reads values
            // by. Two matching entries with the same property name make ToDictionary throw
            // ArgumentException.
            var properties = dualCameraCalibrationDocument.ComponentIdAndPropertyList
                .Where(property => property.Contains(':'))
                .Select(property => new
                {
                    ComponentIdAndProperty = property,
                    ComponentId = ComponentId.FromString(property.Split(new[] { ':' }, 2)[0]),
                    PropertyName = property.Split(new[] { ':' }, 2)[1]
                })
                .Select(property => new
                {
                    Model = property.ComponentId.Secondary,
                    Location = property.ComponentId.Primary,
                    PropertyName = property.PropertyName,
                    ComponentIdAndProperty = property.ComponentIdAndProperty
                })
                .Where(property => property.Model == this.Model && property.Location == this.Location)
                .ToDictionary(property => property.PropertyName, property => property.ComponentIdAndProperty);

            // Binning is ignored for cameras without a binning list, even when the file specifies
            // one.
            if (isBinningSupported && properties.ContainsKey("Binning"))
            {
                string binningPropertyValue = dualCameraCalibrationDocument.GetComponentIdAndPropertyValue(properties["Binning"]);
                // The value uses the WPF Size text form, for example "2,2" for width 2 and height
                // 2.
                Size binning = Size.Parse(binningPropertyValue);

                // The pattern is the width, then any run of non-digits, then the height. For
                // binning 2,2 it is 2[^0-9]*2, which matches a list identifier such as "2x2".
                Regex desiredBinningPattern = new Regex(string.Format("{0}[^0-9]*{1}", binning.Width, binning.Height));

                dualBaseParameters.Binning = binning;
                try
                {
                    CameraItemCollection binningItems = parameters.BinningListItems;
                    // Single throws InvalidOperationException both when no item matches and when
                    // several match, so both cases end in the catch below.
                    dualBaseParameters.BinningIndex = binningItems
                        .Where(item => desiredBinningPattern.IsMatch(item.Identifier))
                        .Select(item => item.Index)
                        .Single();
                }
                catch (InvalidOperationException e)
                {
                    // The flag and the identifier are cleared before the exception is thrown, so
                    // the collection no longer points at this file.
                    string calibrationId = parameters.DualCameraCalibrationId;
                    parameters.DualCameraCalibration = false;
                    parameters.DualCameraCalibrationId = string.Empty;
                    throw new Exception(string.Format("The selected calibration file {0} specifies a binning of {1}x{2} which is not available with this camera.", calibrationId, binning.Width, binning.Height), e);
                }
            }

            if (properties.ContainsKey("Frame"))
            {
                // Frame
                string framePropertyValue = dualCameraCalibrationDocument.GetComponentIdAndPropertyValue(properties["Frame"]);
                // The value uses the WPF Rect text form "x,y,width,height", for example
                // "0,0,1024,768".
                Rect frame = Rect.Parse(framePropertyValue);
                dualBaseParameters.Frame = frame;
            }

            if (properties.ContainsKey("ImageOrientation"))
            {
                // ImageOrientation
                string imageOrientationPropertyValue = dualCameraCalibrationDocument.GetComponentIdAndPropertyValue(properties["ImageOrientation"]);
                // Parsing ignores case. A value that does not parse leaves ImageOrientation null,
                // so the orientation check in validation is skipped.
                if (Enum.TryParse(imageOrientationPropertyValue, true, out ImageOrientation imageOrientation))
                {
                    dualBaseParameters.ImageOrientation = imageOrientation;
                }
            }

            return dualBaseParameters;
        }

        /// <summary>
        /// Wanted parameters from dual camera calibration file if available.
        /// </summary>
        private struct DualCalibrationParameters
        {
            /// <summary>
            /// Gets or sets ROI of calibration file.
            /// </summary>
            public Rect? Frame
            {
                get; set;
            }

            /// <summary>
            /// Gets or sets binning index from calbiration file.
            /// </summary>
            public int? BinningIndex
            {
                get; set;
            }

            /// <summary>
            /// Gets or sets binning value from calibration file.
            /// </summary>
            public Size? Binning
            {
                get; set;
            }

            /// <summary>
            /// Gets or sets calibration file appropriate image orientation.
            /// </summary>
            public ImageOrientation? ImageOrientation
            {
                get; set;
            }
        }

        /// <summary>Value holder for the most recent snap type operation.</summary>
        private CameraAutoExposure snapAutoExposure;

        /// <summary>Value holder for the most recent snap type operation.</summary>
        private DateTime lastSnap = DateTime.MinValue;
        /// <summary>Value holder for the most recent setup live operation.</summary>
        private CameraParameterCollection liveParameters;
        /// <summary>Value holder for the auto exposure calculation for live images.</summary>
        private CameraAutoExposure liveAutoExposure = new CameraAutoExposure();
        /// <summary>Value holder for the live WYSIWYG support.</summary>
        private CameraWYSIWYG liveWYSIWYG = new CameraWYSIWYG();
        /// <summary>Number of live frames to be dropped before the next auto exposure
        /// calculation in live mode.</summary>
        private int dropFramesForAutoLive;

        /// <summary>Value holder for the camera bias.</summary>
        private CameraBias cameraBias;
        /// <summary>Value holder for the look uo table for post processing.</summary>
        private CameraLookUpTable postProcessingLUT = new CameraLookUpTable();
        /// <summary>Value holder for the look uo table for pre processing.</summary>
        private CameraLookUpTable preProcessingLUT = new CameraLookUpTable();

        /// <summary>Enables or disables automatic exposure time calculation loops before getting an
        /// image for live mode. The value is set to true by default.</summary>
        private bool autoLiveEnabled = true;
        /// <summary>Enables or disables automatic exposure time calculation loops before getting a
        /// snap image. The value is set to true by default.</summary>
        private bool autoSnapEnabled = true;
        /// <summary>Enables or disables the shading implementation.</summary>
        private bool shadingImplementationEnabled = true;
        /// <summary>Enables or disables the WYSIWYG support. If enabled all live images
        /// are scaled depending on the WYSIWYG support parameters.</summary>
        private bool liveWYSIWYGEnabled = true;

        /// <summary>value holder for the black reference</summary>
        private CameraBlackReference blackReference = new CameraBlackReference();
        /// <summary>value holder for the default black reference</summary>
        private CameraBlackReference defaultBlackReference = new CameraBlackReference();
        /// <summary>value holder for the shading reference</summary>
        private CameraShadingReference shadingReference = new CameraShadingReference();
        /// <summary>value holder for the default shading reference</summary>
        private CameraShadingReference defaultShadingReference = new CameraShadingReference();
        /// <summary>
        /// Shading references loaded through AddShadingReference, keyed by identifier. The locks in
        /// this class are taken on the current shadingReference object, and AddShadingReference and
        /// UseShadingReference replace that object.
        /// </summary>
        private Dictionary<string, CameraShadingReference> shadingReferenceDictionary =
            new Dictionary<string, CameraShadingReference>();

        /// <summary>value holder for the color management object</summary>
        private ColorManagement colorManagement = new ColorManagement();
        /// <summary>value holder for the noise suppression object</summary>
        private RemoveNoise2d removeNoise = new RemoveNoise2d();
        /// <summary>value holder for the noise unsharp mask object</summary>
        private UnsharpMask2d unsharpMask = new UnsharpMask2d();

        /// <summary>value holder for the sensor temperature update</summary>
        private int getSensorTemperatureTaskId = -1;

        /// <summary>Used for calculating fps.</summary>
        private SimpleFrameRate fpsCalculator = new SimpleFrameRate();
        /// <summary>to build average image for live mode</summary>
        private RollingAverageImage averageLive = new RollingAverageImage();
        /// <summary>this is used to find missbehaving methods called too frequently</summary>
        private double liveFrameSum;
        /// <summary>this is used to find missbehaving methods called too frequently</summary>
        private uint liveFrameCount;

        /// <summary>Constructor for BasicCamera class.</summary>
        /// <param name="manager">camera manager used</param>
        /// <param name="id">unique camera id</param>
        public BasicCamera(CameraManager manager, int id)
            : base(manager, id)
        {
            // isOpen starts false, so this runs once per instance. It prepares cameraBias and
            // turns on parallel colour conversion before any acquisition uses them.
            if (!this.isOpen)
            {
                this.cameraBias.Init();
                // in most cases we want to use parallel conversion if possible
                this.colorManagement.UseParallelProcessing = true;
                this.isOpen = true;
            }
        }

        /// <summary>Getter and setter for ExposureDelay property. Negative values are ignored.</summary>
        /// <returns>the value of the property</returns>
        protected double ExposureDelay
        {
            // Returns the delay in milliseconds that GetLiveImage sleeps after each live frame.
            get
            {
                return this.exposureDelay;
            }

            set
            {
                // Negative values are ignored, keeping the previous delay, so the sleep in
                // GetLiveImage never gets a negative argument through this setter.
                if (value >= 0.0)
                {
                    this.exposureDelay = value;
                }
            }
        }

        /// <summary>
        /// Seeded by StartLive from the frame rate target and tuned by AdjustLiveFrameRate, which
        /// keeps it between 0 and MaxExposureDelay.
        /// </summary>
        private double exposureDelay;
        /// <summary>Getter for PostProcessingGraph property.</summary>
        /// <returns>the value of the property</returns>
        protected ProcessingGraph PostProcessingGraph
        {
            get
            {
                return this.postProcessingGraph;
            }

            set
            {
                this.postProcessingGraph = value;
            }
        }

        /// <summary>Getter for PreProcessingGraph property.</summary>
        /// <returns>the value of the property</returns>
        protected ProcessingGraph PreProcessingGraph
        {
            get
            {
                return this.preProcessingGraph;
            }

            set
            {
                this.preProcessingGraph = value;
            }
        }

        /// <summary>Getter for CompressedProcessingGraph property.</summary>
        /// <returns>the value of the property</returns>
        protected ProcessingGraph CompressedRawProcessingGraph
        {
            get
            {
                return this.compressedRawProcessingGraph;
            }
        }

        /// <summary>Getter for CameraBias property.</summary>
        /// <returns>the value of the property</returns>
        protected CameraBias CameraBias
        {
            get
            {
                return this.cameraBias;
            }

            set
            {
                this.cameraBias = value;
            }
        }

        /// <summary>Getter for ShadingReference property.</summary>
        /// <returns>the value of the property</returns>
        protected CameraShadingReference ShadingReference
        {
            get
            {
                return this.shadingReference;
            }
        }
        /// <summary>Getter for ShadingReference property.</summary>
        /// <returns>the value of the property</returns>
        protected Dictionary<string, CameraShadingReference> ShadingReferenceDictionary
        {
            get
            {
                return this.shadingReferenceDictionary;
            }
        }

        /// <summary>Getter for FpsCalculator property.</summary>
        /// <returns>the value of the property</returns>
        protected SimpleFrameRate FpsCalculator
        {
            get
            {
                return this.fpsCalculator;
            }
        }

        /// <summary>Getter for BlackReference property.</summary>
        /// <returns>the value of the property</returns>
        protected CameraBlackReference BlackReference
        {
            get
            {
                return this.blackReference;
            }
        }

        #region Utility methods

        /// <summary>Executes a camera snap optionally performing one or more "auto exposure"
        /// loops.</summary>
        /// <param name="image">camera image to be acquired</param>
        /// <param name="parameters">camera parameters</param>
        /// <param name="forLive">indicates that the image is for live mode operation
        /// so it should be the input for live WYSIWYG postprocessing</param>
        /// <returns>true when the image was acquired</returns>
        public override bool GetAutoExposureImage(
            Zenlelio.Micro.Cameras.Primitives.CameraImageStream image,
            CameraParameterCollection parameters,
            bool forLive)
        {
            StopwatchTracer debugTracer = new StopwatchTracer();
            bool isAutoExposureEnabled =
                parameters.HasAutoExposure && parameters.AutoExposure && this.autoSnapEnabled;

            double initialExposureTime, expTime;
            initialExposureTime = expTime = parameters.ExposureTime;

            if (isAutoExposureEnabled)
            {
                // The auto exposure state is kept when the previous snap finished less than 2
                // seconds ago, so rapid repeated snaps continue from the last measurement.
                // Otherwise a fresh CameraAutoExposure starts from scratch.
                if (this.snapAutoExposure == null ||
                    DateTime.UtcNow > (this.lastSnap + new TimeSpan(0, 0, 2)))
                {
                    this.snapAutoExposure = new CameraAutoExposure();
                }

                // The start exposure is the requested time divided by ExposureAdjust, at least
                // MinExposureTime and at most 500 ms. For example, 120 ms with an adjustment of
                // 1.2 starts at 100 ms.
                parameters.ExposureTime = initialExposureTime = this.InitializeSnapAutoExposure(
                    parameters);
            }

            // Saved so it can be restored if auto exposure switches to a different resolution.
            int resolutionValue = parameters.Resolution;
            if (parameters.HasResolution)
            {
                if (isAutoExposureEnabled)
                {
                    // Derived cameras can return a different resolution for the measurement loop.
                    // The base implementation returns the current one.
                    parameters.Resolution = this.GetAutoExposureResolution(parameters);
                }
            }

            // The stream is sized from the (possibly changed) resolution before
            // PrepareForAcquisition, and both happen before the first GetSnapImageCore.
            this.InitializeCameraStream(image, parameters, forLive);
            this.PrepareForAcquisition(parameters, forLive);

            if (isAutoExposureEnabled)
            {
                // The loop updates initialExposureTime by reference, which is then multiplied by
                // ExposureAdjust to give the final exposure. expTime captures the exposure the
                // loop last put into the parameters, that is, the one the last loop image was
                // taken with.
                this.AutoExposureMeasureLoop(parameters, image, ref initialExposureTime);
                initialExposureTime *= this.snapAutoExposure.ExposureAdjust;
                expTime = parameters.ExposureTime;
                parameters.ExposureTime = initialExposureTime;
                // True when the measurement used a different resolution from the caller's. The
                // loop image then has the wrong size and is always acquired again below.
                var isResolutionFine = parameters.HasResolution && !(parameters.Resolution == resolutionValue);

                // A new image is taken only when the final exposure differs enough from the loop's
                // last one. With tolerance 0.05, a loop at 40 ms and a target of 44 ms gives
                // 1-40/44 = 0.09, so the image is retaken. A loop at 42 ms and a target of 43 ms
                // gives 0.023, so the last loop image is kept.
                if (Math.Abs(1.0 - expTime / initialExposureTime) >
                    this.snapAutoExposure.ExposureTolerance && !isResolutionFine)
                {
                    this.PrepareForAcquisition(parameters, forLive);
                    this.GetSnapImageCore(image, parameters);
                    image.DataState = CameraImageState.Acquired;
                    image.AddToHistory("Acquired - auto noinit");
                }

                if (isResolutionFine)
                {
                    // The caller's resolution is restored, and the stream is re-initialised and
                    // prepared before the final snap at full resolution.
                    parameters.Resolution = resolutionValue;
                    this.InitializeCameraStream(image, parameters, forLive);
                    this.PrepareForAcquisition(parameters, forLive);
                    this.GetSnapImageCore(image, parameters);
                    image.DataState = CameraImageState.Acquired;
                    image.AddToHistory("Acquired - auto init");
                }
            }
            else
            {
                // Without auto exposure a single snap at the requested exposure is taken.
                this.GetSnapImageCore(image, parameters);
                image.DataState = CameraImageState.Acquired;
                image.AddToHistory("Acquired - snap");
            }

            // Timestamp checked by the next call to decide whether snapAutoExposure is reused.
            this.lastSnap = DateTime.UtcNow;

            // Gain 1.0 leaves the post-processing mapping table without extra scaling.
            this.PerformImagePostProcessing(image, parameters, 1.0, forLive);
            this.InitializeCameraImageMetadata(image, parameters, forLive);

            return true;
        }

        /// <summary>
        /// Initialize the image by calling <c>SetCameraValues</c>, call <c>PrepareForAcquisition</c>
        /// and initialize the image using <c>InitializeCameraStream</c>. The image is ready to be
        /// passed to GetSnapImageCore.
        /// </summary>
        /// <param name="image">image to initialize</param>
        /// <param name="parameters">camera settings</param>
        /// <param name="forLive">true for live mode</param>
        public override void PrepareForExternalAcquisition(
            CameraImageStream image,
            CameraParameterCollection parameters,
            bool forLive)
        {
            // Camera values are applied first, then PrepareForAcquisition runs, and the stream is
            // initialised last. After this the image can go straight to GetSnapImageCore or an
            // external grabber.
            this.SetCameraValues(parameters, forLive);
            this.PrepareForAcquisition(parameters, forLive);
            this.InitializeCameraStream(image, parameters, forLive);
        }

        /// <summary>
        /// This method is called after the image is acquired using GetSnapImageExternal.
        /// </summary>
        /// <param name="image">image just acquired</param>
        /// <param name="parameters">camera settings</param>
        /// <param name="forLive">true for live mode</param>
        public override void FinishExternalAcquisition(
            CameraImageStream image,
            CameraParameterCollection parameters,
            bool forLive)
        {
            // The image is marked acquired before post-processing, exactly as after an internal
            // snap.
            image.DataState = CameraImageState.Acquired;
            this.PerformImagePostProcessing(image, parameters, 1.0, forLive);
            this.InitializeCameraImageMetadata(image, parameters, forLive);
        }

        /// <summary>Acquires a live image using <see cref="GetLiveSnapImageCore"/>.</summary>
        /// <param name="image">camera image to be acquired</param>
        /// <param name="parameters">camera parameters</param>
        public override void GetLiveImageCore(CameraImageStream image, CameraParameterCollection parameters)
        {
            // Live frames use the same single snap as GetLiveSnapImageCore, so a derived override
            // of that method also changes normal live acquisition.
            this.GetLiveSnapImageCore(image, parameters);
        }

        /// <summary>Clears all loaded shading references.</summary>
        public override void ClearShadingReferences()
        {
            // With the built-in shading disabled, nothing is cleared or disposed.
            if (!this.shadingImplementationEnabled)
            {
                return;
            }

            // The lock is taken on the current reference object, the same one
            // PerformRawImagePostProcessing locks while correcting.
            lock (this.shadingReference)
            {
                foreach (KeyValuePair<string, CameraShadingReference> pair in this.shadingReferenceDictionary)
                {
                    // Both images of every loaded reference are disposed before the entries are
                    // removed.
                    if (pair.Value.ShadingCorrectionImage != null)
                    {
                        pair.Value.ShadingCorrectionImage.Dispose();
                    }

                    if (pair.Value.ShadingReferenceImage != null)
                    {
                        pair.Value.ShadingReferenceImage.Dispose();
                    }
                }

                this.shadingReferenceDictionary.Clear();
                // Only the flag of the current object is cleared. The object stays referenced by
                // shadingReference, and post-processing skips shading because HasShadingFile is
                // false.
                this.shadingReference.HasShadingFile = false;
            }
        }

        /// <summary>Adds a shading reference.</summary>
        /// <param name="binaryData">shading reference document to add.</param>
        /// <param name="identifier">unique identifier for the shading document.</param>
        public override void AddShadingReference(BinaryData binaryData, string identifier)
        {
            // Loading is ignored entirely when the built-in shading is disabled.
            if (!this.shadingImplementationEnabled)
            {
                return;
            }

            /*
             * Remove parameter values from collection which refer to the items in the
             * shading dictionary
             */
            this.RemoveCachedParameter("ShadingReferenceId");
            // Dropping both cached shading values means the next validation does not compare
            // against values cached for the references that were loaded before.
            this.RemoveCachedParameter("ShadingReference");

            CameraShadingReference toAdd;
            lock (this.shadingReference)
            {
                // A new identifier gets a fresh object. A known identifier has its images disposed
                // and its entry replaced by a fresh object, so nothing of the old reference
                // carries over into the new load.
                if (!this.shadingReferenceDictionary.TryGetValue(identifier, out toAdd))
                {
                    toAdd = new CameraShadingReference();
                    this.shadingReferenceDictionary.Add(identifier, toAdd);
                }
                else
                {
                    if (toAdd.ShadingCorrectionImage != null)
                    {
                        toAdd.ShadingCorrectionImage.Dispose();
                    }

                    if (toAdd.ShadingReferenceImage != null)
                    {
                        toAdd.ShadingReferenceImage.Dispose();
                    }

                    toAdd = new CameraShadingReference();
                    this.shadingReferenceDictionary[identifier] = toAdd;
                }

                // Adding also selects. The just-loaded reference becomes current and active at
                // once.
                toAdd.LoadBinaryData(binaryData);
                this.shadingReference = toAdd;
                this.shadingReference.HasShadingFile = true;
            }
        }

        /// <summary>Uses the shading reference specified.</summary>
        /// <param name="identifier">shading reference identifier</param>
        /// <returns>true if the shading reference was successfully enabled</returns>
        public override bool UseShadingReference(string identifier)
        {
            // Returns false without changing anything when the built-in shading is disabled.
            if (!this.shadingImplementationEnabled)
            {
                return false;
            }

            lock (this.shadingReference)
            {
                // "None" or an empty identifier deactivates the current reference and clears its
                // identifier, but keeps the object as shadingReference. The method then returns
                // false.
                if (identifier == "None" || identifier == string.Empty)
                {
                    this.shadingReference.HasShadingFile = false;
                    this.shadingReference.Identifier = string.Empty;
                }
                else if (this.shadingReferenceDictionary.ContainsKey(identifier))
                {
                    // A known identifier becomes the current, active reference.
                    this.shadingReference = this.shadingReferenceDictionary[identifier];
                    this.shadingReference.HasShadingFile = true;

                    // When the stored object already carries a different non-empty identifier, a
                    // warning is logged and it takes the new name. An object whose identifier is
                    // empty keeps it empty.
                    if (!string.IsNullOrEmpty(this.shadingReference.Identifier) &&
                        this.shadingReference.Identifier != identifier)
                    {
                        log.WarnFormat("{0}.UseShadingReference - shading identifier {1} replaced with {2}",
                            this.UniqueName, this.shadingReference.Identifier, identifier);
                        this.shadingReference.Identifier = identifier;
                    }
                }

                // An unknown identifier changes nothing and returns whatever the previous current
                // reference reported.
                return this.shadingReference.HasShadingFile;
            }
        }

        /// <summary>Uses the black reference specified.</summary>
        /// <param name="binaryData">black reference document to use</param>
        /// <returns>true if the black reference was successfully enabled</returns>
        public override bool UseBlackReference(BinaryData binaryData)
        {
            // The old reference is replaced by a new object, so data from a previous reference
            // never survives a failed load. The result is the new object's IsValid.
            lock (this.blackReference)
            {
                this.blackReference = new CameraBlackReference();
                this.blackReference.LoadBinaryData(binaryData);
            }

            return this.blackReference.IsValid;
        }

        /// <summary>Indicates whether continuous acquisition is available.</summary>
        /// <param name="parameters">camera parameters</param>
        /// <returns>true because this method is always available</returns>
        public override bool IsContinuousAcquisitionAvailable(ParameterCollection parameters)
        {
            // Every camera built on this class reports continuous acquisition as available,
            // whatever the parameters.
            return true;
        }

        /// <summary>Overrides Shutdown method. Shuts down the camera. Frees resources and closes
        /// connections.</summary>
        /// <param name="parameters">camera parameters</param>
        protected override void Shutdown(CameraParameterCollection parameters)
        {
            // Resetting the task id lets StartTemperatureUpdateTask create a fresh task after a
            // restart. The persistent pre and post graphs are stopped too.
            base.Shutdown(parameters);
            this.getSensorTemperatureTaskId = -1;
            this.FinalizeImagePostProcessing();
        }

        /// <summary>This method adds commands. Every command consists of a key, a descriptive name,
        /// and an operation identifier.</summary>
        /// <param name="commands">command collection to add commands to</param>
        protected override void AddCommands(CameraCommands commands)
        {
            // The continuous, exposure and black reference commands are always offered. The
            // shading command only exists while the built-in shading is enabled.
            base.AddCommands(commands);
            commands.AddCommand(CameraCommands.PerformContinuousAcquisitionCommandKey);
            commands.AddCommand(CameraCommands.CalculateExposureTimeCommandKey);
            commands.AddCommand(CameraCommands.DefineBlackReferenceCommandKey);

            if (this.shadingImplementationEnabled)
            {
                commands.AddCommand(CameraCommands.DefineShadingReferenceCommandKey);
            }
        }

        /// <summary>
        /// Adds general parameters that are offered by all cameras and initializes them with default
        /// values: adjust and frame rate settings, auto exposure, binning, black reference, dual camera
        /// calibration, exposure delay, image orientation, live and snap modes, noise filter, reference
        /// image count, shading reference (if enabled), unsharp mask and the valid pixel maximum.
        /// </summary>
        /// <param name="parameters">parameter collection to add parameters to.</param>
        /// <remarks>The values and ranges of the added parameters may be changed by the derived classes at any
        /// time.</remarks>
        protected override void InitializeCore(CameraParameterCollection parameters)
        {
            string sequenceLabel = string.Empty;
            string description = string.Empty;
            base.InitializeCore(parameters);

            // The defaults below are the starting point for derived cameras, which may change
            // values and ranges afterwards.
            parameters.HasAdjust = true;
            parameters.IsAdjustEnabled = true;

            parameters.HasAdjustFrameRate = true;
            parameters.IsAdjustFrameRateEnabled = true;
            parameters.AdjustFrameRate = true;
            parameters.SetMode("AdjustFrameRate", ParameterMode.Snap);
            parameters.SetDisplayOrder("AdjustFrameRate", 200);
            // With this set, images are brought into ImageOrientation during post-processing, by
            // RealizeOrientation or by the orientation filter.
            parameters.ApplyImageOrientation = true;

            parameters.HasAutoExposure = true;
            parameters.IsAutoExposureEnabled = true;
            // Auto exposure is offered and enabled but starts switched off.
            parameters.AutoExposure = false;

            parameters.HasAutoExposureFrame = true;
            parameters.IsAutoExposureFrameEnabled = true;
            // An empty auto exposure frame means the whole ROI is measured, as
            // GetAutoExposureFrame shows.
            parameters.AutoExposureFrame = Rect.Empty;
            parameters.HasBinning = true;
            Size binning = new Size(1, 1);
            parameters.Binning = binning;
            parameters.HasBinningList = true;
            // The default list has only 1x1 at index 0. Derived cameras add their own items, and
            // calibration files are matched against these identifiers.
            CameraItemCollection binningItems = new CameraItemCollection();
            binningItems.Add(new CameraItem(0, "1x1"));
            parameters.BinningListItems = binningItems;
            parameters.BinningListItem = 0;
            parameters.HasBlackReference = true;
            parameters.IsBlackReferenceEnabled = false;
            parameters.BlackReference = false;

            parameters.HasDualCameraCalibration = true;
            // Dual camera calibration is offered but disabled, with no identifier, until
            // validation selects a loaded file.
            parameters.IsDualCameraCalibrationEnabled = false;
            parameters.DualCameraCalibration = false;
            parameters.DualCameraCalibrationId = string.Empty;

            parameters.HasExposureDelay = true;
            parameters.ExposureDelay = 0;
            // Upper bound in milliseconds used by AdjustLiveFrameRate, together with the target
            // frame period.
            parameters.MaxExposureDelay = 1000;
            parameters.SetDefaultValue("ExposureDelay", PropertyConverter.GetInvariantStringFromDouble(0.0));
            parameters.SetGuiHint("ExposureDelay", GuiHintType.Invisible);

            parameters.HasFrameRate = true;
            parameters.FrameRate = 0;
            parameters.SetDisplayOrder("FrameRate", 202);

            parameters.HasFrameRateTarget = true;
            parameters.SetEnabled("FrameRateTarget", true);
            // With target 30 and frame rate adjustment on, StartLive seeds the live delay at
            // (int)(1000/30 - 10) = 23 ms.
            parameters.FrameRateTarget = 30;
            parameters.SetDisplayOrder("FrameRateTarget", 201);

            parameters.HasImageOrientation = true;

            parameters.HasLiveMode = true;
            // Each item holds the enum value, its invariant name and a localized description. The
            // default is Normal.
            CameraItemCollection liveModeItems = new CameraItemCollection();

            description = Localizer.Instance.GetString("CameraControl_LiveModeNormal", "Normal");
            liveModeItems.Add(new CameraItem(
                (int)LiveMode.Normal,
                PropertyConverter.GetInvariantStringFromEnum(LiveMode.Normal),
                description));
            description = Localizer.Instance.GetString("CameraControl_LiveModeAverage", "Average");
            liveModeItems.Add(new CameraItem(
                (int)LiveMode.Average,
                PropertyConverter.GetInvariantStringFromEnum(LiveMode.Average),
                description));
            description = Localizer.Instance.GetString("CameraControl_LiveModeNoWYSIWYG", "NoWYSIWYG");
            liveModeItems.Add(new CameraItem(
                (int)LiveMode.NoWYSIWYG,
                PropertyConverter.GetInvariantStringFromEnum(LiveMode.NoWYSIWYG),
                description));
            description = Localizer.Instance.GetString("CameraControl_LiveModeExternalLive", "External Live");
            liveModeItems.Add(new CameraItem(
                (int)LiveMode.ExternalLive,
                PropertyConverter.GetInvariantStringFromEnum(LiveMode.ExternalLive),
                description));
            description = Localizer.Instance.GetString("CameraControl_LiveModeExternalSnap", "External Snap");
            liveModeItems.Add(new CameraItem(
                (int)LiveMode.ExternalSnap,
                PropertyConverter.GetInvariantStringFromEnum(LiveMode.ExternalSnap),
                description));
            parameters.LiveModeItems = liveModeItems;
            parameters.LiveMode = (int)LiveMode.Normal;

            parameters.SetMode("LiveMode", ParameterMode.Setup);
            parameters.SetGuiHint("LiveMode", GuiHintType.Invisible);

            // The processing-graph parameters are not offered by default. Derived cameras switch
            // them on, and validation then loads their XML.
            parameters.HasLiveProcessingGraph = false;

            parameters.HasNoiseFilter = true;
            parameters.IsNoiseFilterEnabled = true;
            parameters.NoiseFilter = false;

            // The threshold default comes from the RemoveNoise2d instance that later applies it.
            parameters.NoiseFilterThreshold = this.removeNoise.Threshold;
            parameters.SetEnabled("NoiseFilterThreshold", true);

            parameters.HasRawProcessingGraph = false;

            // Number of frames averaged per reference image in AcquireImagesForBlackOrShading,
            // from 1 to 5, default 3.
            CameraParameterCollection.CreateStandardParameter(parameters, "ReferenceImageCount");
            parameters.ReferenceImageCount = 3;
            parameters.IsReferenceImageCountEnabled = true;
            parameters.SetMinimum("ReferenceImageCount", "1");
            parameters.SetMaximum("ReferenceImageCount", "5");
            parameters.SetIncrement("ReferenceImageCount", "1");
            parameters.SetDefaultValue("ReferenceImageCount", "3");
            parameters.SetMode("ReferenceImageCount", ParameterMode.Snap);

            // Shading parameters are created only while the built-in shading is enabled. They
            // start inactive with no identifier.
            if (this.shadingImplementationEnabled)
            {
                parameters.HasShadingReference = true;
                parameters.ShadingReference = false;
                parameters.IsShadingReferenceEnabled = false;
                parameters.HasShadingReferenceId = true;
                parameters.ShadingReferenceId = string.Empty;

                parameters.HasShadingStrength = true;
                parameters.IsShadingStrengthEnabled = true;

                description = Localizer.Instance.GetString("CameraControl_ShadingStrength", "Shading Strength");
                parameters.SetLabelInSection("ShadingStrength", CameraParameterCollection.PostProcessingSectionKey(), description);

                parameters.HasShadingUseBias = true;
                parameters.IsShadingUseBiasEnabled = true;

                description = Localizer.Instance.GetString("CameraControl_ShadingUseBias", "Shading Use Bias");
                parameters.SetLabelInSection("ShadingUseBias", CameraParameterCollection.PostProcessingSectionKey(), description);
            }

            parameters.HasSnapMode = true;

            sequenceLabel = Localizer.Instance.GetString("CameraControl_SnapMode", "Snap Mode");
            parameters.SetLabelInSection("SnapMode", CameraParameterCollection.AcquireSectionKey(), sequenceLabel);

            // Only Normal, Average, HDR and Overview are listed. GetSnapImage also dispatches
            // Graph, Live, Test and Scan values if a derived camera sets them.
            CameraItemCollection snapModeItems = new CameraItemCollection();

            description = Localizer.Instance.GetString("CameraControl_SnapModeNormal", "Normal");
            snapModeItems.Add(new CameraItem(
                (int)SnapMode.Normal,
                PropertyConverter.GetInvariantStringFromEnum(SnapMode.Normal),
                description));
            description = Localizer.Instance.GetString("CameraControl_SnapModeAverage", "Average");
            snapModeItems.Add(new CameraItem(
                (int)SnapMode.Average,
                PropertyConverter.GetInvariantStringFromEnum(SnapMode.Average),
                description));
            description = Localizer.Instance.GetString("CameraControl_SnapModeHDR", "HDR");
            snapModeItems.Add(new CameraItem(
                (int)SnapMode.HDR,
                PropertyConverter.GetInvariantStringFromEnum(SnapMode.HDR),
                description));
            description = Localizer.Instance.GetString("CameraControl_SnapModeOverview", "Overview");
            snapModeItems.Add(new CameraItem(
                (int)SnapMode.Overview,
                PropertyConverter.GetInvariantStringFromEnum(SnapMode.Overview),
                description));

            parameters.SnapModeItems = snapModeItems;
            parameters.SnapMode = (int)SnapMode.Normal;

            parameters.SetMode("SnapMode", ParameterMode.Setup);
            parameters.SetGuiHint("SnapMode", GuiHintType.Invisible);

            parameters.HasUnsharpMask = true;
            parameters.IsUnsharpMaskEnabled = true;
            parameters.UnsharpMask = false;
            // The unsharp mask state default comes from the UnsharpMask2d instance that later
            // applies it.
            parameters.UnsharpMaskState = this.unsharpMask.State;

            parameters.SetAvailable("ValidPixelMaximum", true);
            parameters.SetReadonly("ValidPixelMaximum", true);
            // Read-only maximum pixel value for snaps. InitializeCameraStream copies it into every
            // image.
            parameters.ValidPixelMaximum = this.GetMaximumPixelValue(parameters, false);
        }

        /// <summary>
        /// This method is always called right before the base class method
        /// <a href="BasicCamera.PostInitialize($CameraParameterCollection)">BasicCamera.PostInitialize</a>.
        /// <br />
        /// This method should not modify values of <c>parameters</c>. Instead, it is meant to read properties
        /// from configuration files or similar.
        /// </summary>
        /// <param name="parameters">camera parameters</param>
        /// <remarks>
        /// Implementation in <a href="BasicCamera.PreInitialize($CameraParameterCollection)">BasicCamera</a>:
        /// Read bad pixel threshold for calculation of black reference from
        /// $InitializationSettings[@Model:BadPixelThreshold]
        /// </remarks>
        protected override void PreInitialize(CameraParameterCollection parameters)
        {
            // The base class runs first. The bad pixel threshold is then read per Model, with the
            // black reference's current value as the default.
            base.PreInitialize(parameters);

            // Now, read some inits that describe how the camera is to be initialized (loaded its reference data)
            this.blackReference.BadPixelThreshold = InitializationSettings.Instance.GetValue(this.Model,
                "BadPixelThreshold", this.blackReference.BadPixelThreshold);

            if (Log4NetWrapperBase.IsFullLoggingLevelEnabled)
            {
                log.InfoFormat("{0}.PreInitialize - bad pixel threshold is {1:F2}",
                    this.UniqueName, this.blackReference.BadPixelThreshold);
            }
        }

        /// <summary>
        /// Overrides <see cref="Camera.PostInitialize">PostInitialize</see>.
        /// </summary>
        /// <param name="parameters">The parameters.</param>
        /// <remarks>
        /// Implementation in BasicCamera:
        /// Add parameters <a href="Parameter.CameraIdentifier.html">CameraIdentifier</a> to
        /// the parameter collection.
        /// Set default black and shading references.  If the parameter collection
        /// has a property named <a href="Parameter.Trigger.html">Trigger</a>, add a property named
        /// <a href="Parameter.AutomaticTriggerControl.html">AutomaticTriggerControl</a>.
        /// Also for a parameter <a href="Parameter.AutomaticTriggerControl.html">AutomaticTriggerControl</a>
        /// the value of the configuration option $InitializationSettings[@UniqueName:DisplayAutomaticTriggerControl]
        /// is used to specify the <a href="F_Zenlelio_Micro_Devices_GuiHintType_Visible.htm">Visible</a> property of
        /// the GuiHint attribute or <a href="F_Zenlelio_Micro_Devices_GuiHintType_Invisible.htm">Invisible</a>.
        /// If the configuration setting $InitializationSettings[@Model:UsePostProcessingGraphs] has a non-zero value,
        /// then post-processing graphs are initialized
        /// by <a href="BasicCamera.InitializeImagePostProcessing.html">InitializeImagePostProcessing</a>.
        /// </remarks>
        protected override void PostInitialize(CameraParameterCollection parameters)
        {
            string description = string.Empty;
            base.PostInitialize(parameters);

            // The camera identifier parameter is set to UniqueName.
            parameters.HasCameraIdentifier = true;
            description = Localizer.Instance.GetGroupedString("CameraControl", "CameraIdentifier", "Camera Identifier");
            parameters.SetLabel("CameraIdentifier", description);
            parameters.CameraIdentifier = this.UniqueName;

            // The references present right after initialization become the defaults. These are the
            // same objects, not copies, and InitializeBlackReference and
            // InitializeShadingReference later copy their factors from them.
            this.defaultBlackReference = this.blackReference;
            this.defaultShadingReference = this.shadingReference;

            // Automatic trigger control exists only for cameras that expose a Trigger parameter.
            if (parameters.HasTrigger)
            {
                string id = "AutomaticTriggerControl";
                // The control is hidden unless DisplayAutomaticTriggerControl is set for this
                // UniqueName. Its value defaults to true, which makes reference, live and auto
                // exposure acquisitions switch the trigger off.
                bool displayAutomaticTriggerControl =
                    InitializationSettings.Instance.GetValue(this.UniqueName, "DisplayAutomaticTriggerControl", false);
                bool value =
                    InitializationSettings.Instance.GetValue(this.UniqueName, id, true);

                CameraParameterCollection.CreateStandardParameter(parameters, id, value);
                parameters.SetEnabled(id, true);
                description = Localizer.Instance.GetGroupedString("CameraControl", id, "Auto Trigger Control");
                parameters.SetLabelInSection(id, CameraParameterCollection.AcquireSectionKey(), description);
                parameters.SetMode(id, ParameterMode.Live);
                parameters.SetGuiHint(id, displayAutomaticTriggerControl ? GuiHintType.Visible : GuiHintType.Invisible);
                parameters.SetDisplayOrder(id, 203);
            }

            // The processing graphs are built only when the setting for this Model is true.
            // Otherwise every step runs directly on the image.
            if (InitializationSettings.Instance.GetValue(this.Model, "UsePostProcessingGraphs", false))
            {
                this.InitializeImagePostProcessing();
            }

            if (Log4NetWrapperBase.IsFullLoggingLevelEnabled)
            {
                log.InfoFormat("PostInitialize - filter graphs are {0}active",
                    this.RawProcessingGraph == null ? "not " : string.Empty);
            }

            // save parameters as initialized
            this.SaveCameraParameters(parameters, "AfterInitialize");
        }

        /// <summary>
        /// This method verifies the validity of the parameters passed. On base class level the camera
        /// will set appropriate ranges if the parameter collection has been generated calling the
        /// <see cref="BasicCamera.InitializeCore"/> method.</summary>
        /// <param name="parameters">camera parameters</param>
        /// <exception cref="System.ArgumentException">the value of a parameter is out of range and can not be corrected</exception>
        protected override void ValidateParameters(CameraParameterCollection parameters)
        {
            base.ValidateParameters(parameters);

            // Runs right after base validation. It can change the calibration flag, Frame, Binning
            // and BinningListItem from the calibration file.
            this.ValidateDualCameraParameterCollection(parameters);

            double adjust;
            if (parameters.HasAdjust)
            {
                // The value is snapped to the increment grid starting at MinAdjust and then
                // clamped, so the result always lies within MinAdjust..MaxAdjust.
                adjust = Camera.NearestStep(parameters.Adjust, parameters.AdjustIncrement, parameters.MinAdjust);
                adjust = Math.Max(parameters.MinAdjust, Math.Min(parameters.MaxAdjust, adjust));
                parameters.Adjust = adjust;
            }

            if (parameters.HasFrameRateTarget)
            {
                this.ValidateDoubleRange(parameters, "FrameRateTarget");
                // The frame rate target is editable only while frame rate adjustment is on.
                parameters.SetEnabled("FrameRateTarget", parameters.HasAdjustFrameRate && parameters.AdjustFrameRate);
            }

            int intValue;
            if (parameters.HasHDRBits)
            {
                // HDRBits is snapped and clamped the same way, truncated to an integer.
                intValue = (int)Camera.NearestStep(parameters.HDRBits, parameters.HDRBitsIncrement, parameters.MinHDRBits);
                intValue = Math.Max(parameters.MinHDRBits, Math.Min(parameters.MaxHDRBits, intValue));
                parameters.HDRBits = intValue;
            }

            bool isImageCountEnabled = false;
            if (parameters.HasSnapMode && parameters.IsSnapModeEnabled)
            {
                if (parameters.HasImageCount)
                {
                    // ImageCount is enabled for Average and HDR snaps, and below also for Average
                    // live mode. In every other case it is disabled.
                    isImageCountEnabled = (parameters.SnapMode == (int)SnapMode.Average) ||
                        (parameters.SnapMode == (int)SnapMode.HDR);
                }

                if (parameters.HasHDRBits)
                {
                    // HDRBits is only editable in HDR snap mode.
                    parameters.IsHDRBitsEnabled = parameters.SnapMode == (int)SnapMode.HDR;
                }
            }

            if (parameters.HasLiveMode && parameters.LiveMode == (int)LiveMode.Average && parameters.HasImageCount)
            {
                isImageCountEnabled = true;
            }

            if (parameters.HasImageCount)
            {
                this.ValidateInt32Range(parameters, "ImageCount");
                parameters.IsImageCountEnabled = isImageCountEnabled;
            }

            // An empty string removes the live graph. Any other value is parsed as graph XML. The
            // value is cached, so unchanged XML is not parsed again on every validation.
            if (parameters.HasLiveProcessingGraph && this.IsParameterValueNew(parameters, "LiveProcessingGraph"))
            {
                if (parameters.LiveProcessingGraph == string.Empty)
                {
                    this.LiveProcessingGraph = null;
                }
                else
                {
                    ProcessingGraph graph = new ProcessingGraph();
                    graph.LoadFromXmlString(parameters.LiveProcessingGraph);
                    this.LiveProcessingGraph = graph;
                }

                this.CacheParameter("LiveProcessingGraph", parameters.LiveProcessingGraph);
            }

            // Same rule for the raw graph. A non-null RawProcessingGraph switches
            // PerformRawImagePostProcessing to its graph path.
            if (parameters.HasRawProcessingGraph && this.IsParameterValueNew(parameters, "RawProcessingGraph"))
            {
                if (parameters.RawProcessingGraph == string.Empty)
                {
                    this.RawProcessingGraph = null;
                }
                else
                {
                    ProcessingGraph graph = new ProcessingGraph();
                    graph.LoadFromXmlString(parameters.RawProcessingGraph);
                    this.RawProcessingGraph = graph;
                }

                log.InfoFormat("{0}.ValidateParameters - raw filter graph loaded from file \"{1}\"",
                    this.UniqueName, parameters.RawProcessingGraph);

                this.CacheParameter("RawProcessingGraph", parameters.RawProcessingGraph);
            }

            if (parameters.HasShadingStrength)
            {
                // Strength and bias usage are written to the current reference object. A reference
                // selected later receives them at the next validation.
                this.shadingReference.ShadingStrength = parameters.ShadingStrength;
            }

            if (parameters.HasShadingUseBias)
            {
                this.shadingReference.UseBias = parameters.ShadingUseBias;
            }

            // Same rule for the snap graph used by GetGraphImage.
            if (parameters.HasSnapProcessingGraph && this.IsParameterValueNew(parameters, "SnapProcessingGraph"))
            {
                if (parameters.SnapProcessingGraph == string.Empty)
                {
                    this.SnapProcessingGraph = null;
                }
                else
                {
                    ProcessingGraph graph = new ProcessingGraph();
                    graph.LoadFromXmlString(parameters.SnapProcessingGraph);
                    this.SnapProcessingGraph = graph;
                }

                this.CacheParameter("SnapProcessingGraph", parameters.SnapProcessingGraph);
            }

            // ReferenceImageCount is always kept within its range of 1 to 5.
            this.ValidateInt32Range(parameters, "ReferenceImageCount");
        }

        /// <summary>
        /// Starts the live acquisition. The input parameter collection
        /// describes the camera settings for live mode.
        /// </summary>
        /// <param name="parameters">The parameters.</param>
        protected override void StartLive(CameraParameterCollection parameters)
        {
            // The delay restarts at 0. With adjustment on, it is seeded to the target frame period
            // minus GraphStopDelay. Target 30 gives (int)(33.3-10) = 23 ms. Target 100 gives 0,
            // and higher targets give negative values, so the delay stays 0.
            this.exposureDelay = 0;
            if (parameters.HasAdjustFrameRate && parameters.AdjustFrameRate && parameters.HasFrameRateTarget)
            {
                int mindelay = (int)(1000.0 / parameters.FrameRateTarget - GraphStopDelay);
                if (mindelay > 0.0)
                {
                    this.exposureDelay = mindelay;
                }
            }

            base.StartLive(parameters);

            this.dropFramesForAutoLive = 0;
            // Live works on a private clone with post-processing forced on. GetLiveImage reads and
            // modifies this clone, and merges dirty values back into the caller's collection.
            this.liveParameters = parameters.Clone();
            this.liveParameters.HasDoPostProcessing = true;
            this.liveParameters.DoPostProcessing = true;
            // Configures live auto exposure and WYSIWYG scaling from the clone. This may lower the
            // clone's exposure time to the live exposure.
            this.SetupLiveEnvironment(this.liveParameters);

            // Averaging, frame rate measurement and overhead statistics restart with every live
            // session.
            this.averageLive.Reset();
            this.fpsCalculator.Start();
            this.liveFrameSum = 0.0;
            this.liveFrameCount = 0;

            // The live graph is started once per session and stopped in StopLive.
            if (this.LiveProcessingGraph != null)
            {
                this.LiveProcessingGraph.PrepareStart();
                this.LiveProcessingGraph.Start();
            }

            this.PrepareForAcquisition(this.liveParameters, true);

            // In ExternalSnap live mode the camera's own live mode is not started. StopLive skips
            // StopLiveCore in the same mode.
            if (!this.liveParameters.HasLiveMode || this.liveParameters.LiveMode != (int)LiveMode.ExternalSnap)
            {
                this.StartLiveCore(this.liveParameters);

                if (Log4NetWrapperBase.IsFullLoggingLevelEnabled)
                {
                    log.Info(this.UniqueName + ".StartLive - camera live mode started");
                }
            }
            else
            {
                // in external snap mode ignore all calls to StartLiveCore
                if (Log4NetWrapperBase.IsFullLoggingLevelEnabled)
                {
                    log.Info(this.UniqueName + ".StartLive - camera live mode NOT started");
                }
            }

            this.RaiseCameraEvent(null, "LiveStarted", null);
        }

        /// <summary>
        /// Stops the live acquisition. There may still be live GetLiveImage calls running, so
        /// this operation should prepare for this.
        /// </summary>
        /// <param name="parameters">The parameters.</param>
        protected override void StopLive(CameraParameterCollection parameters)
        {
            base.StopLive(parameters);
            // The internal post-processing flag is removed from the caller's collection.
            parameters.HasDoPostProcessing = false;

            // The ExternalSnap check reads the passed parameters, while StopLiveCore receives the
            // live clone.
            if (!parameters.HasLiveMode || parameters.LiveMode != (int)LiveMode.ExternalSnap)
            {
                this.StopLiveCore(this.liveParameters);

                if (Log4NetWrapperBase.IsFullLoggingLevelEnabled)
                {
                    log.Info(this.UniqueName + ".StopLive - camera live mode stopped");
                }
            }
            else
            {
                // in external snap mode ignore all calls to StopLiveCore
                if (Log4NetWrapperBase.IsFullLoggingLevelEnabled)
                {
                    log.Info(this.UniqueName + ".StopLive - camera live mode NOT stopped");
                }
            }

            if (this.LiveProcessingGraph != null)
            {
                this.LiveProcessingGraph.PrepareStop();
                this.LiveProcessingGraph.Stop(false);
            }

            // The sum holds the total milliseconds spent in GetLiveImage. For example, 300 frames
            // totalling 1500 ms log 5.00 ms. The count check avoids dividing by zero when no frame
            // was taken.
            if (Log4NetWrapperBase.IsFullLoggingLevelEnabled && this.liveFrameCount > 0)
            {
                this.liveFrameSum /= this.liveFrameCount;
                log.DebugFormat(this.UniqueName + ".StopLive - average GetLiveImage overhead was {0:F2} ms",
                        this.liveFrameSum);
            }

            this.RaiseCameraEvent(null, "LiveStopped", null);
        }

        /// <summary>
        /// Acquires a snap image using live settings, optionally performing the live auto
        /// exposure loop.
        /// </summary>
        /// <param name="image">camera image to be acquired</param>
        /// <param name="parameters">camera parameters</param>
        protected override bool GetLiveSnapImage(CameraImageStream image, CameraParameterCollection parameters)
        {
            // Product of the exposure ratios found by the measurement loop. It scales the caller's
            // exposure time afterwards.
            double sumShrink = 1.0;

            // LiveSpeed is forced to 0 on a clone, so the caller's collection keeps its setting.
            CameraParameterCollection parametersLive = parameters.Clone();
            if (parametersLive.HasLiveSpeed)
            {
                parametersLive.LiveSpeed = 0;
            }

            // Uses the same liveAutoExposure and liveWYSIWYG objects as running live mode, so a
            // running session sees the values set here.
            this.SetupLiveEnvironment(parametersLive);

            // Unlike the snap path, this also needs IsAutoExposureEnabled, and it depends on
            // autoLiveEnabled rather than autoSnapEnabled.
            bool isAutoExposureEnabled = parametersLive.HasAutoExposure &&
                parametersLive.IsAutoExposureEnabled && parametersLive.AutoExposure && this.autoLiveEnabled;

            if (isAutoExposureEnabled)
            {
                // The start exposure is the requested time divided by ExposureAdjust, at least the
                // minimum and capped at 500 ms. For example, 120 ms with an adjustment of 1.2
                // gives 100 ms, and 900 ms with an adjustment of 1.0 gives 500 ms.
                double initialExposureTime = Math.Max(
                    parametersLive.ExposureTime / this.liveAutoExposure.ExposureAdjust,
                    parametersLive.MinExposureTime);
                // limit the initial exposure time
                if (initialExposureTime > 500)
                {
                    initialExposureTime = 500;
                }

                parametersLive.ExposureTime = initialExposureTime;
            }

            // Validating parameters here sets various flags and factors that may be used
            // for derived classes.
            this.ValidateParameters(parametersLive);

            // Stream and acquisition are prepared for live, so live pixel type, frame and valid
            // bits apply.
            this.InitializeCameraStream(image, parametersLive, true);
            this.PrepareForAcquisition(parametersLive, true);

            if (isAutoExposureEnabled)
            {
                // Each loop step multiplies sumShrink by new/old exposure. A move from 100 to 80
                // and then to 88 ms leaves 0.88.
                this.LiveSnapAutoExposureMeasureLoop(image, parametersLive, ref sumShrink);
                // The clone gets the final exposure including ExposureAdjust. The caller's
                // collection is scaled by the measured ratio only.
                parametersLive.ExposureTime *= this.liveAutoExposure.ExposureAdjust;
                parameters.ExposureTime *= sumShrink;
                // The image is taken again when the total change exceeds the tolerance, or when a
                // non-unity ExposureAdjust means the final exposure differs from the last loop
                // exposure.
                if (Math.Abs(1.0 - sumShrink) > this.liveAutoExposure.ExposureTolerance ||
                    Math.Abs(1.0 - this.liveAutoExposure.ExposureAdjust) > 1.0e-6)
                {
                    this.PrepareForAcquisition(parametersLive, true);
                    this.GetLiveSnapImageCore(image, parametersLive);
                }

                image.AddToHistory("Acquired - auto");
            }
            else
            {
                this.GetLiveSnapImageCore(image, parametersLive);
                image.AddToHistory("Acquired - snap");
            }

            this.lastSnap = DateTime.UtcNow;

            // Gain is 2 to the power of the WYSIWYG live shift. For example, a shift of 2 passes 4
            // to the post-processing mapping table.
            double gain = 1 << this.liveWYSIWYG.LiveShiftCount;
            this.PerformImagePostProcessing(image, parametersLive, gain, true);

            // Metadata is filled directly here and marked as live, instead of calling
            // InitializeCameraImageMetadata.
            image.CameraImageMetadata.Name = this.CameraManager.Name;
            image.CameraImageMetadata.UniqueName = this.UniqueName;
            image.CameraImageMetadata.AcquisitionParameters = parametersLive.GetBaseParameters();
            image.CameraImageMetadata.IsLive = true;

            return true;
        }

        /// <summary>
        /// Calculates the the frame, which includes ROI and binning for auto exposure, in camera orientation.
        /// This method adjusts the result depending on image dimensions.
        /// </summary>
        /// <returns>frame at which the auto exposure result will be calculated</returns>
        /// <param name="parameters">Parameters of the camera acquisition.</param>
        /// <param name="imageWidth">Image width.</param>
        /// <param name="imageHeight">Image height.</param>
        protected Rect GetAutoExposureFrame(CameraParameterCollection parameters, int imageWidth, int imageHeight)
        {
            // get roi in camera orientation to have maximum and roi frames in same dimension
            Rect roiFrame = this.FromImageToCameraOrientation(
                parameters,
                parameters.Frame,
                parameters.MaxFrame);
            Rect autoExposureFrame;
            // An empty auto exposure frame stands for the whole ROI, so after the offset below it
            // covers the full image.
            if (parameters.AutoExposureFrame == Rect.Empty)
            {
                // empty autoExposureFrame means roiFrame should be used 
                autoExposureFrame = roiFrame;
            }
            else
            {
                // convert auto exposure frame from image orientation to camera orientation
                autoExposureFrame = this.FromImageToCameraOrientation(
                    parameters,
                    parameters.AutoExposureFrame,
                    parameters.MaxFrame);
            }

            // auto exposure frame must be inside roi frame
            // to use it for image statistics it must be offset to roi origin and fit the image size
            autoExposureFrame.Offset(new Vector(-roiFrame.Left, -roiFrame.Top));
            // After the move to the ROI origin, the frame is scaled from sensor to image pixels.
            // For an ROI at (100,100) of 400x400, a 200x200 image and an auto exposure frame at
            // (200,200) of 100x100, the result is (100,100,100,100) after the offset and
            // (50,50,50,50) after scaling by 0.5.
            autoExposureFrame.Scale(imageWidth / roiFrame.Width, imageHeight / roiFrame.Height);

            return autoExposureFrame;
        }

        /// <summary>
        /// Executes a single camera snap without an auto exposure loop. This method is used by
        /// GetLiveSnapImage and may be overridden by derived cameras to modify its behavior.
        /// </summary>
        /// <param name="image">camera image to be acquired</param>
        /// <param name="parameters">camera parameters</param>
        protected virtual void GetLiveSnapImageCore(CameraImageStream image, CameraParameterCollection parameters)
        {
            // The single snap also marks the image acquired, since callers go straight on to
            // post-processing.
            this.GetSnapImageCore(image, parameters);
            image.DataState = CameraImageState.Acquired;
        }

        /// <summary>Acquires a live image optionally performing live auto exposure adjustment.</summary>
        /// <param name="image">live image to be acquired</param>
        /// <param name="parameters">camera parameters</param>
        protected override bool GetLiveImage(CameraImageStream image, CameraParameterCollection parameters)
        {
            // Measures the overhead of this call, which is added to liveFrameSum at the end.
            StopwatchTracer debugTracer = new StopwatchTracer();

            // NoWYSIWYG mode skips the WYSIWYG adjustment. Average mode feeds the rolling average.
            bool playLiveMode = this.liveParameters.HasLiveMode && (this.liveParameters.LiveMode == (int)LiveMode.NoWYSIWYG);
            bool averageLiveMode = this.liveParameters.HasLiveMode && (this.liveParameters.LiveMode == (int)LiveMode.Average);
            // The rolling average length follows ImageCount only when it is above 1. Otherwise the
            // previous length stays.
            if (averageLiveMode && this.liveParameters.HasImageCount && this.liveParameters.ImageCount > 1)
            {
                this.averageLive.ImageCount = (uint)this.liveParameters.ImageCount;
            }

            // Stream and metadata are set up again on every frame only for cameras that interrupt
            // live on parameter changes.
            if (this.InterruptLiveOnParameterChange)
            {
                this.InitializeCameraStream(image, this.liveParameters, true);
            }

            if (this.InterruptLiveOnParameterChange)
            {
                this.InitializeCameraImageMetadata(image, this.liveParameters, true);
            }

            this.liveParameters.IsFrozen = true;
            this.liveParameters.IsFrozen = false;

            // The delegate is read into a local before use, so a concurrent change cannot make it
            // null between the check and the call.
            Camera.ExternalGetImage del = this.ExternalLiveDelegate;

            if (this.LiveProcessingGraph != null)
            {
                // The finished event is reset before the loop, so a signal left over from an
                // earlier frame cannot end this one.
                this.LiveFinishedEvent.Reset();

                // Each pass acquires one frame and queues it into the live graph. The loop ends
                // when the graph signals finished within a 10 ms poll, or returns false as soon as
                // the task stops.
                do
                {
                    if (!this.IsTaskActive())
                    {
                        return false;
                    }

                    // The delegate is re-read on every pass, so installing or removing an external
                    // grabber takes effect on the next frame.
                    del = this.ExternalLiveDelegate;
                    if (del != null)
                    {
                        del(this, image, this.liveParameters);
                    }
                    else
                    {
                        this.GetLiveImageCore(image, this.liveParameters);
                    }

                    // Track frame rate only when camera has frame rate parameter.
                    if (this.liveParameters.HasParameter("FrameRate"))
                    {
                        // The measured rate is tracked only for cameras that have a FrameRate
                        // parameter.
                        this.fpsCalculator.NextFrameArrived();
                        var currentFrameRate = this.fpsCalculator.FrameRate;
                        var differenceBetweenFrameRates = Math.Abs(this.liveParameters.FrameRate - currentFrameRate);
                        if (differenceBetweenFrameRates > 0.1)
                        {
                            // The stored rate changes only when it is more than 0.1 away from the
                            // measured rate, and it is rounded to one decimal. A measurement of
                            // 28.44 against a stored 30 becomes (int)(284.4+0.5)/10 = 28.4.
                            this.liveParameters.FrameRate = (int)((currentFrameRate * 10) + 0.5) / 10.0;
                        }

                        // Apply frame rate adjustment every 10 frames.
                        if (this.liveParameters.HasAdjustFrameRate && this.liveParameters.AdjustFrameRate && (this.liveFrameCount % 10) == 0)
                        {
                            // liveFrameCount advances once per GetLiveImage call, so every pass of
                            // the graph loop in one call gives the same result for the
                            // every-tenth-frame test.
                            this.AdjustLiveFrameRate(currentFrameRate, this.liveParameters);
                        }
                    }

                    CameraProcessingItem pitem = new CameraProcessingItem(image);
                    this.LiveProcessingGraph.AddProcessingItem(pitem);
                }
                while (!this.LiveFinishedEvent.WaitOne(GraphStopDelay));
            }
            else
            {
                // Without a live graph, one frame comes either from the external delegate or from
                // GetLiveImageCore.
                del = this.ExternalLiveDelegate;
                if (del != null)
                {
                    del(this, image, this.liveParameters);
                }
                else
                {
                    this.GetLiveImageCore(image, this.liveParameters);
                }
            }

            // Track frame rate only when camera has frame rate parameter.
            if (this.liveParameters.HasParameter("FrameRate"))
            {
                // Same frame rate tracking as in the graph loop: update only beyond 0.1 fps, and
                // adjust the delay every tenth call.
                this.fpsCalculator.NextFrameArrived();
                var currentFrameRate = this.fpsCalculator.FrameRate;
                var differenceBetweenFrameRates = Math.Abs(this.liveParameters.FrameRate - currentFrameRate);
                if (differenceBetweenFrameRates > 0.1)
                {
                    this.liveParameters.FrameRate = (int)((currentFrameRate * 10) + 0.5) / 10.0;
                }

                // Apply frame rate adjustment every 10 frames.
                if (this.liveParameters.HasAdjustFrameRate && this.liveParameters.AdjustFrameRate && (this.liveFrameCount % 10) == 0)
                {
                    this.AdjustLiveFrameRate(currentFrameRate, this.liveParameters);
                }
            }

            // Live images are scaled for WYSIWYG unless it is disabled for the camera or the live
            // mode is NoWYSIWYG.
            if (this.liveWYSIWYGEnabled && !playLiveMode)
            {
                this.liveWYSIWYG.AdjustLiveImage(image);
            }

            double liveExposureScaling = 1.0;
            if (this.liveParameters.HasAutoExposure && this.liveParameters.IsAutoExposureEnabled &&
                    this.liveParameters.AutoExposure && this.autoLiveEnabled)
            {
                // A positive drop count skips the analysis for that many frames, for example while
                // a new exposure settles. Each skipped frame decrements it.
                if (this.dropFramesForAutoLive == 0)
                {
                    // The analysis works in snap exposure terms. The change is scaled by
                    // ExposureAdjust and applied only when it is at least one
                    // ExposureTimeIncrement of the passed parameters. A move from 40 to 42 ms with
                    // adjustment 1.0 and increment 1 is applied, while 40 to 40.5 is not.
                    double curExp = this.liveWYSIWYG.SnapExposureTime;
                    double newExp = curExp;
                    this.liveAutoExposure.AnalyseImage(ref newExp, image,
                        this.GetAutoExposureFrame(parameters, image.Width, image.Height));
                    double change = Math.Abs((curExp - newExp) *
                        this.liveAutoExposure.ExposureAdjust);
                    if (change >= parameters.ExposureTimeIncrement)
                    {
                        // The clone stores the adjusted exposure, WYSIWYG stores the snap
                        // exposure, and the derived camera receives the resulting live exposure.
                        // The base SetLiveExposureTime throws, so cameras that use live auto
                        // exposure override it.
                        this.liveParameters.ExposureTime = newExp * this.liveAutoExposure.ExposureAdjust;
                        this.liveWYSIWYG.SnapExposureTime = newExp;
                        this.SetLiveExposureTime(this.liveWYSIWYG.LiveExposureTime);
                    }
                }
                else
                {
                    this.dropFramesForAutoLive--;
                }

                // Post-processing gets ExposureAdjust as its gain whenever live auto exposure is
                // on, whether or not the exposure changed this frame.
                liveExposureScaling = this.liveAutoExposure.ExposureAdjust;
            }

            // Post-processing of live frames is skipped when the clone's DoPostProcessing flag is
            // false.
            if (this.liveParameters.DoPostProcessing)
            {
                this.PerformImagePostProcessing(image, this.liveParameters, liveExposureScaling, true);
            }

            if (averageLiveMode)
            {
                // The frame is added to the rolling average, and AverageImage is what this method
                // uses from here on.
                this.averageLive.Add(image);
                image = this.averageLive.AverageImage;
            }

            // A dirty clone is merged back into the caller's collection and into derived live
            // state. HasDoPostProcessing is switched off during the merge and then restored with
            // its earlier value.
            if (this.liveParameters.IsCollectionDirty)
            {
                // merge liveParameters back, but keep state of some interally defined properties for
                // post processing
                bool hasDoPostProcessing = this.liveParameters.DoPostProcessing;
                this.liveParameters.HasDoPostProcessing = false;
                parameters.MergeDirtyParameters(this.liveParameters);
                this.MergeLiveParameters(this.liveParameters);
                this.liveParameters.HasDoPostProcessing = true;
                this.liveParameters.DoPostProcessing = hasDoPostProcessing;
            }

            if (this.exposureDelay > 0)
            {
                // Sleeping for the live delay lowers the frame rate toward the target set in
                // StartLive and AdjustLiveFrameRate.
                Thread.Sleep((int)this.exposureDelay);
            }

            this.liveFrameSum += debugTracer.ElapsedMilliseconds;
            this.liveFrameCount++;
            return true;
        }

        /// <summary>
        /// Gets the camera bias for color images.
        /// </summary>
        /// <param name="parameters">camera parameters</param>
        /// <param name="red">camera bias red component</param>
        /// <param name="green">camera bias green component</param>
        /// <param name="blue">camera bias blue component</param>
        protected virtual void GetCameraBias(CameraParameterCollection parameters, ref ushort red, ref ushort green, ref ushort blue)
        {
            // Precedence is: the measured colour bias from UpdateCameraBias, then the black
            // reference's colour bias, then the gray bias from GetBias for all three channels.
            if (this.cameraBias.ColorValid)
            {
                red = this.cameraBias.RedBias;
                green = this.cameraBias.GreenBias;
                blue = this.cameraBias.BlueBias;
            }
            else if (this.blackReference.IsValid)
            {
                this.blackReference.GetColorBias(ref red, ref green, ref blue);
            }
            else
            {
                red = green = blue = this.GetBias(parameters);
            }
        }

        /// <summary>
        /// Gets the camera bias for gray scale images.
        /// </summary>
        /// <param name="parameters">camera parameters</param>
        /// <param name="gray">camera bias gray component</param>
        protected virtual void GetCameraBias(CameraParameterCollection parameters, ref ushort gray)
        {
            // Precedence is: the measured gray bias, then the black reference (at the linear gain
            // truncated to a whole number when gain is used), then the CameraBias parameter. If
            // none applies, gray keeps the value the caller passed in, which is 0 in this class.
            if (this.cameraBias.GrayValid)
            {
                gray = this.cameraBias.GrayBias;
            }
            else if (this.blackReference.IsValid)
            {
                if (parameters.HasLinearGain && parameters.IsLinearGainEnabled)
                {
                    gray = this.blackReference.GetBiasValue((long)parameters.LinearGain);
                }
                else
                {
                    gray = this.blackReference.GetBiasValue();
                }
            }
            else if (parameters.HasCameraBias)
            {
                gray = (ushort)parameters.CameraBias;
            }
        }

        /// <summary>
        /// Initializes a prepared continuous acquisition initializing by meta information from parameters and decoder.
        /// This method is called in continuous mode by BasicCamera and may be overridden in derived classes.
        /// </summary>
        /// <param name="decoderParameters">Parameters used for decoder settings and image meta data.</param>
        /// <param name="parameters">Camera parameters taken for acquisition.</param>
        /// <param name="forSequence">Indicates if this is a sequence acquisition - sequences always have index 0.</param>
        /// <returns>Initialized camera image stream.</returns>
        protected CameraImageStream PrepareContinuousImage(BasicRawImageDecoderParameters decoderParameters, CameraParameterCollection parameters, bool forSequence = false)
        {
            // Sequences use a different image source from single continuous images. Either one may
            // return null, which is passed on to the caller.
            CameraImageStream image = forSequence ? this.PrepareSequenceImage() : this.PrepareImage();
            if (image == null)
            {
                return null;
            }

            // Width and height are set while DataOrientation holds the image orientation, and only
            // then is it switched to the camera orientation. InitializeCameraStream uses the same
            // order.
            image.DataOrientation = decoderParameters.Geometry.ImageOrientation;
            image.Width = decoderParameters.Geometry.ImageWidth;
            image.Height = decoderParameters.Geometry.ImageHeight;
            image.DataOrientation = decoderParameters.Geometry.CameraOrientation;
            image.PixelType = parameters.CameraPixelType;
            image.ValidBits = parameters.ValidBits;
            this.InitializeCameraImageMetadata(image, parameters, false);

            return image;
        }

        /// <summary>
        /// Sets up an index for acquisition and decoder array that is filled with matching shading decoders for every
        /// shading reference Id in the parameters list. Compares parameter shading Ids to the document Ids to determine
        /// appropriate decoder index.
        /// </summary>
        /// <param name="parameters">Camera parameters taken for acquisition.</param>
        /// <param name="shadingDictionaryKeys">Array of available shading identifiers.</param>
        /// <param name="decoderIndexSequence">Index sequence that tells which decoder will be used with which
        /// shading Id index.</param>
        protected void SetDecodersSequence(
            CameraParameterCollection parameters,
            string[] shadingDictionaryKeys,
            ref int[] decoderIndexSequence)
        {
            // Full logging dumps the parameter identifiers, the available keys and the enable
            // flags before the mapping is built.
            if (Log4NetWrapperBase.IsFullLoggingLevelEnabled)
            {
                foreach (var id in parameters.ShadingReferenceIds)
                {
                    log.Info("Shading Id = " + id);
                }

                foreach (var id in shadingDictionaryKeys)
                {
                    log.Info("Shading DictionnaryKey = " + id);
                }

                foreach (bool b in parameters.ShadingReferences)
                {
                    log.Info("Shading Reference = " + b);
                }
            }

            // One entry per shading identifier in the parameters, all starting at 0, which is the
            // decoder without shading.
            decoderIndexSequence = new int[parameters.ShadingReferenceIds.Length];
            for (int i = 0; i < decoderIndexSequence.Length; i++)
            {
                decoderIndexSequence[i] = 0;
            }

            if (shadingDictionaryKeys.Length > 0)
            {
                int idParametersIndex = 0;
                int idDictionaryIndex = 0;
                // For each available key k (the outer counter is named idParametersIndex), every
                // parameter position holding that identifier gets decoder k+1 if its
                // ShadingReferences flag is set, and 0 otherwise. With keys [A,B], ids [B,A,B] and
                // flags [true,true,false], the result is [2,1,0]. ShadingReferences must be at
                // least as long as ShadingReferenceIds.
                foreach (string s in shadingDictionaryKeys)
                {
                    idDictionaryIndex = 0;
                    foreach (string id in parameters.ShadingReferenceIds)
                    {
                        if (id == s)
                        {
                            if (parameters.ShadingReferences[idDictionaryIndex])
                            {
                                decoderIndexSequence[idDictionaryIndex] = idParametersIndex + 1;
                            }
                            else
                            {
                                decoderIndexSequence[idDictionaryIndex] = 0;
                            }
                        }

                        idDictionaryIndex++;
                    }

                    idParametersIndex++;
                }
            }

            if (Log4NetWrapperBase.IsFullLoggingLevelEnabled)
            {
                foreach (int i in decoderIndexSequence)
                {
                    log.Info("Shading sequence = " + i);
                }
            }
        }

        /// <summary>
        /// Initializes shading references array regarding shading references loaded in dictionary.
        /// </summary>
        /// <param name="parameters">Camera parameters taken for acquisition.</param>
        protected void InitializeDecoderArray(CameraParameterCollection parameters)
        {
            // Acquisition restarts at the first identifier slot each time the array is built.
            this.continuousAcquisitionShadingIndex = 0;

            bool isShadingById = false; // determines if images are acquired with or without shading correction
            // Shading decoders are built when any identifier has its shading flag set.
            foreach (bool b in parameters.ShadingReferences)
            {
                isShadingById |= b;
            }

            // only use shadingReferenceDictionary content for continuous acquisition (not real one)
            int arraySize = 1; // no shading array of correction files size (always have the first element)
            // One decoder without shading plus one per loaded reference. Three references give
            // four decoders. Without shading, or with the feature disabled, only slot 0 exists.
            if (this.shadingImplementationEnabled && parameters.HasShadingReference)
            {
                if (isShadingById)
                {
                    arraySize = (this.shadingReferenceDictionary.Count) + 1; // array of correction files size
                }
            }

            this.continuousAcquisitionDecoderParameters = new BasicCameraGraphDecoderParameters[arraySize];

            // Keys are recorded at position index-1 only for valid references. Other positions
            // stay null, so SetDecodersSequence never maps an identifier to them.
            string[] tabIdRef = new string[this.shadingReferenceDictionary.Count]; // use for search correct decoder id
            // The dictionary's enumeration order pairs decoder i with the i-th entry. The same
            // order fills tabIdRef, so key position k and decoder k+1 refer to the same reference.
            var enumerator = this.shadingReferenceDictionary.GetEnumerator();

            for (int index = 0; index < arraySize; index++)
            {
                this.continuousAcquisitionDecoderParameters[index] = new BasicCameraGraphDecoderParameters();
                BasicRawImageDecoderParameters decoderParameters = this.continuousAcquisitionDecoderParameters[index];
                // Every decoder first gets the common settings: geometry, black reference, LUT,
                // noise filter and unsharp mask.
                this.PrepareDecoderForImagePostProcessing(decoderParameters, parameters);

                // Shading is off by default, so slot 0 and any invalid reference decode without
                // shading.
                decoderParameters.ShadingReferenceEnabled = false;
                if (this.shadingImplementationEnabled && index > 0)
                {
                    enumerator.MoveNext();
                    KeyValuePair<string, CameraShadingReference> pair = enumerator.Current;
                    CameraShadingReference currentShading = pair.Value;
                    decoderParameters.ShadingReferenceEnabled = parameters.HasShadingReference && currentShading.IsValid;
                    if (decoderParameters.ShadingReferenceEnabled)
                    {
                        tabIdRef[index - 1] = enumerator.Current.Key;
                        // The bias is written into the shared reference object and follows the
                        // colour mode, as in the direct post-processing path.
                        if (parameters.HasColorMode && parameters.ColorMode == CameraParameterCollection.RGBColorMode)
                        {
                            ushort red = 0, green = 0, blue = 0;
                            this.GetCameraBias(parameters, ref red, ref green, ref blue);
                            currentShading.SetBias(red, green, blue);
                        }
                        else
                        {
                            ushort gray = 0;
                            this.GetCameraBias(parameters, ref gray);
                            currentShading.SetBias(gray);
                        }

                        // The correction frame and binning are converted from image to camera
                        // orientation before being given to the reference.
                        CameraGeometry geometry =
                            new CameraGeometry((int)parameters.MaxFrame.Width,
                                (int)parameters.MaxFrame.Height,
                                parameters.ImageOrientation);
                        geometry.CameraOrientation = parameters.CameraOrientation;
                        geometry.ImageOrientation = parameters.ImageOrientation;
                        geometry.ImageFrame = parameters.Frame;
                        geometry.ImageBinning = parameters.Binning;
                        NativeMethods.RECT correctFrame =
                            NativeMethods.RECT.FromRect(geometry.CameraFrame);
                        int correctBinX = (int)geometry.CameraBinning.Width;
                        int correctBinY = (int)geometry.CameraBinning.Height;
                        Primitives.ShadingReferenceError res = currentShading.SetCorrectionFrame(correctFrame.Int32Rect(), correctBinX,
                            correctBinY);
                        // Only a successfully prepared reference is attached. On failure the error
                        // is logged and this decoder runs without shading instead of aborting.
                        if (res == Primitives.ShadingReferenceError.Success)
                        {
                            decoderParameters.ShadingReference = currentShading;
                        }
                        else
                        {
                            log.ErrorFormat("InitializeDecoderArray - error {0} preparing shading correction data",
                                (int)res);
                            decoderParameters.ShadingReferenceEnabled = false;
                        }
                    }
                }
            }

            if (Log4NetWrapperBase.IsFullLoggingLevelEnabled)
            {
                log.DebugFormat("{0}.InitializeDecoderArray", this.UniqueName);
            }

            // Each decoder's settings are serialized into a segmented buffer. An empty result is
            // disposed and stored as null, so that slot delivers no context.
            this.continuousAcquisitionBinaryData =
                new SegmentedBinaryData[this.continuousAcquisitionDecoderParameters.Length];
            for (int k = 0; k < this.continuousAcquisitionDecoderParameters.Length; k++)
            {
                this.continuousAcquisitionBinaryData[k] = new SegmentedBinaryData();
                this.continuousAcquisitionDecoderParameters[k].SaveBinaryData(
                    this.continuousAcquisitionBinaryData[k]);
                this.continuousAcquisitionBinaryData[k].Finish();
                if (this.continuousAcquisitionBinaryData[k].Length == 0)
                {
                    this.continuousAcquisitionBinaryData[k].Dispose();
                    this.continuousAcquisitionBinaryData[k] = null;
                }

                if (Log4NetWrapperBase.IsFullLoggingLevelEnabled)
                {
                    if (this.continuousAcquisitionBinaryData[k] == null)
                    {
                        log.DebugFormat("    {0} <null>", k);
                    }
                    else
                    {
                        log.DebugFormat("    {0} length {1}", k, this.continuousAcquisitionBinaryData[k].Length);
                    }
                }
            }

            // The identifier-to-decoder map is built first, then delivery is prepared with one
            // context per decoder.
            this.SetDecodersSequence(parameters, tabIdRef, ref this.continuousAcquisitionDecodersUsedIndex);
            this.PrepareDelivery(this.continuousAcquisitionBinaryData, parameters);
        }

        /// <summary>
        /// Changes the shading reference and decoder used to next one from initialized array.
        /// </summary>
        protected void SwitchDecoder()
        {
            // Advances to the next identifier slot and wraps. With three identifiers the slots run
            // 0, 1, 2, 0.
            this.continuousAcquisitionShadingIndex++;
            if (this.continuousAcquisitionShadingIndex >= this.continuousAcquisitionDecodersUsedIndex.Length)
            {
                this.continuousAcquisitionShadingIndex = 0;
            }
        }

        /// <summary>
        /// Gets currently used decoder parameters. They reflect the ones that are currently used for acquisition.
        /// </summary>
        /// <returns>Currently used decoder.</returns>
        protected BasicCameraGraphDecoderParameters GetDecoderParameters()
        {
            // Two lookups: the current identifier slot selects a decoder index, which selects the
            // parameters. With the map [2,1,0], slot 0 uses decoder 2.
            return this.continuousAcquisitionDecoderParameters[this.continuousAcquisitionDecodersUsedIndex[this.continuousAcquisitionShadingIndex]];
        }

        /// <summary>
        /// Gets currently used segmented binary data - prepared array of all Ids and corresponding shading files
        /// active for current acquisition. SegmentedBinaryData is taken from currently used decoder.
        /// </summary>
        /// <returns>Binary data of currently used decoder.</returns>
        protected SegmentedBinaryData GetDecoderBinaryData()
        {
            // Same two lookups as GetDecoderParameters. The result can be null when that decoder
            // serialized to nothing.
            return this.continuousAcquisitionBinaryData[this.continuousAcquisitionDecodersUsedIndex[this.continuousAcquisitionShadingIndex]];
        }

        /// <summary>
        /// Performs intensity processing for the image if enabled by <b>PreProcessingLUT</b>
        /// color profile correction <b>ApplyCameraProfile</b>.
        /// </summary>
        /// <param name="image">image on which to perform the preprocessing</param>
        /// <param name="parameters">camera parameters</param>
        protected virtual void PerformRawImageIntensityProcessing(
            Primitives.CameraImageStream image,
            CameraParameterCollection parameters)
        {
            // The pre-LUT runs only when the parameter exists, is enabled and holds non-empty XML.
            bool doPerformLut = parameters.HasPreProcessingLUT && parameters.IsPreProcessingLUTEnabled;
            doPerformLut = doPerformLut && parameters.PreProcessingLUT != string.Empty;
            bool doPerformColorCorrection =
                parameters.ApplyCameraProfile && parameters.HasCameraProfile &&
                parameters.IsCameraProfileEnabled;
            // Colour profile conversion applies only to RGBFloat and RGB24 images, and only when
            // the profile is requested, available and enabled.
            doPerformColorCorrection =
                doPerformColorCorrection && (image.PixelType == PixelType.Bgr96Float
                    || image.PixelType == PixelType.Bgr24);

            if (doPerformLut || doPerformColorCorrection)
            {
                // With the persistent pre-processing graph, the filters are reconfigured for this
                // image and the image is queued. Otherwise the conversions run inline.
                if (this.preProcessingGraph != null)
                {
                    ManualResetEvent finishedEvent = null;
                    // Filters are found by the names given in InitializeImagePostProcessing. The
                    // active flags are set on every call, so a filter left on by a previous image
                    // is switched off again.
                    foreach (IProcessingFilter filter in this.preProcessingGraph.Filters)
                    {
                        if (filter.Name == "ColorFilter")
                        {
                            filter.IsActive = doPerformColorCorrection;
                            if (filter.IsActive)
                            {
                                ((RawColorProcessingFilter)filter).InputProfile = parameters.CameraProfile;
                            }
                        }

                        if (filter.Name == "LookupFilter")
                        {
                            filter.IsActive = doPerformLut;
                            if (filter.IsActive)
                            {
                                ((RawLookupTableFilter)filter).RawLookupTable.LoadFromXmlString(parameters.PreProcessingLUT);
                            }
                        }

                        if (filter.Name == "EventSink")
                        {
                            finishedEvent = ((EventFilterSink)filter).FinishedEvent;
                        }
                    }

                    // The wait below needs the EventSink's event. A graph without one fails here
                    // before anything is queued.
                    if (finishedEvent == null)
                    {
                        throw new Exception("No finished event");
                    }

                    // The event is reset before queuing, so a signal from the previous image
                    // cannot end this wait early.
                    finishedEvent.Reset();

                    CameraProcessingItem pitem = new CameraProcessingItem(image);
                    this.preProcessingGraph.AddProcessingItem(pitem);
                    bool isTaskCancelled = false;
                    bool isFinished = false;
                    // Polls in 10 ms steps, checking for cancellation before each wait, until the
                    // graph finishes or the task stops.
                    do
                    {
                        isTaskCancelled = !this.IsTaskActive();
                        isFinished = finishedEvent.WaitOne(GraphStopDelay);
                    }
                    while (!isFinished && !isTaskCancelled);

                    // On cancellation an unfinished graph is stopped, given GraphStopDelay, and
                    // started again, so the next image finds it running. The operation then aborts
                    // in every cancelled case.
                    if (isTaskCancelled)
                    {
                        if (!isFinished)
                        {
                            log.Warn("PerformRawImageIntensityProcessing - graph was not finished after task was stopped!");
                            this.preProcessingGraph.PrepareStop();
                            this.preProcessingGraph.Stop(true);
                            Thread.Sleep(GraphStopDelay);
                            this.preProcessingGraph.PrepareStart();
                            this.preProcessingGraph.Start();
                        }

                        throw new CameraOperationAbortedException();
                    }
                }
                else
                {
                    string description;
                    // Converts in place to the "*srgb" profile. History is recorded only when
                    // ConvertToProfile reports success.
                    if (doPerformColorCorrection && this.colorManagement.ConvertToProfile(
                        image.Image2d,
                        parameters.CameraProfile,
                        "*srgb"))
                    {
                        description = string.Format("Performed color correction using profile \"{0}\"",
                            parameters.CameraProfile);
                        image.AddToHistory(description);
                    }

                    if (doPerformLut)
                    {
                        // A fresh table is parsed from the parameter's text. It is applied only
                        // when UseTable says it changes pixel values, and the applied bias and
                        // offset are recorded in the history.
                        var tableDescription = parameters.Value("PreProcessingLUT");
                        if (tableDescription != string.Empty)
                        {
                            var preProcessingLut = new CameraLookUpTable();
                            preProcessingLut.LoadFromXmlString(tableDescription);
                            if (preProcessingLut.UseTable())
                            {
                                image.ApplyMappingTable(preProcessingLut.Table);
                                description =
                                    string.Format("Performed LUT bias adjustment {0} to {1}",
                                    preProcessingLut.PixelBias,
                                    preProcessingLut.Offset);
                                image.AddToHistory(description);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Performs all post-processing for raw images as implemented by
        /// Zenlelio.Micro.Cameras.BasicCamera.
        /// </summary>
        /// <param name="image">image on which to perform the postprocessing</param>
        /// <param name="parameters">camera parameters</param>
        /// <param name="gain">gain factor</param>
        /// <param name="forLive">indicates that the raw image is from live mode, in which
        /// case the image quality, LUT etc. is more important than component handling</param>
        protected virtual void PerformRawImagePostProcessing(CameraImageStream image, CameraParameterCollection parameters, double gain, bool forLive)
        {
            // Graph path: PrepareRawProcessingGraph chooses the active filters and builds a
            // compressed copy. When nothing is active the copy stays null and the image passes
            // through unchanged.
            if (this.RawProcessingGraph != null)
            {
                this.PrepareRawProcessingGraph(parameters, gain, forLive, false);
                if (this.compressedRawProcessingGraph != null)
                {
                    this.UpdateRawProcessingGraph(parameters, gain, forLive);
                    this.ExecuteRawProcessingGraph(image);
                }
            }
            else
            {
                int pixelMin = 0;
                int pixelMax = 0;
                int pixelAvg = 0;
                double pixelSig = 0;

                // Cancellation is checked before and after every processing step, and each check
                // aborts with CameraOperationAbortedException.
                if (!this.IsTaskActive())
                {
                    throw new CameraOperationAbortedException();
                }

                // OptionDebugMode bits: 1 enables black correction in live, 2 the noise filter in
                // live, 4 the unsharp mask in live, 8 logs black statistics, and 16 logs shading
                // statistics.
                bool isDebugBlackReference = (this.OptionDebugMode & 1) == 0 ? false : true;
                bool isDebugNoiseFilter = (this.OptionDebugMode & 2) == 0 ? false : true;
                bool isDebugUnsharpMask = (this.OptionDebugMode & 4) == 0 ? false : true;
                bool isDebugBlackImages = (this.OptionDebugMode & 8) == 0 ? false : true;
                bool isDebugShadingReference = (this.OptionDebugMode & 16) == 0 ? false : true;

                // Colour profile and pre-LUT run before every other correction.
                this.PerformRawImageIntensityProcessing(image, parameters);
                if (!this.IsTaskActive())
                {
                    throw new CameraOperationAbortedException();
                }

                CameraGeometry geometry = new CameraGeometry(
                    (int)parameters.MaxFrame.Width,
                    (int)parameters.MaxFrame.Height,
                    parameters.ImageOrientation);

                geometry.CameraOrientation = parameters.CameraOrientation;
                geometry.ImageOrientation = parameters.ImageOrientation;
                // Live images take frame and binning from the live clone. All other values come
                // from the parameters passed in.
                if (forLive && this.liveParameters != null)
                {
                    geometry.ImageFrame = this.liveParameters.Frame;
                    geometry.ImageBinning = this.liveParameters.Binning;
                }
                else
                {
                    geometry.ImageFrame = parameters.Frame;
                    geometry.ImageBinning = parameters.Binning;
                }

                // Camera frame and binning in sensor orientation, as the black and shading
                // references expect.
                NativeMethods.RECT cameraFrame = NativeMethods.RECT.FromRect(geometry.CameraFrame);
                int binX = (int)geometry.CameraBinning.Width;
                int binY = (int)geometry.CameraBinning.Height;

                // Black correction needs the parameter to exist, be enabled and be on, plus a
                // valid reference.
                bool doPerformBlack = parameters.HasBlackReference && parameters.IsBlackReferenceEnabled &&
                                parameters.BlackReference;
                doPerformBlack = doPerformBlack && this.blackReference.IsValid;
                if (doPerformBlack)
                {
                    // Live frames skip black correction unless debug bit 1 is set.
                    if (forLive)
                    {
                        doPerformBlack = isDebugBlackReference;
                    }
                }

                if (doPerformBlack)
                {
                    if (isDebugBlackImages)
                    {
                        image.GetStatistics(ref pixelMin, ref pixelMax, ref pixelAvg, ref pixelSig);
                        log.InfoFormat("PerformImagePostProcessing - before black correction, min/avg/max/std {0}/{1}/{2}/{3:F2}",
                                pixelMin, pixelAvg, pixelMax, pixelSig);
                    }

                    // The reference is cut to the current frame and binning before correcting. Any
                    // error aborts with the error name as the message.
                    var res = this.blackReference.SetCorrectionFrame(cameraFrame.Int32Rect(), binX, binY);

                    if (res != BlackReferenceError.Success)
                    {
                        throw new Exception(res.ToString());
                    }

                    // With linear gain enabled, the correction also uses the current gain.
                    // Otherwise only the exposure time is used.
                    if (parameters.HasLinearGain && parameters.IsLinearGainEnabled)
                    {
                        res = this.blackReference.CorrectImage(image, parameters.ExposureTime, parameters.LinearGain);
                    }
                    else
                    {
                        res = this.blackReference.CorrectImage(image, parameters.ExposureTime);
                    }

                    if (res != BlackReferenceError.Success)
                    {
                        throw new Exception(res.ToString());
                    }

                    if (isDebugBlackImages)
                    {
                        image.GetStatistics(ref pixelMin, ref pixelMax, ref pixelAvg, ref pixelSig);
                        log.InfoFormat("PerformImagePostProcessing - after black reference correction, min/avg/max/std {0}/{1}/{2}/{3:F2}",
                                pixelMin, pixelAvg, pixelMax, pixelSig);
                    }
                }

                if (!this.IsTaskActive())
                {
                    throw new CameraOperationAbortedException();
                }

                // Shading needs the feature enabled, the parameter present, enabled and on, and a
                // loaded, valid current reference. Unlike black correction, it is not skipped for
                // live frames.
                bool doPerformShading = this.shadingImplementationEnabled;
                doPerformShading = doPerformShading && parameters.HasShadingReference &&
                                        parameters.IsShadingReferenceEnabled && parameters.ShadingReference;
                doPerformShading = doPerformShading && this.shadingReference.HasShadingFile &&
                                    this.shadingReference.IsValid;
                if (doPerformShading)
                {
                    if (isDebugShadingReference)
                    {
                        // The before-statistics are skipped when black correction already logged
                        // after-statistics for the same image.
                        if (!doPerformBlack || !isDebugBlackImages)
                        {
                            image.GetStatistics(ref pixelMin, ref pixelMax, ref pixelAvg, ref pixelSig);
                            log.InfoFormat("PerformImagePostProcessing - before shading correction, min/avg/max/std {0}/{1}/{2}/{3:F2}",
                                pixelMin, pixelAvg, pixelMax, pixelSig);
                        }
                    }

                    // The bias is refreshed from the current parameters right before correcting.
                    if (parameters.HasColorMode && parameters.ColorMode == CameraParameterCollection.RGBColorMode)
                    {
                        ushort red = 0, green = 0, blue = 0;
                        this.GetCameraBias(parameters, ref red, ref green, ref blue);
                        this.shadingReference.SetBias(red, green, blue);
                    }
                    else
                    {
                        ushort gray = 0;
                        this.GetCameraBias(parameters, ref gray);
                        this.shadingReference.SetBias(gray);
                    }

                    Primitives.ShadingReferenceError res = default(Primitives.ShadingReferenceError);
                    // Setting the frame and correcting happen under the reference's lock, so
                    // AddShadingReference or ClearShadingReferences cannot dispose its images in
                    // between.
                    lock (this.shadingReference)
                    {
                        res = this.shadingReference.SetCorrectionFrame(cameraFrame.Int32Rect(), binX, binY);
                        if (res == Primitives.ShadingReferenceError.Success)
                        {
                            res = this.shadingReference.CorrectImage(image);
                        }
                    }

                    if (res != Primitives.ShadingReferenceError.Success)
                    {
                        throw new Exception(res.ToString());
                    }

                    if (isDebugShadingReference)
                    {
                        image.GetStatistics(ref pixelMin, ref pixelMax, ref pixelAvg, ref pixelSig);
                        log.InfoFormat("PerformImagePostProcessing - after shading reference correction, min/avg/max/std {0}/{1}/{2}/{3:F2}",
                                pixelMin, pixelAvg, pixelMax, pixelSig);
                    }
                }

                if (!this.IsTaskActive())
                {
                    throw new CameraOperationAbortedException();
                }

                // The noise filter follows the same rule as black correction, with debug bit 2
                // enabling it in live.
                bool doPerformNoiseFilter = parameters.HasNoiseFilter && parameters.IsNoiseFilterEnabled &&
                    parameters.NoiseFilter;
                if (doPerformNoiseFilter)
                {
                    if (forLive)
                    {
                        doPerformNoiseFilter = isDebugNoiseFilter;
                    }
                }

                if (doPerformNoiseFilter)
                {
                    this.removeNoise.Threshold = parameters.NoiseFilterThreshold;
                    this.removeNoise.Input = image.Image2d;
                    this.removeNoise.Execute();
                    string description = "Applied noise filter";
                    image.AddToHistory(description);
                }

                if (!this.IsTaskActive())
                {
                    throw new CameraOperationAbortedException();
                }

                // Live images use LiveValidBits. This value drives the unsharp mask and the
                // mapping table below.
                int validBits = forLive ? parameters.LiveValidBits : parameters.ValidBits;
                bool doPerformUnsharp = parameters.HasUnsharpMask && parameters.IsUnsharpMaskEnabled &&
                    parameters.UnsharpMask;
                // The unsharp mask follows the same rule, with debug bit 4 enabling it in live. It
                // works in place on the image buffer.
                if (doPerformUnsharp)
                {
                    if (forLive)
                    {
                        doPerformUnsharp = isDebugUnsharpMask;
                    }
                }

                if (doPerformUnsharp)
                {
                    this.unsharpMask.State = parameters.UnsharpMaskState;
                    this.unsharpMask.ValidBits = validBits;
                    this.unsharpMask.Input = image.Image2d;
                    this.unsharpMask.Output = image.Image2d;
                    this.unsharpMask.PerformInPlace = true;
                    this.unsharpMask.Execute();
                    string description = "Applied unsharp mask function";
                    image.AddToHistory(description);
                }

                if (!this.IsTaskActive())
                {
                    throw new CameraOperationAbortedException();
                }

                // The table is reset on every call so settings from the previous image do not leak
                // in. Missing or disabled brightness, contrast or gamma keep their reset values.
                this.postProcessingLUT.Reset();
                if (parameters.HasBrightness && parameters.IsBrightnessEnabled)
                {
                    this.postProcessingLUT.Brightness = parameters.Brightness;
                }

                if (parameters.HasContrast && parameters.IsContrastEnabled)
                {
                    this.postProcessingLUT.Contrast = parameters.Contrast;
                }

                if (parameters.HasGamma && parameters.IsGammaEnabled)
                {
                    this.postProcessingLUT.Gamma = parameters.Gamma;
                }

                this.postProcessingLUT.Gain = gain;
                // Pixel bias and offset are both the camera bias, so the table maps relative to
                // the sensor's dark level.
                this.postProcessingLUT.PixelBias = this.postProcessingLUT.Offset = this.GetBias(parameters);
                if (this.postProcessingLUT.UseTable())
                {
                    // Pixel types the table does not support, or more than 16 valid bits, skip the
                    // table with warnings and no history entry. A 12-bit Gray16 image instead gets
                    // a table sized for 12 bits.
                    if (!this.postProcessingLUT.SupportsInputPixelType(image.PixelType) || validBits > 16)
                    {
                        log.WarnFormat("{0}.PerformRawImagePostProcessing - could not apply mapping table to {1} image with {2} bpp",
                            this.UniqueName, image.PixelType.ToString(), validBits);
                        string description = string.Format("Mapping table (B={0} C={1} G={2} GAIN={3} BIAS={4}",
                           this.postProcessingLUT.Brightness,
                            this.postProcessingLUT.Contrast,
                            this.postProcessingLUT.Gamma,
                            this.postProcessingLUT.Gain,
                            this.postProcessingLUT.PixelBias);
                        log.WarnFormat("{0}.PerformRawImagePostProcessing - {1}", this.UniqueName, description);
                    }
                    else
                    {
                        this.postProcessingLUT.PixelBitDepth = validBits;
                        image.ApplyMappingTable(this.postProcessingLUT.Table);
                        string description = string.Format("Applied mapping table (B={0} C={1} G={2} GAIN={3} BIAS={4}",
                            this.postProcessingLUT.Brightness,
                            this.postProcessingLUT.Contrast,
                            this.postProcessingLUT.Gamma,
                            this.postProcessingLUT.Gain,
                            this.postProcessingLUT.PixelBias);
                        image.AddToHistory(description);
                    }
                }

                if (!this.IsTaskActive())
                {
                    throw new CameraOperationAbortedException();
                }
            }
        }

        /// <summary>
        /// Performs additional postprocessing for raw images as implemented by
        /// Zenlelio.Micro.Cameras.BasicCamera. This includes image orientation and dual camera
        /// calibration, either through the post processing graph or directly.
        /// </summary>
        /// <param name="image">image on which to perform the postprocessing</param>
        /// <param name="parameters">camera parameters</param>
        /// <param name="gain">gain factor</param>
        /// <param name="forLive">indicates that the raw image is from live mode, in which
        /// case the image quality, LUT etc. is more important than component handling</param>
        protected virtual void FinishRawImagePostProcessing(CameraImageStream image, CameraParameterCollection parameters, double gain, bool forLive)
        {
            // Graph path: configure the post graph, queue the image and wait. Otherwise
            // orientation and dual calibration run inline.
            if (this.postProcessingGraph != null)
            {
                ManualResetEvent finishedEvent = null;
                foreach (IProcessingFilter filter in this.postProcessingGraph.Filters)
                {
                    // The orientation filter gets the target orientation for this image.
                    if (filter.Name == "OrientationFilter")
                    {
                        ((RawOrientationFilter)filter).ImageOrientation = parameters.ImageOrientation;
                    }
                    else if (filter.Name == "DualCameraFilter")
                    {
                        DualCameraCalibration usedDocument = null;

                        lock (this.dualCameraCalibrationDictionary)
                        {
                            // The dual camera filter runs only when a loaded document resolves
                            // from the parameters, using the same condition as the direct path.
                            if (parameters.HasDualCameraCalibration &&
                                parameters.DualCameraCalibration &&
                                parameters.HasDualCameraCalibrationId &&
                                this.dualCameraCalibrationDictionary.ContainsKey(parameters.DualCameraCalibrationId))
                            {
                                usedDocument = this.dualCameraCalibrationDictionary[parameters.DualCameraCalibrationId];
                            }
                        }

                        filter.IsActive = !(usedDocument == null);
                    }

                    if (filter.Name == "EventSink")
                    {
                        finishedEvent = ((EventFilterSink)filter).FinishedEvent;
                    }
                }

                // The wait needs the EventSink's event. A graph without one fails before the image
                // is queued.
                if (finishedEvent == null)
                {
                    throw new Exception("No finished event");
                }

                // Reset before queuing, so a signal left from the previous image cannot end this
                // wait.
                finishedEvent.Reset();
                {
                    CameraProcessingItem pitem = new CameraProcessingItem(image);
                    this.postProcessingGraph.AddProcessingItem(pitem);

                    bool isTaskCancelled = false;
                    bool isFinished = false;
                    do
                    {
                        isTaskCancelled = !this.IsTaskActive();
                        isFinished = finishedEvent.WaitOne(GraphStopDelay);
                    }
                    while (!isFinished && !isTaskCancelled);

                    // On cancellation an unfinished graph is stopped and restarted so it is
                    // running for the next image. The operation then aborts.
                    if (isTaskCancelled)
                    {
                        if (!isFinished)
                        {
                            log.Warn("FinishRawImagePostProcessing(): graph was not finished after task was stopped!");
                            this.postProcessingGraph.PrepareStop();
                            this.postProcessingGraph.Stop(true);
                            Thread.Sleep(GraphStopDelay);
                            this.postProcessingGraph.PrepareStart();
                            this.postProcessingGraph.Start();
                        }

                        throw new CameraOperationAbortedException();
                    }
                }
            }
            else
            {
                // Inline path: the orientation is realized first, so dual calibration sees the
                // image in its final orientation.
                image.RealizeOrientation(parameters.ImageOrientation);
                this.PerformDualCameraImagePostProcessing(image, parameters, gain, forLive);
            }
        }

        /// <summary>Performs the raw image post processing followed by the finishing post processing.</summary>
        /// <param name="image">image on which to perform the postprocessing</param>
        /// <param name="parameters">camera parameters</param>
        /// <param name="gain">gain factor</param>
        /// <param name="forLive">indicates that the raw image is from live mode, in which
        /// case the image quality, LUT etc. is more important than component handling</param>
        protected virtual void PerformImagePostProcessing(CameraImageStream image, CameraParameterCollection parameters, double gain, bool forLive)
        {
            // Raw corrections run first and orientation/dual calibration second. GetHDRImage calls
            // the two halves separately so that it can merge frames in between.
            this.PerformRawImagePostProcessing(image, parameters, gain, forLive);
            this.FinishRawImagePostProcessing(image, parameters, gain, forLive);
        }

        /// <summary>Performs a continuous acquisition.</summary>
        /// <param name="parameters">Camera parameters collection used for acquisition.</param>
        /// <exception cref="System.NotImplementedException">Use of unknown/unsupported
        /// acquisiton mode.</exception>
        protected override void PerformContinuousAcquisition(CameraParameterCollection parameters)
        {
            // Only Normal continuous mode is implemented here. Other modes throw.
            if (parameters.ContinuousAcquisitionMode != (int)ContinuousMode.Normal)
            {
                throw new NotImplementedException(
                    string.Format("{0} does not support continuous mode {1}", this.UniqueName, parameters.ContinuousAcquisitionMode));
            }

            // The run counts as triggered with either an event trigger name or the software
            // trigger.
            var isEventTrigger = parameters.HasContinuousAcquisitionTriggerEventName &&
                                 parameters.ContinuousAcquisitionTriggerEventName != string.Empty;
            var isSoftwareTrigger = parameters.HasTrigger && parameters.Trigger;
            var isTrigger = isEventTrigger || isSoftwareTrigger;

            // Triggered runs force Normal snap mode on the caller's parameters. It is restored
            // after the loop, or in the catch before rethrowing.
            int oldSnapMode = 0;
            if (isTrigger)
            {
                oldSnapMode = parameters.SnapMode;
                parameters.SnapMode = (int)SnapMode.Normal;
            }

            CameraParameterCollection parametersContinuous = parameters.Clone();
            int currentShading = 0;
            // More than one shading identifier makes each delivered image switch to the next
            // reference.
            bool useMultipleShadingReferences = parametersContinuous.ShadingReferenceIds.Length > 1;

            double[] exposureTimesToUse;

            // An empty exposure list falls back to the single ExposureTime. Cameras without
            // exposure time use a placeholder of 20 that is never written, because HasExposureTime
            // is false.
            if (parametersContinuous.HasExposureTime)
            {
                exposureTimesToUse = parametersContinuous.ExposureTimes;
                if (exposureTimesToUse.Length == 0)
                {
                    log.Error(this.UniqueName + ".PerformContinuousAcquisition - no exposure times");
                    exposureTimesToUse = new double[] { parametersContinuous.ExposureTime };
                }
            }
            else
            {
                exposureTimesToUse = new double[] { 20 };
            }

            int countExposureTimes = exposureTimesToUse.Length;

            // A count mismatch is only logged. Both cycles then run with their own periods: two
            // exposures and three shading identifiers repeat together every six images.
            if (countExposureTimes != parametersContinuous.ShadingReferenceIds.Length)
            {
                log.ErrorFormat(this.UniqueName + ".PerformContinuousAcquisition - exposure time count {0} != shading count {1}",
                    countExposureTimes, parametersContinuous.ShadingReferenceIds.Length);
            }

            int currentExposure = 0;
            // -1 forces PrepareForAcquisition before the first image.
            double previousExposureTime = -1;


            // Null contexts give a single slot, which matters only when dual camera wrapping is
            // on.
            this.PrepareDelivery(null, parametersContinuous);

            int imageIndex = 0;
            while (this.IsTaskActive())
            {
                double newExposureTime = exposureTimesToUse[currentExposure];
                // PrepareForAcquisition runs only when the exposure actually changes, by more than
                // 1e-6 ms, so a single-exposure run prepares once.
                if (Math.Abs(previousExposureTime - newExposureTime) > 1E-6)
                {
                    previousExposureTime = newExposureTime;
                    // only use ExposureTime here: this is not a position and must not be scaled
                    if (parametersContinuous.HasExposureTime)
                    {
                        parametersContinuous.ExposureTime = newExposureTime;
                    }

                    this.PrepareForAcquisition(parametersContinuous, false);
                }

                // Cycles through the list. With three exposures the order is 0, 1, 2, 0.
                currentExposure = (currentExposure + 1) % countExposureTimes;

                // Every pass creates a new image. It is delivered on success and disposed on any
                // exception.
                CameraImageStream image = this.PrepareImage();
                this.InitializeCameraStream(image, parametersContinuous, false);

                try
                {
                    this.IndicateCameraReadyCondition();

                    // A false result from the trigger wait ends the run normally.
                    if (!this.WaitForSoftwareTrigger())
                    {
                        this.DisposeImage(image);
                        break;
                    }

                    this.GetSnapImageCore(image, parametersContinuous);
                    image.DataState = CameraImageState.Acquired;
                    this.PerformImagePostProcessing(
                        image,
                        parametersContinuous,
                        1.0,
                        false);
                    this.InitializeCameraImageMetadata(
                        image,
                        parametersContinuous,
                        false);

                    // Raise camera event with EventArgs.
                    CameraParameterCollection breakdownCameraParameterCollection = new CameraParameterCollection();
                    breakdownCameraParameterCollection.AddParameter("ImageIndex", PropertyConverter.GetInvariantStringFromInt32(imageIndex));
                    this.RaiseCameraEvent(null, "ContinuousImageAcquired", breakdownCameraParameterCollection);

                    // After delivery the next shading reference is selected, so the following
                    // image's post-processing uses it.
                    this.DeliverImage(image);
                    if (useMultipleShadingReferences)
                    {
                        currentShading = (currentShading + 1) % parametersContinuous.ShadingReferenceIds.Length;
                        this.UseShadingReference(parametersContinuous.ShadingReferenceIds[currentShading]);
                    }
                }
                catch
                {
                    // The undelivered image is disposed and the snap mode restored before the
                    // exception is rethrown.
                    this.DisposeImage(image);
                    if (isTrigger)
                    {
                        parameters.SnapMode = oldSnapMode;
                    }

                    throw;
                }
            }

            if (isTrigger)
            {
                parameters.SnapMode = oldSnapMode;
            }
        }

        /// <summary>
        /// Gets the pixel type for the camera, so that the set of valid bits
        /// may be saved in the device pixel format.
        /// </summary>
        /// <param name="parameters">camera parameters</param>
        /// <param name="forLive">indicates that the raw image is from live mode</param>
        protected PixelType GetPixelType(CameraParameterCollection parameters, bool forLive)
        {
            // Pixel type follows colour mode and valid bits. For example, 12-bit RGB gives
            // RGBFloat, 8-bit RGB gives RGB24, 12-bit gray gives Gray16, and 8-bit gray gives
            // Gray8.
            int validBits = forLive ? parameters.LiveValidBits : parameters.ValidBits;
            bool useRGB = parameters.HasColorMode && parameters.ColorMode == CameraParameterCollection.RGBColorMode;
            if (useRGB)
            {
                if (validBits > 8)
                {
                    return PixelType.Bgr96Float;
                }
                else
                {
                    return PixelType.Bgr24;
                }
            }
            else
            {
                if (validBits > 8)
                {
                    return PixelType.Gray16;
                }
                else
                {
                    return PixelType.Gray8;
                }
            }
        }

        /// <summary>
        /// Called for snap modes that are not recognized. Logs an error and falls back to a
        /// normal auto exposure snap.<br/>
        /// Override this method only if you really need to get an image by an
        /// additional snap mode.
        /// </summary>
        /// <param name="image">camera image</param>
        /// <param name="parameters">camera parameters</param>
        /// <returns>True when successful.</returns>
        protected virtual bool GetSnapModeImage(
            Zenlelio.Micro.Cameras.Primitives.CameraImageStream image,
            CameraParameterCollection parameters)
        {
            // Unknown modes are logged and then served as a normal auto exposure snap.
            log.ErrorFormat("{0}.GetSnapModeImage - snap mode {1} not supported",
                this.UniqueName, parameters.SnapMode);
            return this.GetAutoExposureImage(image, parameters, false);
        }

        /// <summary>Obtains an overview image. The base implementation performs a normal
        /// auto exposure snap.</summary>
        /// <param name="image">camera image to be acquired</param>
        /// <param name="parameters">camera parameters</param>
        protected virtual bool GetOverviewImage(CameraImageStream image, CameraParameterCollection parameters)
        {
            return this.GetAutoExposureImage(image, parameters, false);
        }

        /// <summary>Obtains a test mode image. The base implementation performs a normal
        /// auto exposure snap.</summary>
        /// <param name="image">camera image to be acquired</param>
        /// <param name="parameters">camera parameters</param>
        protected virtual bool GetTestImage(CameraImageStream image, CameraParameterCollection parameters)
        {
            return this.GetAutoExposureImage(image, parameters, false);
        }

        /// <summary>Executes an average mode image snap.</summary>
        /// <param name="image">camera image to be acquired</param>
        /// <param name="parameters">camera parameters</param>
        protected virtual bool GetAverageImage(CameraImageStream image, CameraParameterCollection parameters)
        {
            StopwatchTracer debugTime = new StopwatchTracer();

            // Works on a clone. Only the final exposure time is written back to the caller.
            CameraParameterCollection parametersAverage = parameters.Clone();
            this.SetCameraValues(parametersAverage, false);

            this.InitializeCameraStream(image, parametersAverage, false);

            // Three images by default, and at least one when ImageCount is set.
            int repetitions = 3;
            if (parametersAverage.HasImageCount)
            {
                repetitions = Math.Max(parametersAverage.ImageCount, 1);
            }

            if (Log4NetWrapperBase.IsFullLoggingLevelEnabled)
            {
                log.InfoFormat("{0}.GetAverageImage - average snap acquiring {1} images",
                    this.UniqueName, repetitions);
            }

            // rough estimate including a snap overhead for every image
            int estimatedTime = (int)(repetitions * (parametersAverage.ExposureTime + 50.0));

            // Progress estimate of (exposure + 50 ms) per image. Four images at 100 ms give 600.
            this.SetProgress(estimatedTime);
            using (CameraImageData imageHandle = image.DataHandle)
            {
                if (repetitions > 1)
                {
                    // The accumulator is initialised with ReplaceBy, each snap is added, and the
                    // sum is divided by the count. Frames of value 100, 102, 98 and 100 average to
                    // 100.
                    Math2d math2d = new Math2d();
                    math2d.Input = image.Image2d;
                    math2d.Operation = Math2dOperation.ReplaceBy;
                    math2d.Execute();

                    math2d.Operation = Math2dOperation.Add;
                    for (int i = 0; i < repetitions; i++)
                    {
                        if (!this.IsTaskActive())
                        {
                            throw new CameraOperationAbortedException();
                        }

                        if (i == 0)
                        {
                            // The first frame comes from GetAutoExposureImage, which also sets the
                            // clone's ExposureTime used by the remaining raw snaps.
                            this.GetAutoExposureImage(image, parametersAverage, false);
                        }
                        else
                        {
                            this.GetSnapImageCore(image, parametersAverage);
                        }

                        math2d.Execute();
                    }

                    math2d.OperandUnsigned32 = (uint)repetitions;
                    math2d.Operation = Math2dOperation.Divide;
                    math2d.Execute();
                    image.AddToHistory(string.Format("Averaged {0} images", repetitions));
                }
                else
                {
                    // A single image is just one prepared snap with no averaging.
                    this.PrepareForAcquisition(parametersAverage, false);
                    this.GetSnapImageCore(image, parametersAverage);
                }
            }

            image.DataState = CameraImageState.Acquired;

            this.PerformImagePostProcessing(
                image,
                parametersAverage,
                1.0,
                false);

            this.InitializeCameraImageMetadata(
                image,
                parametersAverage,
                false);
            // The caller receives the exposure that auto exposure settled on for the first frame.
            parameters.ExposureTime = parametersAverage.ExposureTime;
            return true;
        }

        /// <summary>Executes an external mode image snap.</summary>
        /// <param name="image">camera image to be acquired</param>
        /// <param name="parameters">camera parameters</param>
        protected virtual bool GetExternalImage(CameraImageStream image, CameraParameterCollection parameters)
        {
            // Without an external grabber, this is a normal auto exposure snap.
            if (this.ExternalSnapDelegate == null)
            {
                return this.GetAutoExposureImage(image, parameters, false);
            }

            if (Log4NetWrapperBase.IsFullLoggingLevelEnabled)
            {
                log.InfoFormat("{0}.GetExternalImage - external snap delegate active",
                    this.UniqueName);
            }

            StopwatchTracer debugTime = new StopwatchTracer();

            CameraParameterCollection parametersExternal = parameters.Clone();
            // The delegate may clear DoPostProcessing to skip post-processing. Metadata is written
            // either way.
            parametersExternal.HasDoPostProcessing = true;
            parametersExternal.DoPostProcessing = true;
            // Snap mode is hidden on the clone before validation, so the clone is validated
            // without snap mode rules.
            parametersExternal.HasSnapMode = false;

            this.ValidateParameters(parametersExternal);
            this.SetCameraValues(parametersExternal, false);

            this.InitializeCameraStream(image, parametersExternal, false);
            this.PrepareForAcquisition(parametersExternal, false);
            this.ExternalSnapDelegate(
                this,
                image,
                parametersExternal);

            if (parametersExternal.DoPostProcessing)
            {
                image.DataState = CameraImageState.Acquired;

                this.PerformImagePostProcessing(
                    image,
                    parametersExternal,
                    1.0,
                    false);
            }

            this.InitializeCameraImageMetadata(
                image,
                parametersExternal,
                false);
            return true;
        }

        /// <summary>Executes an image snap using the image processing graph.</summary>
        /// <param name="image">camera image to be acquired</param>
        /// <param name="parameters">camera parameters</param>
        protected virtual bool GetGraphImage(CameraImageStream image, CameraParameterCollection parameters)
        {
            // Without a snap graph, this is a normal auto exposure snap.
            if (this.SnapProcessingGraph == null)
            {
                return GetAutoExposureImage(image, parameters, false);
            }

            if (Log4NetWrapperBase.IsFullLoggingLevelEnabled)
            {
                log.InfoFormat("{0}.GetGraphImage - snap with processing graph",
                    this.UniqueName);
            }

            StopwatchTracer debugTime = new StopwatchTracer();

            CameraParameterCollection parametersGraph = parameters.Clone();

            this.SetCameraValues(parametersGraph, false);

            this.InitializeCameraStream(image, parametersGraph, false);
            // The finished event is reset and the graph started before the first frame is queued.
            this.SnapFinishedEvent.Reset();
            this.SnapProcessingGraph.PrepareStart();
            this.SnapProcessingGraph.Start();

            // Frames are acquired and queued until the graph signals finished. Cancellation stops
            // the graph, waits GraphStopDelay and aborts.
            do
            {
                if (!this.IsTaskActive())
                {
                    this.SnapProcessingGraph.PrepareStop();
                    this.SnapProcessingGraph.Stop(true);
                    Thread.Sleep(GraphStopDelay);
                    throw new CameraOperationAbortedException();
                }

                this.PrepareForAcquisition(parametersGraph, false);
                this.GetSnapImageCore(image, parametersGraph);
                CameraProcessingItem pitem = new CameraProcessingItem(image);
                this.SnapProcessingGraph.AddProcessingItem(pitem);
            }
            while (!this.SnapFinishedEvent.WaitOne(GraphStopDelay));

            image.DataState = CameraImageState.Acquired;

            this.PerformImagePostProcessing(
                image,
                parametersGraph,
                1.0,
                false);

            this.InitializeCameraImageMetadata(
                image,
                parametersGraph,
                false);
            return true;
        }

        /// <summary>Executes a hdr mode image snap.</summary>
        /// <param name="image">camera image to be acquired</param>
        /// <param name="parameters">camera parameters</param>
        protected virtual bool GetHDRImage(CameraImageStream image, CameraParameterCollection parameters)
        {
            StopwatchTracer debugTime = new StopwatchTracer();

            CameraParameterCollection parametersHdr = parameters.Clone();
            // Validated once with snap mode rules, and again after snap mode is hidden below.
            this.ValidateParameters(parametersHdr);
            this.InitializeCameraStream(image, parametersHdr, false);

            // Three images by default, and at least two, because exposureDelta divides by
            // repetitions - 1.
            int repetitions = 3;
            if (parametersHdr.HasImageCount)
            {
                repetitions = Math.Max(parametersHdr.ImageCount, 2);
            }

            if (Log4NetWrapperBase.IsFullLoggingLevelEnabled)
            {
                log.InfoFormat("{0}.GetAverageImage - HDR snap acquiring {1} images",
                    this.UniqueName, repetitions);
            }

            parametersHdr.HasSnapMode = false;
            this.ValidateParameters(parametersHdr);

            // Dynamic range in bits, default 2 and at least 1.
            int hdrDynamicRange = 2;
            if (parametersHdr.HasHDRBits)
            {
                hdrDynamicRange = Math.Max(parametersHdr.HDRBits, 1);
            }

            double exposureTime = parametersHdr.ExposureTime;
            // The exposure must be positive, since every frame's exposure is a multiple of it.
            if (exposureTime <= 0)
            {
                string description = string.Format("Illegal exposure time {0}",
                    exposureTime);
                throw new ArgumentException(description);
            }

            // Exponent step between frames. Two bits over three repetitions gives 1. Counting the
            // extra half-exposure frame, the loop below takes repetitions + 1 frames with factors
            // 0.5, 1, 2 and 4.
            double exposureDelta = (double)hdrDynamicRange / (repetitions - 1);

            double overheadAcquisition = 100.0;

            // estimated time: half exposure image plus all scaled exposures, each with acquisition overhead
            double sumShiftScaled = exposureTime * 0.5 + overheadAcquisition;
            // Sums a progress estimate, and expFactor ends as the longest exposure. For a base of
            // 10 ms with 2 bits and 3 repetitions: 105 + 110 + 120 + 140 = 475 ms, and expFactor =
            // 40 ms.
            double expFactor = 0;
            for (int index = 0; index < repetitions; index++)
            {
                expFactor = exposureTime * Math.Pow(2, index * exposureDelta);
                sumShiftScaled += expFactor + overheadAcquisition;
            }

            this.SetProgress((int)sumShiftScaled);
            using (CameraImageData imageHandle = image.DataHandle)
            {
                // Frames are acquired into a separate buffer and merged into image.
                CameraImageStream buffer = new CameraImageStream();
                buffer.Initialize(image.Width, image.Height, parametersHdr.CameraPixelType);
                using (CameraImageData bufferHandle = buffer.DataHandle)
                {
                    Math2d math2d = new Math2d();
                    math2d.Input = buffer.Image2d;
                    ushort red, green, blue, gray;
                    // The merge bias follows the buffer's component count: per-channel bias for
                    // three components, gray bias otherwise.
                    if (buffer.Image2d.PixelType.GetComponentCount() == 3)
                    {
                        red = 0;
                        green = 0;
                        blue = 0;
                        this.GetCameraBias(parametersHdr, ref red, ref green, ref blue);
                        math2d.SetBias(red, green, blue);
                        if (Log4NetWrapperBase.IsFullLoggingLevelEnabled)
                        {
                            log.InfoFormat("{0}.GetHDRImage - color bias r={1}, g={2}, b={3}",
                                this.UniqueName, red, green, blue);
                        }
                    }
                    else
                    {
                        gray = 0;
                        this.GetCameraBias(parametersHdr, ref gray);
                        math2d.SetBias(gray);
                        if (Log4NetWrapperBase.IsFullLoggingLevelEnabled)
                        {
                            log.InfoFormat("{0}.GetHDRImage - gray bias {1}", this.UniqueName, gray);
                        }
                    }

                    // Pixels above 95% of the maximum are treated as saturated by the merge. A
                    // 4095 maximum gives 3890.
                    math2d.MaxPixelValue = (uint)(this.GetMaximumPixelValue(parametersHdr, false) * 0.95);
                    if (Log4NetWrapperBase.IsFullLoggingLevelEnabled)
                    {
                        log.InfoFormat("{0}.GetHDRImage - valid pixel maximum {1}",
                            this.UniqueName, math2d.MaxPixelValue);
                    }

                    // With auto exposure, a measurement snap into the buffer replaces the base
                    // exposure time.
                    if (parameters.HasAutoExposure && parameters.AutoExposure && this.autoSnapEnabled)
                    {
                        this.GetAutoExposureImage(buffer, parametersHdr, false);
                        exposureTime = parametersHdr.ExposureTime;
                        expFactor = exposureTime * Math.Pow(2, (repetitions - 1) * exposureDelta);
                    }

                    if (Log4NetWrapperBase.IsFullLoggingLevelEnabled)
                    {
                        log.InfoFormat("{0}.GetHDRImage - base exposure time {1}",
                            this.UniqueName, exposureTime);
                    }

                    for (int i = 0; i <= repetitions; i++)
                    {
                        if (!this.IsTaskActive())
                        {
                            throw new CameraOperationAbortedException();
                        }

                        // The first frame uses half the base exposure, and later frames use
                        // 2^((i-1)·delta) times it.
                        double f = i == 0 ? 0.5 : Math.Pow(2.0, (i - 1) * exposureDelta);

                        // first acquisition uses half of the base exposure time
                        parametersHdr.ExposureTime = exposureTime * f;
                        if (Log4NetWrapperBase.IsFullLoggingLevelEnabled)
                        {
                            log.InfoFormat("{0}.GetHDRImage - acquiring image {1} using exposure time {2:F2}ms",
                                this.UniqueName, i, parametersHdr.ExposureTime);
                        }

                        this.PrepareForAcquisition(parametersHdr, false);
                        this.GetSnapImageCore(buffer, parametersHdr);
                        image.AcquisitionTime = buffer.AcquisitionTime;
                        buffer.DataState = CameraImageState.Acquired;
                        // Only raw corrections are applied per frame. Orientation and dual
                        // calibration run once, after merging.
                        this.PerformRawImagePostProcessing(buffer, parametersHdr, 1.0, false);
                        // Each frame is scaled to the longest exposure. With 40 ms as the longest,
                        // frames at 5, 10, 20 and 40 ms get factors 8, 4, 2 and 1.
                        math2d.OperandScale = expFactor / parametersHdr.ExposureTime;
                        // The first frame replaces the accumulator and the rest are added, with
                        // saturated pixels handled as set by MaxPixelValue.
                        math2d.Operation = i == 0 ? Math2dOperation.ReplaceByScaled : Math2dOperation.AddScaled;
                        math2d.Execute();
                        if (Log4NetWrapperBase.IsFullLoggingLevelEnabled)
                        {
                            log.InfoFormat("{0}.GetHDRImage - HDR scaling factor {1:F2}",
                                this.UniqueName, math2d.OperandScale);
                        }
                    }

                    // The accumulated sum is divided by repetitions with bias handling and written
                    // into image.
                    math2d.Input = image.Image2d;
                    math2d.OperandUnsigned32 = (uint)repetitions;
                    math2d.Operation = Math2dOperation.DivideWithBias;
                    math2d.Execute();
                    string description = string.Format("HDR acquisition {0} images, {1} bits",
                        repetitions + 1, hdrDynamicRange);
                    image.AddToHistory(description);
                }
            }

            // Valid bits come from the caller's parameters for the merged result.
            image.ValidBits = parameters.ValidBits;
            this.FinishRawImagePostProcessing(image, parametersHdr, 1.0, false);
            this.InitializeCameraImageMetadata(
                image,
                parametersHdr,
                false);
            // The caller receives the base exposure, including any change made by auto exposure.
            parameters.ExposureTime = exposureTime;
            if (Log4NetWrapperBase.IsFullLoggingLevelEnabled)
            {
                log.DebugFormat(this.UniqueName + ".GetHDRImage: snap time {0} ms", debugTime.ElapsedMilliseconds);
            }

            return true;
        }

        /// <summary>Executes a scan image snap. Only valid if <see cref="BasicCamera.GetScanImage"/> is overridden by a derived class.</summary>
        /// <param name="parameters">camera parameters</param>
        protected virtual void GetScanImage(CameraParameterCollection parameters)
        {
        }

        /// <summary>Executes an image snap. In scan snap mode <see cref="GetScanImage"/> is called,
        /// otherwise the base implementation is used.
        /// </summary>
        /// <param name="parameters">The parameter collection.</param>
        protected override void GetSnapImage(CameraParameterCollection parameters)
        {
            // Scan snaps go to GetScanImage with the parameters only. Everything else uses the
            // base flow.
            if (parameters.HasSnapMode && parameters.SnapMode == (int)SnapMode.Scan)
            {
                this.GetScanImage(parameters);
            }
            else
            {
                base.GetSnapImage(parameters);
            }
        }

        /// <summary>Executes an image snap using appropriate camera settings to get a snap image.</summary>
        /// <param name="image">camera image to be acquired</param>
        /// <param name="parameters">camera parameters</param>
        protected override bool GetSnapImage(CameraImageStream image, CameraParameterCollection parameters)
        {
            // An installed external snap delegate takes priority over every snap mode.
            if (this.ExternalSnapDelegate != null)
            {
                return this.GetExternalImage(image, parameters);
            }

            int savedSnapMode = 0;
            // Triggered snaps force snap mode 0. The finally block restores the saved mode even
            // when acquisition throws.
            bool isTriggered = parameters.HasSnapMode && parameters.HasTrigger && parameters.Trigger;
            if (isTriggered)
            {
                savedSnapMode = parameters.SnapMode;
                parameters.SnapMode = 0;
            }

            bool isSnapDone = false;

            try
            {
                if (parameters.HasSnapMode)
                {
                    // Each mode has a virtual handler. Unknown values go to GetSnapModeImage,
                    // which falls back to a normal snap.
                    switch (parameters.SnapMode)
                    {
                        case (int)SnapMode.Normal:
                            isSnapDone = this.GetAutoExposureImage(image, parameters, false);
                            break;

                        case (int)SnapMode.Average:
                            isSnapDone = this.GetAverageImage(image, parameters);
                            break;

                        case (int)SnapMode.HDR:
                            isSnapDone = this.GetHDRImage(image, parameters);
                            break;

                        case (int)SnapMode.Graph:
                            isSnapDone = this.GetGraphImage(image, parameters);
                            break;

                        case (int)SnapMode.Live:
                            isSnapDone = this.GetLiveSnapImage(image, parameters);
                            break;

                        case (int)SnapMode.Overview:
                            isSnapDone = this.GetOverviewImage(image, parameters);
                            break;

                        case (int)SnapMode.Test:
                            isSnapDone = this.GetTestImage(image, parameters);
                            break;

                        default:
                            isSnapDone = this.GetSnapModeImage(image, parameters);
                            break;
                    }
                }
                else
                {
                    // Cameras without a snap mode parameter always take an auto exposure snap.
                    isSnapDone = this.GetAutoExposureImage(image, parameters, false);
                }
            }
            finally
            {
                if (isTriggered)
                {
                    parameters.SnapMode = savedSnapMode;
                }
            }

            return isSnapDone;
        }

        /// <summary>
        /// Gets the Resolution parameter value that is used for auto exposure, if any.
        /// </summary>
        /// <param name="parameters">Collection of parameters.</param>
        /// <returns>Resolution parameter value.</returns>
        protected virtual int GetAutoExposureResolution(CameraParameterCollection parameters)
        {
            // The base implementation keeps the current resolution. Derived cameras may return
            // another one.
            return parameters.Resolution;
        }

        /// <summary>
        /// This method is called when the platform requests to auto calibrate the exposure
        /// time. It runs the auto exposure loop and sets the property <c>ExposureTime</c> of
        /// <c>parameters</c> to the calculated value.
        /// </summary>
        /// <param name="parameters">camera parameters</param>
        protected override void CalculateExposureTime(CameraParameterCollection parameters)
        {
            StopwatchTracer debugTime = new StopwatchTracer();

            // The measurement runs on a clone in Normal snap mode, with the trigger off when
            // automatic trigger control allows it. Only ExposureTime is written back.
            CameraParameterCollection parametersExposure = parameters.Clone();

            if (parametersExposure.HasSnapMode)
            {
                parametersExposure.SnapMode = (int)SnapMode.Normal;
            }

            if (parametersExposure.HasTrigger && parametersExposure.Trigger && parametersExposure.AutomaticTriggerControl)
            {
                parametersExposure.Trigger = false;
            }

            if (parametersExposure.HasResolution)
            {
                parametersExposure.Resolution = this.GetAutoExposureResolution(parametersExposure);
            }

            this.ValidateParameters(parametersExposure);

            // Unlike snaps, the auto exposure state always starts fresh here.
            this.snapAutoExposure = new CameraAutoExposure();
            // Seeded from the requested exposure divided by ExposureAdjust, within the minimum and
            // 500 ms.
            double expTime = parametersExposure.ExposureTime = this.InitializeSnapAutoExposure(parametersExposure);
            parametersExposure.ExposureTime = expTime;

            CameraImageStream autoExposureImage = new CameraImageStream();

            this.InitializeCameraStream(autoExposureImage, parametersExposure, false);
            this.PrepareForAcquisition(parametersExposure, false);

            AutoExposureResult loopresult = this.AutoExposureMeasureLoop(
                parametersExposure,
                autoExposureImage,
                ref expTime);

            // The caller receives the loop result times ExposureAdjust, even when the loop did not
            // succeed.
            parameters.ExposureTime = expTime * this.snapAutoExposure.ExposureAdjust;
            autoExposureImage.Dispose();

            // On failure, LowIntensity distinguishes "too dark even at the limit" from
            // "overexposed even at minimum exposure".
            if (loopresult != AutoExposureResult.Success)
            {
                if (this.snapAutoExposure.LowIntensity)
                {
                    log.Warn("Image intensity too low, exposure time greater than limit");
                }
                else
                {
                    log.Warn("Image intensity too high, exposure"
                        + " with minimum exposure time is overexposed");
                }
            }
        }

        /// <summary>This is the method called when the platform requests to define a black
        /// reference.</summary>
        protected override void DefineBlackReference(CameraParameterCollection parameters)
        {
            // Cameras without a black reference parameter cannot define one.
            if (!parameters.HasBlackReference)
            {
                throw new Exception("HasBlackReference is false");
            }

            StopwatchTracer stopwatch = new StopwatchTracer();

            // Black correction is switched off before acquisition and stays off if the acquisition
            // throws. Afterwards both flags follow the new reference's validity.
            parameters.BlackReference = false;
            parameters.IsBlackReferenceEnabled = false;
            CameraParameterCollection parametersAcquire = parameters.Clone();
            try
            {
                this.AcquireBlackReference(parametersAcquire);
            }
            catch (Exception e)
            {
                log.Error(stopwatch.StopMessage(1,
                    string.Format("{0}.DefineBlackReference - caught and rethrew exception {1}", this.UniqueName, e.Message)));
                throw;
            }

            parameters.BlackReference = this.blackReference.IsValid;
            parameters.IsBlackReferenceEnabled = this.blackReference.IsValid;
            log.DebugFormat(this.UniqueName + ".DefineBlackReference - done in {0} ms", stopwatch.ElapsedMilliseconds);
        }

        /// <summary>This is the method called when the platform requests to define a shading
        /// reference.</summary>
        protected override void DefineShadingReference(CameraParameterCollection parameters)
        {
            // With the built-in shading disabled, the command does nothing.
            if (!this.shadingImplementationEnabled)
            {
                return;
            }

            if (!parameters.HasShadingReference)
            {
                throw new Exception("HasShadingReference is false");
            }

            StopwatchTracer stopwatch = new StopwatchTracer();

            parameters.ShadingReference = false;
            parameters.IsShadingReferenceEnabled = false;
            // All loaded references are removed from the dictionary before the new one is
            // acquired.
            this.ClearShadingReferences();
            CameraParameterCollection parametersAcquire = parameters.Clone();
            try
            {
                this.AcquireShadingReference(parametersAcquire);
            }
            catch (Exception e)
            {
                log.Error(stopwatch.StopMessage(1,
                    string.Format("{0}.DefineShadingReference - caught and rethrew exception {1}", this.UniqueName, e.Message)));
                throw;
            }

            // Both flags follow the validity of the newly acquired current reference.
            parameters.ShadingReference = this.shadingReference.IsValid;
            parameters.IsShadingReferenceEnabled = this.shadingReference.IsValid;
            log.Debug(stopwatch.StopMessage(1, this.UniqueName + ".DefineShadingReference"));
        }

        #endregion

        /// <summary>
        /// Initializes the values for ContinuousAcquisitionMode.
        /// </summary>
        /// <param name="parameters">camera parameters</param>
        /// <param name="burst">true if std burst mode is supported</param>
        /// <param name="lineScan">true if line scan acquisition is supported</param>
        /// <param name="blockScan">true is block scan acquisition is supported</param>
        protected void InitControlsForContinuousAcquisitionMode(
            CameraParameterCollection parameters,
            bool burst,
            bool lineScan,
            bool blockScan)
        {
            // Normal is always offered. Burst also sets up SequenceCount and SequenceProgress, and
            // line and block scan add their items.
            string id = "ContinuousAcquisitionMode";
            string description;
            parameters.HasContinuousAcquisitionMode = true;
            CameraItemCollection items = new CameraItemCollection();

            description = Localizer.Instance.GetGroupedString("CameraControl", "ContinuousAcquisitionModeNormal", "Normal");
            items.Add(new CameraItem((int)ContinuousMode.Normal, PropertyConverter.GetInvariantStringFromEnum(ContinuousMode.Normal), description));

            if (burst)
            {
                description = Localizer.Instance.GetGroupedString("CameraControl", "ContinuousAcquisitionModeBurst", "Burst");
                items.Add(new CameraItem((int)ContinuousMode.Burst, PropertyConverter.GetInvariantStringFromEnum(ContinuousMode.Burst), description));
                this.InitSequenceCountForContinuousAcq(parameters);
                parameters.HasSequenceProgress = true;
                parameters.SequenceProgress = InitializationSettings.Instance.GetValue(this.Model, "SequenceProgress", true);
            }

            if (lineScan)
            {
                description = Localizer.Instance.GetGroupedString("CameraControl", "ContinuousAcquisitionModeLineScan", "LineScan");
                items.Add(new CameraItem((int)ContinuousMode.LineScan, PropertyConverter.GetInvariantStringFromEnum(ContinuousMode.LineScan), description));
            }

            if (blockScan)
            {
                description = Localizer.Instance.GetGroupedString("CameraControl", "ContinuousAcquisitionModeBlockScan", "BlockScan");
                items.Add(new CameraItem((int)ContinuousMode.BlockScan, PropertyConverter.GetInvariantStringFromEnum(ContinuousMode.BlockScan), description));
            }

            // The mode starts at Normal, hidden, and set in arm mode.
            parameters.SetListItems(id, items);
            parameters.SetValue(id, PropertyConverter.GetInvariantStringFromInt32((int)ContinuousMode.Normal));
            parameters.SetGuiHint(id, GuiHintType.Invisible);
            parameters.SetMode(id, ParameterMode.Arm);
        }

        /// <summary>
        /// Initializes the parameter triple for SequenceCount.
        /// </summary>
        /// <param name="parameters">camera parameters</param>
        protected void InitSequenceCountForContinuousAcq(CameraParameterCollection parameters)
        {
            // The sequence count starts at 0, hidden, and set in arm mode.
            parameters.HasSequenceCount = true;
            parameters.SequenceCount = 0;
            parameters.SetGuiHint("SequenceCount", GuiHintType.Invisible);
            parameters.SetMode("SequenceCount", ParameterMode.Arm);
        }

        /// <summary>Computes a brightness and contrast setting for a color image so that the
        /// maximum values in the image can fit into an 8 bit range - this is also a
        /// white balance adjustment.</summary>
        /// <param name="parameters">camera parameters used for image acquisition</param>
        /// <param name="frame">frame in which to measure the white balance</param>
        protected void ComputeWhiteBalanceInFrame(CameraParameterCollection parameters, Rect frame)
        {
            // A tolerance of -1.0 and an empty subframe mean plain channel sums over the whole
            // frame.
            this.ComputeWhiteBalanceInFrame(parameters, frame, -1.0, Rect.Empty);
        }

        /// <summary>Computes a brightness and contrast setting for a color image so that the
        /// maximum values in the image can fit into an 8 bit range - this is also a
        /// white balance adjustment.</summary>
        /// <param name="parameters">camera parameters used for image acquisition</param>
        /// <param name="frame">frame in which to measure the white balance</param>
        /// <param name="tolerance">an optional fraction 0.0 to 1.0, using which the
        /// white balance will relatively ignore extreme values - use -1.0 to prevent
        /// unessential computations for the tolerance</param>
        /// <param name="subFrame">offset and size of a subframe in which to actually
        /// compute the white balance</param>
        protected void ComputeWhiteBalanceInFrame(CameraParameterCollection parameters, Rect frame, double tolerance, Rect subFrame)
        {
            // Settings are changed on a clone. Only WhiteBalance is written to the caller.
            CameraParameterCollection par = parameters.Clone();
            // Gray cameras return without changes.
            if (!(parameters.HasColorMode && parameters.ColorMode == CameraParameterCollection.RGBColorMode))
            {
                return; // ignore gray images
            }

            // Saturation, white balance offset, gamma, brightness and contrast are neutralised on
            // the clone before the snap.
            if (parameters.HasColorSaturation)
            {
                par.ColorSaturation = 0;
            }

            par.WhiteBalanceOffset = 0;

            if (parameters.HasGamma)
            {
                par.Gamma = 1;
            }

            if (parameters.HasBrightness)
            {
                par.Brightness = 0;
            }

            if (parameters.HasContrast)
            {
                par.Contrast = 0;
            }

            // The frame is clipped to the sensor. An empty intersection throws, and an empty frame
            // means the full sensor.
            if (!frame.IsEmpty)
            {
                Rect maxRoiFrame = parameters.MaxFrame;
                frame = Rect.Intersect(frame, maxRoiFrame);
                if (frame.Equals(Rect.Empty))
                {
                    throw new ArgumentException("Invalid ROI specified for ComputeWhiteBalanceInFrame");
                }

                par.Frame = frame;
            }
            else
            {
                par.Frame = parameters.MaxFrame;
            }

            // A raw snap with no post-processing, at the clone's frame.
            CameraImageStream image = new CameraImageStream();
            try
            {
            this.ValidateParameters(par);
            this.InitializeCameraStream(image, par, false);
            this.PrepareForAcquisition(par, false);
            this.GetSnapImageCore(image, par);

            // The subframe is moved by the frame origin, scaled to image pixels and clipped to the
            // image. Frame (100,100,400,400), a 200x200 image and subframe (0,0,100,100) give
            // (100,100,100,100), then (50,50,50,50).
            if (!subFrame.IsEmpty)
            {
                if (!frame.IsEmpty)
                {
                    subFrame.Offset(new Vector(frame.Left, frame.Top));
                }

                subFrame.Scale(image.Width / par.Frame.Width,
                    image.Height / par.Frame.Height);
                subFrame = Rect.Intersect(subFrame, new Rect(0.0, 0.0,
                    image.Width, image.Height));
                if (subFrame.Equals(Rect.Empty))
                {
                    throw new Exception("Invalid ROI specified for ComputeWhiteBalanceInFrame");
                }

                // The orientation is realized before clipping, so the subframe is interpreted in
                // image orientation.
                image.RealizeOrientation(parameters.ImageOrientation);
                if (!image.ClipRect((int)subFrame.Left, (int)subFrame.Top,
                    (int)subFrame.Width, (int)subFrame.Height))
                {
                    throw new Exception("Image clip failed for ComputeWhiteBalanceInFrame");
                }
            }

            // Only RGB pixel types are measured. Others return without changes.
            if (image.PixelType != PixelType.Bgr96Float && image.PixelType != PixelType.Bgr24
                && image.PixelType != PixelType.Bgr48)
            {
                return;
            }

            double red = 0, green = 0, blue = 0;
            image.GetPixelSumRGB(ref red, ref green, ref blue);
            // A channel sum below 1 returns without changes, since 1/sum would be meaningless.
            if (red < 1.0 || green < 1.0 || blue < 1.0)
            {
                return;
            }

            long over_r, over_g, over_b, size;
            over_b = over_g = over_r = 0;
            size = 0;
            image.GetPixelOverexposedRGB(ref over_r, ref over_g, ref over_b, ref size);
            // At most 1% of pixels may be overexposed per channel. For 1,000,000 pixels the limit
            // is 10,000, and the first channel over it throws.
            long overmax = (long)(size / 100.0);
            if (over_r > overmax)
            {
                log.WarnFormat(this.ToString()
                    + ".ComputeWhiteBalanceInFrame - {0} pixels are overexposed, limit is {1}, image too bright!",
                    over_r, overmax);
                throw new Exception("Image red channel overexposed.");
            }

            if (over_g > overmax)
            {
                log.WarnFormat(this.ToString()
                    + ".ComputeWhiteBalanceInFrame - {0} pixels are overexposed, limit is {1}, image too bright!",
                    over_g, overmax);
                throw new Exception("Image green channel overexposed.");
            }

            if (over_b > overmax)
            {
                log.WarnFormat(this.ToString()
                    + ".ComputeWhiteBalanceInFrame - {0} pixels are overexposed, limit is {1}, image too bright!",
                    over_b, overmax);
                throw new Exception("Image blue channel overexposed.");
            }

            double scale;
            // With a tolerance, the scale uses the tolerant channel maxima, reducing the influence
            // of extreme pixels.
            if (tolerance > 0)
            {
                // use tolerant channel statistics
                double max, maxscale;
                max = maxscale = 0;
                double[] scaleVal = new double[] { 1.0 / red, 1.0 / green, 1.0 / blue };
                int chMin, chMax;
                for (int ch = 0; ch < 3; ch++)
                {
                    chMin = chMax = 0;
                    image.GetTolerantMinMaxOfChannel(ref chMin, ref chMax, tolerance, ch);
                    max = Math.Max(chMax, max);
                    maxscale = Math.Max(scaleVal[ch] * chMax, maxscale);
                }

                scale = maxscale / max;
            }
            else
            {
                // Without a tolerance, each new factor is the previous factor times its channel
                // sum over the largest sum. Sums of 2e6, 4e6 and 1e6 give factors of 0.5, 1 and
                // 0.25 of the previous ones.
                scale = 1.0 / Math.Max(red, Math.Max(green, blue));
            }

            parameters.WhiteBalance = new LM.CameraWhiteBalanceValues(
                par.WhiteBalance.Red * red * scale, // apply previous white balance
                par.WhiteBalance.Green * green * scale,
                par.WhiteBalance.Blue * blue * scale);
            }
            finally
            {
                image.Dispose();
            }
        }

        /// <summary>Sets frames to be dropped (unprocessed) before the next auto exposure
        /// calculation during live mode can be done.</summary>
        /// <param name="dropCount">the number of frames to be dropped before the next auto
        /// exposure calculation is done</param>
        protected void DropFramesForAutoLive(int dropCount)
        {
            // GetLiveImage skips that many auto exposure analyses, decrementing once per frame.
            this.dropFramesForAutoLive = dropCount;
        }

        /// <summary>Starts the task responsible for continuously updating the current camer
        /// sensor temperature.</summary>
        protected virtual void StartTemperatureUpdateTask()
        {
            // Only one temperature task is created. Shutdown resets the id to allow a new one.
            if (this.getSensorTemperatureTaskId < 0)
            {
                // A lowest-priority task left in the queue, with a 10-second delay.
                CameraTask imageTask = new CameraTask();
                imageTask.Operation = this.GetTaskOperation(CameraCommands.GetSensorTemperatureCommandKey);
                imageTask.QueuePriority = Task.TaskPriority.Lowest;
                imageTask.LifeTime = Task.TaskLifetime.LeaveInQueue;
                imageTask.DelayTime = new TimeSpan(0, 0, GraphStopDelay);
                this.getSensorTemperatureTaskId = this.AddTask(imageTask);
                this.StartTask(this.getSensorTemperatureTaskId);
                if (Log4NetWrapperBase.IsFullLoggingLevelEnabled)
                {
                    log.InfoFormat("{0}.StartTemperatureUpdateTask - temperature update is task #{1}",
                        this.UniqueName, this.getSensorTemperatureTaskId);
                }
            }
        }

        /// <summary>Call this method just before acquisition starts - derived cameras may use it to
        /// prepare camera-specific timing for the acquisition.</summary>
        /// <param name="parameters">Camera parameters.</param>
        /// <param name="forLive">indicates that the camera is preparing for live imaging</param>
        protected virtual void PrepareForAcquisition(CameraParameterCollection parameters, bool forLive)
        {
        }

        /// <summary>Initializes the member <see cref="BlackReference"/> with the property values
        /// of the default black reference.
        /// </summary>
        protected virtual void InitializeBlackReference()
        {
            // A fresh object carrying only the factors of the default reference. Correction data
            // is filled by the next acquisition or load.
            this.blackReference = new CameraBlackReference();
            this.blackReference.ReferenceExposureTime = this.defaultBlackReference.ReferenceExposureTime;
            this.blackReference.ReferenceGain = this.defaultBlackReference.ReferenceGain;
            this.blackReference.BadPixelFactor = this.defaultBlackReference.BadPixelFactor;
            this.blackReference.BadPixelThreshold = this.defaultBlackReference.BadPixelThreshold;
        }

        /// <summary>
        /// Initializes the member <see cref="ShadingReference"/>, keeping shading strength and
        /// bias usage of the current shading reference.
        /// </summary>
        protected virtual void InitializeShadingReference()
        {
            // Strength and bias usage survive the reset, defaulting to 1.0 and true when there is
            // no current reference. Bright and dark factors come from the default reference.
            double strength = this.shadingReference == null ? 1.0 : this.shadingReference.ShadingStrength;
            bool useBias = this.shadingReference == null ? true : this.shadingReference.UseBias;
            this.shadingReference = new CameraShadingReference();
            this.shadingReference.BrightImageFactor = this.defaultShadingReference.BrightImageFactor;
            this.shadingReference.DarkImageFactor = this.defaultShadingReference.DarkImageFactor;
            this.shadingReference.ShadingStrength = strength;
            this.shadingReference.UseBias = useBias;
        }

        /// <summary>Initializes a camera image stream from the current camera settings and
        /// sets up its methods of data management.</summary>
        /// <param name="image">the image to be initialized</param>
        /// <param name="parameters">camera parameters</param>
        /// <param name="forLive">indicates that the camera has been requested for live
        /// mode</param>
        protected virtual void InitializeCameraStream(
            Zenlelio.Micro.Cameras.Primitives.CameraImageStream image,
            CameraParameterCollection parameters,
            bool forLive)
        {
            CyriTix.PixelType pixelType;
            System.Windows.Size imageFrame;
            int validBits;
            // Live images use live pixel type, frame and valid bits. Snaps use the normal ones.
            if (forLive)
            {
                pixelType = parameters.LiveImagePixelType;
                Rect frame = parameters.LiveImageFrame;
                imageFrame = frame.Size;
                validBits = parameters.LiveValidBits;
            }
            else
            {
                pixelType = parameters.ImagePixelType;
                imageFrame = parameters.ImageFrame.Size;
                validBits = parameters.ValidBits;
            }

            // Width and height are set while the orientation is the image orientation, then the
            // orientation is switched to the camera's.
            image.DataOrientation = parameters.ImageOrientation;
            image.Width = (int)imageFrame.Width;
            image.Height = (int)imageFrame.Height;
            image.DataOrientation = parameters.CameraOrientation;
            image.PixelType = pixelType;
            image.ValidBits = validBits;
            // The bias follows GetCameraBias precedence and is 0 when no source exists.
            image.CameraBias = this.GetBias(parameters);
            image.CameraPixelAccuracy = parameters.CameraPixelAccuracy;

            image.CameraPixelMaximum = parameters.CameraPixelMaximum;
            image.CameraPixelMinimum = parameters.CameraPixelMinimum;

            // add ValidPixelMaximum that splits CameraPixelMaximum and the actual maximum of the camera
            image.ValidPixelMaximum = parameters.ValidPixelMaximum;
            // History starts empty each time the stream is initialised for an acquisition.
            image.ClearHistory();
        }

        /// <summary>Gets the scaling factor for live exposure times.</summary>
        /// <param name="parameters">camera parameters</param>
        /// <returns>the scaling factor, 1.0 by default</returns>
        protected virtual double GetLiveExposureScaling(CameraParameterCollection parameters)
        {
            // Live exposure scaling factor used by SetupLiveEnvironment. The base returns 1.0.
            return 1.0;
        }

        /// <summary>Compares and sets the live exposure if different from actual value.</summary>
        /// <param name="liveExposureTime">requested mean live exposure time</param>
        /// <remarks>Attention: this method is called during image acquisition in an own
        /// task. Since <see cref="Task.TaskOperationDelegate"/> is not prepared for
        /// updating parameters that originate from outside the task, this may lead to
        /// unwanted effects.</remarks>
        protected virtual void SetLiveExposureTime(double liveExposureTime)
        {
            // Throws in this class. GetLiveImage and SetNewExposureScalingInLive call it, so
            // cameras that use live auto exposure override it.
            throw new NotImplementedException("SetLiveExposureTime");
        }

        /// <summary>Adjust to the framerate.</summary>
        /// <param name="frameRate">the current frame rate</param>
        /// <param name="parameters">the camera parameters</param>
        /// <remarks>This method is called during image acquisition in an own task. Since
        /// <see cref="Task.TaskOperationDelegate"/> is not prepared for updating
        /// parameters that originate from outside the task, this may lead to unwanted
        /// effects.</remarks>
        protected virtual void AdjustLiveFrameRate(double frameRate, CameraParameterCollection parameters)
        {
            // No target, a target below 1 fps, or a non-positive measured rate leaves the delay
            // untouched.
            if (!parameters.HasFrameRateTarget)
            {
                return;
            }

            double targetFrameRate = parameters.FrameRateTarget;

            if (targetFrameRate < 1)
            {
                return;
            }

            // this is the target time in ms for one frame
            double targetExposureTimePlusDelay = (1000.0 / targetFrameRate);

            if (frameRate <= 0.0)
            {
                return;
            }

            double currentExposureTimePlusDelay = (1000.0 / frameRate);

            // Moves half the gap per call. Target 30 fps (33.3 ms) against measured 25 fps (40 ms)
            // gives -6.7 ms, so a 23 ms delay becomes 19.7 ms, within 0 to min(MaxExposureDelay,
            // 33.3).
            double optimalDelay = targetExposureTimePlusDelay - currentExposureTimePlusDelay;

            double optimalNewDelay = this.exposureDelay + (optimalDelay / 2.0);

            double maxDelay =
                Math.Min(parameters.MaxExposureDelay,
                         targetExposureTimePlusDelay);

            optimalNewDelay = Math.Max(0, Math.Min(maxDelay, optimalNewDelay));

            // Changes of 1 ms or less are ignored.
            if (Math.Abs(optimalNewDelay - this.exposureDelay) > 1.0)
            {
                this.exposureDelay = optimalNewDelay;
            }
        }

        /// <summary>This method enables or disables auto exposure time calculation loops before
        /// getting a live image. This may be implemented by derived classes to disable
        /// live auto exposure time adjustment, if the specialized camera class offers
        /// similar functionality on its own.</summary>
        /// <param name="enable">auto live mode setting</param>
        protected void EnableAutoLive(bool enable)
        {
            // Cleared by cameras that do their own live exposure control. GetLiveSnapImage and
            // GetLiveImage check it.
            this.autoLiveEnabled = enable;
        }

        /// <summary>This method enables or disables auto exposure time calculation loops before
        /// getting a snap image. This may be implemented by derived classes to disable
        /// auto snap exposure time adjustment, if the specialized camera class offers
        /// similar functionality on its own.</summary>
        /// <param name="enable">auto snap mode setting</param>
        protected void EnableAutoSnap(bool enable)
        {
            // Cleared by cameras that do their own snap exposure control. GetAutoExposureImage and
            // GetHDRImage check it.
            this.autoSnapEnabled = enable;
        }

        /// <summary>This method enables or disables WYSIWYG support. This may be implemented by
        /// derived classes - the default setting is true.</summary>
        /// <param name="enable">WYSIWYG setting</param>
        protected void EnableLiveWYSIWYG(bool enable)
        {
            // GetLiveImage, SetupLiveEnvironment and the live auto exposure loop check this flag.
            this.liveWYSIWYGEnabled = enable;
        }

        /// <summary>This method enables or disables the BasicCamera shading implementation.</summary>
        /// <param name="enable">shading implementation enabled</param>
        protected void EnableBasicShadingImplementation(bool enable)
        {
            // InitializeCore and AddCommands read this flag when they run, so changing it later
            // does not add or remove the shading parameters and command.
            this.shadingImplementationEnabled = enable;
        }

        /// <summary>Returns the camera bias from black reference or camera bias parameter.</summary>
        /// <param name="parameters">The camera parameters.</param>
        /// <returns>camera bias</returns>
        protected ushort GetBias(CameraParameterCollection parameters)
        {
            // Starts at 0, so with no bias source the result is 0.
            ushort result = 0;
            this.GetCameraBias(parameters, ref result);
            return result;
        }

        /// <summary>
        /// Updates camera bias from dark image.
        /// </summary>
        /// <param name="parameters">Parameters of the camera.</param>
        protected virtual void UpdateCameraBias(CameraParameterCollection parameters)
        {
            // Measures bias on the full unbinned sensor at minimum exposure and gain. These values
            // are written into the caller's parameters.
            System.Windows.Rect cameraMax = parameters.MaxFrame;
            int maxWidth = (int)cameraMax.Width;
            int maxHeight = (int)cameraMax.Height;
            int pixelBitDepth = parameters.ValidBits;
            bool useLinearGain = parameters.HasLinearGain && parameters.IsLinearGainEnabled;
            bool rgb = (parameters.HasColorMode && parameters.ColorMode == CameraParameterCollection.RGBColorMode);
            PixelType idealCameraPixelType = parameters.CameraPixelType;
            Primitives.ExternalImage2d imageBuffer =
                new Primitives.ExternalImage2d(maxWidth, maxHeight, idealCameraPixelType);

            // Buffer access is opened for the acquisition and statistics, and closed in finally
            // even on failure.
            imageBuffer.BeginAccess();
            try
            {
                parameters.Binning = new Size(1.0, 1.0);
                parameters.BinningListItem = 0;
                var fullBinnedRegion = new Rect(0.0, 0.0, maxWidth, maxHeight);
                parameters.Frame = fullBinnedRegion;

                int imageLength = maxWidth * maxHeight;
                if (rgb)
                {
                    imageLength *= 3;
                }

                parameters.ExposureTime = parameters.MinExposureTime;
                if (useLinearGain)
                {
                    parameters.LinearGain = parameters.MinLinearGain;
                }

                CameraImageStream image = imageBuffer.CameraImageStream(pixelBitDepth);

                // get camera bias from a bias frame at minimum exposure time
                this.AcquireImagesForBlackOrShading(image, parameters);

                // apply camera bias
                var computedStatistics = TolerantStatistics.CalculateFromImageData(imageBuffer, StatisticsEvaluationMode.Camera);

                // Channel statistics are indexed blue, green, red. The mean is truncated to
                // ushort: a sum of 2,000,000 over 20,000 pixels gives 100.
                if (rgb)
                {
                    this.cameraBias.BlueBias = (ushort)(computedStatistics[0].Sum / computedStatistics[0].Count);
                    this.cameraBias.GreenBias = (ushort)(computedStatistics[1].Sum / computedStatistics[1].Count);
                    this.cameraBias.RedBias = (ushort)(computedStatistics[2].Sum / computedStatistics[2].Count);
                    // A valid measured bias takes precedence in GetCameraBias over the black
                    // reference and the bias parameter.
                    this.cameraBias.ColorValid = true;
                }
                else
                {
                    this.cameraBias.GrayBias = (ushort)(computedStatistics[0].Sum / computedStatistics[0].Count);
                    this.cameraBias.GrayValid = true;
                }
            }
            finally
            {
                imageBuffer.EndAccess();
            }
        }

        /// <summary>Loads the RawProcessingGraph to be used in snap and live mode.</summary>
        /// <param name="file">XML file containing the RawProcessingGraph</param>
        /// <returns>true if successful</returns>
        protected bool LoadProcessingGraph(string file)
        {
            // A missing file or a graph not named "RawProcessingGraph" returns false and leaves
            // the current graph in place.
            if (!File.Exists(file))
            {
                log.ErrorFormat(
                    "{0}.LoadProcessingGraph - file {1} does not exist",
                    this.UniqueName, file);
                return false;
            }

            ProcessingGraph gfile = new ProcessingGraph();
            gfile.LoadFromXmlFile(file);

            if (gfile.Name != "RawProcessingGraph")
            {
                log.ErrorFormat(
                    "{0}.LoadProcessingGraph - file {1} is not a \"RawProcessingGraph\"",
                    this.UniqueName, file);
                return false;
            }

            this.RawProcessingGraph = gfile;
            log.ErrorFormat(
                "{0}.LoadProcessingGraph - file {1} loaded",
                this.UniqueName, file);
            return true;
        }

        /// <summary>Utility method to calculate camera live shift and save snap exposure.</summary>
        /// <param name="exposureTime">requested mean live exposure time</param>
        /// <returns>really used exposure time in ms</returns>
        protected double SetExposureInLive(double exposureTime)
        {
            // The flag is true for every live mode except NoWYSIWYG. Then the WYSIWYG live
            // exposure derived from the stored snap exposure is returned. Otherwise the requested
            // time itself is returned.
            bool isLiveModeNoWysiwyg = !this.liveParameters.HasLiveMode ||
                (this.liveParameters.LiveMode != (int)LiveMode.NoWYSIWYG);

            this.liveWYSIWYG.SnapExposureTime = exposureTime;
            this.liveParameters.ExposureTime = exposureTime;
            if (isLiveModeNoWysiwyg)
            {
                return this.liveWYSIWYG.LiveExposureTime;
            }

            return exposureTime;
        }

        /// <summary>Utility method that sets up the live environment and applies the resulting
        /// live exposure time.</summary>
        /// <param name="liveParameters">Parameters of live acquisition.</param>
        protected void SetNewExposureScalingInLive(CameraParameterCollection liveParameters)
        {
            // The flag is true for every live mode except NoWYSIWYG. With WYSIWYG enabled, the
            // derived live exposure is applied. Otherwise the clone's ExposureTime is applied.
            bool isLiveModeNoWysiwyg = !liveParameters.HasLiveMode ||
                (liveParameters.LiveMode != (int)LiveMode.NoWYSIWYG);

            this.SetupLiveEnvironment(liveParameters);
            if (this.liveWYSIWYGEnabled)
            {
                if (isLiveModeNoWysiwyg)
                {
                    this.SetLiveExposureTime(this.liveWYSIWYG.LiveExposureTime);
                    return;
                }
            }

            this.SetLiveExposureTime(liveParameters.ExposureTime);
        }

        /// <summary>Copies changed parameter values into the live parameters.</summary>
        /// <param name="parameters">Parameters of live acquisition.</param>
        protected void CopyChangesInLiveParameters(CameraParameterCollection parameters)
        {
            // Copies every value the change check reports as new into liveParameters, which exists
            // only after StartLive.
            foreach (string name in parameters.GetParameterNames())
            {
                if (this.IsParameterValueNew(parameters, name))
                {
                    this.liveParameters.SetValue(name, parameters.Value(name));
                }
            }
        }

        /// <summary>
        /// Prepares the RAW processing graph.
        /// </summary>
        /// <param name="parameters">camera parameters</param>
        /// <param name="gain">gain factor</param>
        /// <param name="forLive">indicates that the raw image is from live mode, in which
        /// case the image quality, LUT etc. is more important than component handling</param>
        /// <param name="withOrientation">Indicates weather the raw image will be oriented in decoder.</param>
        protected void PrepareRawProcessingGraph(CameraParameterCollection parameters, double gain, bool forLive, bool withOrientation = false)
        {
            // Reset on every image, so a copy from the previous image is never reused. When
            // nothing is active, processing is skipped.
            this.compressedRawProcessingGraph = null;
            this.compressedRawFinishedEvent = null;
            bool isAnyFilterActive = false;

            if (this.RawProcessingGraph != null)
            {
                foreach (IProcessingFilter filter in this.RawProcessingGraph.Filters)
                {
                    if (filter.Name == "ColorFilter")
                    {
                        // The colour filter needs the profile requested, available and enabled,
                        // and only runs for RGB colour mode.
                        filter.IsActive = parameters.ApplyCameraProfile &&
                            parameters.HasCameraProfile && parameters.IsCameraProfileEnabled;

                        if (parameters.ColorMode != CameraParameterCollection.RGBColorMode)
                        {
                            filter.IsActive = false;
                        }
                    }
                    else if (filter.Name == "LookupFilter")
                    {
                        filter.IsActive = parameters.HasPreProcessingLUT && parameters.IsPreProcessingLUTEnabled;

                        filter.IsActive = filter.IsActive && parameters.PreProcessingLUT != string.Empty;
                    }
                    else if (filter.Name == "BlackFilter")
                    {
                        // Same black rule as the direct path, with debug bit 1 enabling it in
                        // live.
                        filter.IsActive = parameters.HasBlackReference &&
                            parameters.IsBlackReferenceEnabled &&
                            parameters.BlackReference && this.blackReference.IsValid;
                        if (forLive)
                        {
                            bool debugBlackReference =
                                (this.OptionDebugMode & 1) == 0 ? false : true;
                            filter.IsActive = filter.IsActive ? debugBlackReference : false;
                        }
                    }
                    else if (filter.Name == "ShadingFilter")
                    {
                        // Shading needs the feature enabled, the parameter present and on, and a
                        // loaded, valid current reference.
                        filter.IsActive = this.shadingImplementationEnabled &&
                            parameters.HasShadingReference &&
                            parameters.ShadingReference && this.shadingReference.HasShadingFile &&
                            this.shadingReference.IsValid;
                    }
                    else if (filter.Name == "NoiseFilter")
                    {
                        // Noise filter and sharpening follow the direct-path rules, with debug
                        // bits 2 and 4 enabling them in live.
                        filter.IsActive = parameters.HasNoiseFilter && parameters.IsNoiseFilterEnabled &&
                            parameters.NoiseFilter;
                        if (forLive)
                        {
                            bool debugNoiseFilter =
                                (this.OptionDebugMode & 2) == 0 ? false : true;
                            filter.IsActive = filter.IsActive ? debugNoiseFilter : false;
                        }
                    }
                    else if (filter.Name == "SharpenFilter")
                    {
                        filter.IsActive = parameters.HasUnsharpMask && parameters.IsUnsharpMaskEnabled &&
                            parameters.UnsharpMask;
                        if (forLive)
                        {
                            bool debugUnsharpMask =
                                (this.OptionDebugMode & 4) == 0 ? false : true;
                            filter.IsActive = filter.IsActive ? debugUnsharpMask : false;
                        }
                    }
                    else if (filter.Name == "VisualizationFilter")
                    {
                        // The visualization table is active only when brightness, contrast, gamma,
                        // gain and bias together make UseTable true.
                        CameraLookUpTable options = new CameraLookUpTable();
                        options.Reset();
                        if (parameters.HasBrightness && parameters.IsBrightnessEnabled)
                        {
                            options.Brightness = parameters.Brightness;
                        }

                        if (parameters.HasContrast && parameters.IsContrastEnabled)
                        {
                            options.Contrast = parameters.Contrast;
                        }

                        if (parameters.HasGamma && parameters.IsGammaEnabled)
                        {
                            options.Gamma = parameters.Gamma;
                        }

                        options.PixelBitDepth = forLive ? parameters.LiveValidBits : parameters.ValidBits;
                        options.Gain = gain;

                        options.PixelBias = this.GetBias(parameters);
                        options.Offset = this.GetBias(parameters);
                        filter.IsActive = options.UseTable();
                    }
                    else if (filter.Name == "OrientationFilter")
                    {
                        // The raw graph orients only when asked. FinishRawImagePostProcessing
                        // orients otherwise.
                        filter.IsActive = withOrientation;
                    }

                    // The event sink is always active and does not count as a processing filter.
                    if (filter.Name != "EventSink" && filter.IsActive)
                    {
                        isAnyFilterActive = true;
                    }
                }

                if (isAnyFilterActive)
                {
                    // A fresh copy of the graph is made, compressed and activated for this image.
                    this.compressedRawProcessingGraph = new ProcessingGraph();
                    this.RawProcessingGraph.CopyViaXml(this.compressedRawProcessingGraph);
                    this.compressedRawProcessingGraph.Compress();
                    this.compressedRawProcessingGraph.IsActive = true;
                }
            }
        }

        /// <summary>
        /// This method prepares decoder for post processing image.
        /// </summary>
        /// <param name="decoderParameters">Decoder parameters that will be initialized and tuned.</param>
        /// <param name="parameters">Camera parameters containing current image settings.</param>
        private void PrepareDecoderForImagePostProcessing(
            BasicRawImageDecoderParameters decoderParameters,
            CameraParameterCollection parameters)
        {
            // Mirrors the direct post-processing settings into decoder parameters, so continuous
            // images decode with the same corrections.
            System.Windows.Rect cameraMax = parameters.MaxFrame;
            var geometry = new CameraGeometry(
                (int)cameraMax.Width,
                (int)parameters.MaxFrame.Height,
                parameters.ImageOrientation);
            geometry.CameraOrientation = parameters.CameraOrientation;
            geometry.ImageOrientation = parameters.ImageOrientation;
            geometry.ImageFrame = parameters.Frame;
            geometry.ImageBinning = parameters.Binning;
            // Decoded size is the image frame size, while the geometry keeps the ROI and binning
            // in image orientation.
            geometry.ImageWidth = (int)(parameters.ImageFrame.Width);
            geometry.ImageHeight = (int)(parameters.ImageFrame.Height);
            decoderParameters.Width = geometry.ImageWidth;
            decoderParameters.Height = geometry.ImageHeight;
            decoderParameters.Geometry = geometry;
            decoderParameters.PixelType = parameters.CameraPixelType;
            decoderParameters.Binning = parameters.Binning;
            decoderParameters.ValidBits = parameters.ValidBits;
            decoderParameters.CameraBias = this.GetBias(parameters);
            decoderParameters.ColorProfileEnabled = parameters.ApplyCameraProfile && parameters.HasCameraProfile &&
                            parameters.IsCameraProfileEnabled;
            decoderParameters.ColorProfile = parameters.CameraProfile;
            decoderParameters.BlackReferenceEnabled = parameters.HasBlackReference &&
                            parameters.IsBlackReferenceEnabled &&
                            parameters.BlackReference && this.blackReference.IsValid;
            decoderParameters.ExposureTime = parameters.ExposureTime;
            // The reference is cut to the camera frame and binning. Its bias, dark and, with
            // linear gain, gain buffers are handed to the decoder.
            if (decoderParameters.BlackReferenceEnabled)
            {
                NativeMethods.RECT correctFrame =
                    NativeMethods.RECT.FromRect(geometry.CameraFrame);
                int correctBinX = (int)geometry.CameraBinning.Width;
                int correctBinY = (int)geometry.CameraBinning.Height;
                Primitives.BlackReferenceError res = this.blackReference.SetCorrectionFrame(correctFrame.Int32Rect(), correctBinX,
                    correctBinY);
                if (res == Primitives.BlackReferenceError.Success)
                {
                    decoderParameters.BlackReferenceState = this.blackReference.State;

                    decoderParameters.BlackCorrectionSize = this.blackReference.BiasCorrection.BufferSize;
                    this.blackReference.BiasCorrection.BeginAccess();
                    decoderParameters.BlackCorrectionBias = this.blackReference.BiasCorrection.GetDataBuffer();
                    this.blackReference.BiasCorrection.EndAccess();

                    this.blackReference.DarkCorrection.BeginAccess();
                    decoderParameters.BlackCorrectionDark = this.blackReference.DarkCorrection.GetDataBuffer();
                    this.blackReference.DarkCorrection.EndAccess();

                    decoderParameters.LinearGainEnabled = parameters.HasLinearGain && parameters.IsLinearGainEnabled;
                    // A mismatch between the current gain mode and the mode used when acquiring
                    // the reference is only logged.
                    if (decoderParameters.LinearGainEnabled != this.blackReference.UseLinearGainReference)
                    {
                        log.Error("PrepareDecoderForImagePostProcessing - LinearGainEnabled != BlackReference.UseLinearGain");
                    }

                    if (decoderParameters.LinearGainEnabled)
                    {
                        decoderParameters.LinearGain = parameters.LinearGain;
                        this.blackReference.GainCorrection.BeginAccess();
                        decoderParameters.BlackCorrectionGain =
                            this.blackReference.GainCorrection.GetDataBuffer();
                        this.blackReference.GainCorrection.EndAccess();
                    }
                }
                else
                {
                    // On failure black correction is disabled for this decoder and acquisition
                    // continues.
                    log.ErrorFormat("PrepareDecoderForImagePostProcessing ERROR - error {0} preparing for black reference correction",
                            (int)res);
                    decoderParameters.BlackReferenceEnabled = false;
                }
            }

            // The noise threshold is passed only when the filter is on.
            decoderParameters.NoiseFilterEnabled = parameters.HasNoiseFilter && parameters.IsNoiseFilterEnabled &&
                            parameters.NoiseFilter;
            if (decoderParameters.NoiseFilterEnabled)
            {
                decoderParameters.NoiseThreshold = parameters.NoiseFilterThreshold;
            }

            // The LUT uses brightness, contrast, gamma and camera bias with the default gain. Its
            // state is passed only when UseTable is true.
            CameraLookUpTable options = new CameraLookUpTable();
            options.Reset();
            if (parameters.HasBrightness && parameters.IsBrightnessEnabled)
            {
                options.Brightness = parameters.Brightness;
            }

            if (parameters.HasContrast && parameters.IsContrastEnabled)
            {
                options.Contrast = parameters.Contrast;
            }

            if (parameters.HasGamma && parameters.IsGammaEnabled)
            {
                options.Gamma = parameters.Gamma;
            }

            options.PixelBitDepth = parameters.ValidBits;

            options.PixelBias = options.Offset = this.GetBias(parameters);
            decoderParameters.LutEnabled = options.UseTable();
            if (decoderParameters.LutEnabled)
            {
                decoderParameters.LutState = options.State;
            }

            // The unsharp state is passed only when the mask is on.
            decoderParameters.UnsharpMaskEnabled = parameters.HasUnsharpMask && parameters.IsUnsharpMaskEnabled &&
                            parameters.UnsharpMask;
            if (decoderParameters.UnsharpMaskEnabled)
            {
                decoderParameters.UnsharpMaskState = parameters.UnsharpMaskState;
            }
        }

        /// <summary>This is the utility method to acquire images required for black
        /// and shading references - the returned image data must include the
        /// camera bias <br>before</br> calling the base method.</summary>
        /// <param name="image">camera image to which to add image data for the
        /// black or shading reference</param>
        /// <param name="parameters">camera parameters to be applied.</param>
        private void AcquireImagesForBlackOrShading(
            Zenlelio.Micro.Cameras.Primitives.CameraImageStream image,
            CameraParameterCollection parameters)
        {
            // With automatic trigger control, the trigger is switched off for the reference frames
            // and restored in finally.
            bool isTimingSet = false;
            if (parameters.HasTrigger)
            {
                if (parameters.Trigger && parameters.AutomaticTriggerControl)
                {
                    isTimingSet = true;
                    parameters.Trigger = false;
                }
            }

            // Camera values are applied once before all frames.
            this.SetCameraValues(parameters, false);
            try
            {
                // ReferenceImageCount frames are summed into the image and divided by the count.
                // Three frames of 100, 104 and 102 give 102.
                int repetitions = parameters.ReferenceImageCount;
                using (CameraImageData imageHandle = image.DataHandle)
                {
                    if (repetitions > 1)
                    {
                        Math2d math2d = new Math2d();
                        math2d.Input = image.Image2d;
                        math2d.Operation = Math2dOperation.ReplaceBy;
                        math2d.Execute();

                        math2d.Operation = Math2dOperation.Add;
                        for (int i = 0; i < repetitions; i++)
                        {
                            this.PrepareForAcquisition(parameters, false);
                            this.GetSnapImageCore(image, parameters);

                            // do not forget to set the state to acquired and update time
                            image.DataState = CameraImageState.Acquired;
                            // State and time are set per frame, because callers read
                            // AcquisitionTime for the delivered reference.
                            image.AcquisitionTime = DateTime.UtcNow;
                            math2d.Execute();
                        }

                        math2d.Operation = Math2dOperation.Divide;
                        math2d.OperandUnsigned32 = (uint)repetitions;
                        math2d.Execute();
                    }
                    else
                    {
                        this.PrepareForAcquisition(parameters, false);
                        this.GetSnapImageCore(image, parameters);

                        // do not forget to set the state to acquired and update time
                        image.DataState = CameraImageState.Acquired;
                        image.AcquisitionTime = DateTime.UtcNow;
                    }
                }
            }
            finally
            {
                if (isTimingSet)
                {
                    parameters.Trigger = true;
                }
            }
        }

        /// <summary>Acquires shading reference data.</summary>
        /// <param name="parameters">camera parameters to be applied.</param>
        private void AcquireShadingReference(CameraParameterCollection parameters)
        {
            Zenlelio.Micro.Cameras.Primitives.ShadingReferenceError res =
                Zenlelio.Micro.Cameras.Primitives.ShadingReferenceError.Success;
            // Starts from a fresh reference that keeps strength and bias usage.
            this.InitializeShadingReference();
            System.Windows.Rect cameraMax = parameters.MaxFrame;
            var geometry = new CameraGeometry(
                (int)cameraMax.Width,
                (int)parameters.MaxFrame.Height,
                parameters.ImageOrientation);
            geometry.CameraOrientation = parameters.CameraOrientation;
            geometry.ImageOrientation = parameters.ImageOrientation;
            // Sensor size in camera orientation, which sizes the reference buffers.
            int maxWidth = (int)(geometry.CameraMaxFrame.Width);
            int maxHeight = (int)(geometry.CameraMaxFrame.Height);
            bool rgb = (parameters.HasColorMode && parameters.ColorMode ==
                CameraParameterCollection.RGBColorMode);
            this.shadingReference.MaxPixelValue = this.GetMaximumPixelValue(
                parameters, false);
            // Sizing errors abort with the error name.
            res = this.shadingReference.SetCameraSize(maxWidth, maxHeight,
                parameters.CameraPixelType);
            if (res != Primitives.ShadingReferenceError.Success)
            {
                throw new Exception(res.ToString());
            }

            // Only the binning width is used, for both axes.
            int binning = 1;
            if (parameters.HasBinning)
            {
                binning = (int)parameters.Binning.Width;
            }

            if (binning > 1)
            {
                // adapt the exposure time to the binning
                double b = binning;
                // For binning b, the exposure is multiplied by b raised to the camera's binning
                // dependency. With a dependency of 2, binning 2 turns 10 ms into 40 ms.
                double expo = this.GetBinningExposureDependency(parameters);
                double i = Math.Pow(b, expo);

                parameters.ExposureTime *= i;
            }

            int repetitions = parameters.ReferenceImageCount;

            // this is a rough estimate of the acquisition time
            int progress = (int)(repetitions * (parameters.ExposureTime + 30.0) + 100.0);

            // Progress estimate of (exposure + 30 ms) per frame plus 100. Three frames at 40 ms
            // give 310.
            this.SetProgress(progress);

            // take care to use nonbinned reference image, using x1 binning reference frame
            if (parameters.HasBinning)
            {
                // The reference is acquired unbinned on the full frame in image orientation.
                parameters.Binning = new Size(1.0, 1.0);
                parameters.BinningListItem = 0;
            }

            System.Windows.Rect frame = geometry.ImageMaxFrame;
            parameters.Frame = frame;
            int imageSize = maxWidth * maxHeight;
            if (rgb)
            {
                imageSize *= 3;
            }

            // The acquisition writes straight into the reference's own image buffer.
            CameraImageStream acquiredImage =
                this.shadingReference.ShadingReferenceImage.CameraImageStream(parameters.ValidBits);
            this.AcquireImagesForBlackOrShading(acquiredImage, parameters);

            // Only colour profile and pre-LUT are applied to reference frames.
            this.PerformRawImageIntensityProcessing(acquiredImage, parameters);

            // always update camera bias for shading reference
            if (rgb)
            {
                // The bias is refreshed from current parameters before the frames are set.
                ushort red, green, blue;
                red = green = blue = 0;
                this.GetCameraBias(parameters, ref red, ref green, ref blue);
                this.shadingReference.SetBias(red, green, blue);
            }
            else
            {
                ushort gray = 0;
                this.GetCameraBias(parameters, ref gray);
                this.shadingReference.SetBias(gray);
            }

            // x1 frame is used, actual_binning is used to expand to full frame
            System.Windows.Int32Rect referenceRect = new System.Windows.Int32Rect(0, 0,
                maxWidth, maxHeight);
            // The reference covers the full sensor at 1x1. The correction frame uses the original
            // binning for the next correction.
            res = this.shadingReference.SetReferenceFrame(referenceRect, 1, 1);
            if (res != Primitives.ShadingReferenceError.Success)
            {
                throw new Exception(res.ToString());
            }

            res = this.shadingReference.SetCorrectionFrame(referenceRect, binning, binning);
            if (res != Primitives.ShadingReferenceError.Success)
            {
                throw new Exception(res.ToString());
            }

            // The serialized reference is delivered as an image one row high and as wide as the
            // data in bytes, with an unknown pixel type.
            Zenlelio.Micro.Cameras.Primitives.CameraImageStream shadingReferenceData =
                this.PrepareImage();
            if (null != shadingReferenceData)
            {
                shadingReferenceData.AcquisitionTime =
                    acquiredImage.AcquisitionTime;

                BinaryData references = this.shadingReference.GetBinaryData();
                shadingReferenceData.Initialize((int)references.Length, 1, PixelType.None);
                shadingReferenceData.Image2d.BeginAccess();
                try
                {
                    references.CopyDataTo(
                        shadingReferenceData.Image2d.GetDataBuffer(),
                        references.Length);
                }
                finally
                {
                    shadingReferenceData.Image2d.EndAccess();
                }

                this.DeliverImage(shadingReferenceData);

                // The reference is marked loaded only when the delivery image could be prepared.
                this.shadingReference.HasShadingFile = true;
            }

            // update progress to indicate end of acquisition
            this.SetProgress(progress, progress);
        }

        /// <summary>Acquires black reference data.</summary>
        /// <param name="parameters">camera parameters to be applied.</param>
        private void AcquireBlackReference(CameraParameterCollection parameters)
        {
            // for the integration of debug logging
            int mini = 0;
            // Statistics collected only for debug logging with bit 8.
            int maxi = 0;
            int meani = 0;
            double sigf = 0;

            // Starts from a fresh reference carrying the default factors.
            this.InitializeBlackReference();
            System.Windows.Rect cameraMax = parameters.MaxFrame;
            var geometry = new CameraGeometry(
                (int)cameraMax.Width,
                (int)parameters.MaxFrame.Height,
                parameters.ImageOrientation);
            geometry.CameraOrientation = parameters.CameraOrientation;
            geometry.ImageOrientation = parameters.ImageOrientation;
            int maxWidth = (int)(geometry.CameraMaxFrame.Width);
            int maxHeight = (int)(geometry.CameraMaxFrame.Height);
            int binning = 1;
            if (parameters.HasBinning)
            {
                binning = (int)parameters.Binning.Width;
            }

            int pixelBitDepth = parameters.ValidBits;
            bool useLinearGain = parameters.HasLinearGain && parameters.IsLinearGainEnabled;
            // The reference records whether it was acquired with linear gain. Decoder preparation
            // compares this with the current mode.
            this.blackReference.UseLinearGainReference = useLinearGain;

            bool rgb = (parameters.HasColorMode &&
                parameters.ColorMode == CameraParameterCollection.RGBColorMode);
            PixelType idealCameraPixelType = parameters.CameraPixelType;

            // Buffers are sized for the full sensor, camera pixel type and valid bits. Errors
            // abort.
            Zenlelio.Micro.Cameras.Primitives.BlackReferenceError res =
                this.blackReference.SetCameraSize(maxWidth, maxHeight,
                    idealCameraPixelType, pixelBitDepth);

            if (res != Zenlelio.Micro.Cameras.Primitives.BlackReferenceError.Success)
            {
                throw new Exception(res.ToString());
            }

            int repetitions = parameters.ReferenceImageCount;
            // Progress estimate with 33 ms overhead per frame. Three repetitions at a 1 ms minimum
            // and a 1000 ms reference exposure give 102 + 3099 + 1000 = 4201.
            double totalBiasExposure = parameters.MinExposureTime + 33.0;
            double totalDarkExposure = this.blackReference.ReferenceExposureTime + 33.0;

            // this is a rough estimate of the acquisition time
            int progress = (int)(repetitions * totalBiasExposure + repetitions
                * totalDarkExposure + 1000.0);
            this.SetProgress(progress);

            // take care to use nonbinned reference image
            if (parameters.HasBinning)
            {
                // Reference frames are acquired unbinned on the full frame.
                parameters.Binning = new Size(1.0, 1.0);
                parameters.BinningListItem = 0;
            }

            System.Windows.Rect frame = geometry.ImageMaxFrame;
            parameters.Frame = frame;
            int imageSize = maxWidth * maxHeight;
            if (rgb)
            {
                imageSize *= 3;
            }

            // get camera bias from a bias frame at minimum exposure time
            parameters.ExposureTime = parameters.MinExposureTime;

            // use this message to debug camera-adapted setting of microscope shutter etc.
            log.DebugFormat("AcquireBlackReference - bias exposure time is {0}", parameters.ExposureTime);

            // The bias frames use minimum exposure and, with linear gain, minimum gain.
            if (useLinearGain)
            {
                parameters.LinearGain = parameters.MinLinearGain;
            }

            // Bias frames are averaged into the reference's bias buffer.
            CameraImageStream acquiredImage =
                this.blackReference.BiasReference.CameraImageStream(pixelBitDepth);
            this.AcquireImagesForBlackOrShading(acquiredImage, parameters);

            // apply camera bias
            this.PerformRawImageIntensityProcessing(acquiredImage, parameters);

            // Debug bit 8 logs the bias frame statistics.
            if ((this.OptionDebugMode & 8) != 0)
            {
                // this will not work for RGB images
                acquiredImage.GetStatistics(ref mini, ref maxi, ref meani, ref sigf);
                log.DebugFormat(
                    "AcquireBlackReference - bias image min/max/avg/std {0}/{1}/{2}/{3:F2}",
                    mini, maxi, meani, sigf);
            }

            // With linear gain, a gain frame is averaged at the reference gain and still at
            // minimum exposure.
            if (useLinearGain)
            {
                // acquire the gain image using the reference gain of the black reference
                parameters.LinearGain = this.blackReference.ReferenceGain;

                CameraImageStream gainImage =
                    this.blackReference.GainReference.CameraImageStream(pixelBitDepth);
                this.AcquireImagesForBlackOrShading(gainImage, parameters);

                // apply camera bias
                this.PerformRawImageIntensityProcessing(gainImage, parameters);

                if ((this.OptionDebugMode & 8) != 0)
                {
                    // this will not work for RGB images
                    gainImage.GetStatistics(ref mini, ref maxi, ref meani, ref sigf);
                    log.DebugFormat(
                        "AcquireBlackReference - gain image min/max/avg/std {0}/{1}/{2}/{3:F2}",
                        mini, maxi, meani, sigf);
                }
            }

            // Dark frames use the reference exposure. With linear gain on, they keep the reference
            // gain set above.
            parameters.ExposureTime = this.blackReference.ReferenceExposureTime;

            // use this message to debug camera-adapted setting of microscope shutter etc.
            log.DebugFormat("AcquireBlackReference - dark exposure time is {0}", parameters.ExposureTime);

            // do not use with linear gain!
            CameraImageStream darkImage =
                this.blackReference.DarkReference.CameraImageStream(pixelBitDepth);
            this.AcquireImagesForBlackOrShading(darkImage, parameters);

            // apply camera bias
            this.PerformRawImageIntensityProcessing(darkImage, parameters);

            if ((this.OptionDebugMode & 8) != 0)
            {
                // this will not work for RGB images
                darkImage.GetStatistics(ref mini, ref maxi, ref meani, ref sigf);
                log.DebugFormat(
                    "AcquireBlackReference - dark image min/max/avg/std {0}/{1}/{2}/{3:F2}",
                    mini, maxi, meani, sigf);
            }

            // x1 frame is used, actual_binning is used to expand to full frame
            System.Windows.Int32Rect referenceRect = new System.Windows.Int32Rect(0, 0, maxWidth,
                maxHeight);
            // The reference covers the full sensor at 1x1, and the correction frame uses the
            // original binning.
            res = this.blackReference.SetReferenceFrame(referenceRect, 1, 1);
            if (res != Zenlelio.Micro.Cameras.Primitives.BlackReferenceError.Success)
            {
                throw new Exception(res.ToString());
            }

            res = this.blackReference.SetCorrectionFrame(referenceRect, binning, binning);
            if (res != Zenlelio.Micro.Cameras.Primitives.BlackReferenceError.Success)
            {
                throw new Exception(res.ToString());
            }

            // The serialized reference is delivered as a one-row byte image, stamped with the dark
            // frame time.
            Zenlelio.Micro.Cameras.Primitives.CameraImageStream black =
                this.PrepareImage();
            if (null != black)
            {
                black.AcquisitionTime = darkImage.AcquisitionTime;

                BinaryData references = this.blackReference.GetBinaryData();
                black.Initialize((int)references.Length, 1, PixelType.None);
                black.Image2d.BeginAccess();
                try
                {
                    references.CopyDataTo(
                        black.Image2d.GetDataBuffer(),
                        references.Length);
                }
                finally
                {
                    black.Image2d.EndAccess();
                }

                this.DeliverImage(black);
            }

            // update progress to indicate end of acquisition
            this.SetProgress(progress, progress);
        }

        /// <summary>
        /// Sets up live based on live mode.
        /// </summary>
        /// <param name="parameters">Parameters of the camera.</param>
        private void SetupLiveEnvironment(CameraParameterCollection parameters)
        {
            // The flag is true for every live mode except NoWYSIWYG.
            bool isLiveModeNoWysiwyg = !parameters.HasLiveMode || (parameters.LiveMode != (int)LiveMode.NoWYSIWYG);

            // With automatic trigger control, live runs untriggered on this collection.
            if (parameters.HasTrigger && parameters.Trigger && parameters.AutomaticTriggerControl)
            {
                parameters.Trigger = false;
            }

            ushort bias = 0;
            // Live auto exposure uses the live maximum pixel value and the current gray bias.
            this.GetCameraBias(parameters, ref bias);
            this.liveAutoExposure.Setup(
                parameters,
                this.GetMaximumPixelValue(parameters, true),
                bias);

            // Without an exposure parameter, all scaling stays neutral and nothing is divided.
            if (!parameters.HasExposureTime) // may be 0! -> do no division
            {
                this.liveWYSIWYG.MinExposure = 0.0;
                this.liveWYSIWYG.ExposureIncrement = 1.0;
                this.liveWYSIWYG.ExposureScaling = 1.0;
                this.liveAutoExposure.ExposureScaling = 1.0;
                return;
            }

            // With WYSIWYG applicable, minimum, increment, scaling, bias and live bit depth are
            // copied to the helper.
            if (this.liveWYSIWYGEnabled && isLiveModeNoWysiwyg != false)
            {
                this.liveWYSIWYG.MinExposure = parameters.MinExposureTime;
                this.liveWYSIWYG.ExposureIncrement = parameters.ExposureTimeIncrement;
                this.liveWYSIWYG.ExposureScaling = this.GetLiveExposureScaling(parameters);
                this.liveAutoExposure.ExposureScaling = this.liveWYSIWYG.ExposureScaling;
                this.liveWYSIWYG.CameraBias = this.GetBias(parameters);
                this.liveWYSIWYG.CameraBitDepth = parameters.LiveValidBits;
                if (parameters.HasAutoExposure && parameters.IsAutoExposureEnabled &&
                    parameters.AutoExposure)
                {
                    // With auto exposure on, the stored snap exposure excludes ExposureAdjust. For
                    // example, 60 ms with an adjustment of 1.2 stores 50 ms.
                    this.liveWYSIWYG.SnapExposureTime =
                        parameters.ExposureTime / this.liveAutoExposure.ExposureAdjust;
                }
                else
                {
                    this.liveWYSIWYG.SnapExposureTime = parameters.ExposureTime;
                }

                // When live is interrupted on parameter changes, the collection's exposure becomes
                // the WYSIWYG live exposure.
                if (this.InterruptLiveOnParameterChange)
                {
                    parameters.ExposureTime = this.liveWYSIWYG.LiveExposureTime;
                }

                if (Log4NetWrapperBase.IsFullLoggingLevelEnabled)
                {
                    log.DebugFormat(this.UniqueName + ".SetupLiveEnvironment: live exposure is {0:F2}",
                        parameters.ExposureTime);
                    log.DebugFormat(this.UniqueName + ".SetupLiveEnvironment: live shift is {0}",
                        this.liveWYSIWYG.LiveShiftCount);
                    log.DebugFormat(this.UniqueName + ".SetupLiveEnvironment: live bias is {0}",
                        this.liveWYSIWYG.CameraBias);
                }
            }
            else
            {
                // In NoWYSIWYG mode, or with WYSIWYG disabled, only the auto exposure scaling is
                // updated.
                this.liveAutoExposure.ExposureScaling = this.GetLiveExposureScaling(parameters);
            }
        }

        /// <summary>Measures the exposure accuracy directly with the "correct gain".
        /// Acquiring images and changing their exposure times.</summary>
        /// <param name="image">the image to be acquired</param>
        /// <param name="parameters">camera parameters</param>
        /// <param name="exposureTimeFactor">returns the measured exposure time factor</param>
        private AutoExposureResult LiveSnapAutoExposureMeasureLoop(
            Primitives.CameraImageStream image,
            CameraParameterCollection parameters,
            ref double exposureTimeFactor)
        {
            // Zero iterations return Failed without acquiring.
            int maxLoopIterations = this.liveAutoExposure.MaxExposureCount;
            AutoExposureResult loopResult = AutoExposureResult.Failed;

            // Progress reports loop step out of total while the loop runs, and is restored
            // afterwards.
            this.OverwriteSetProgress = true;
            for (int currentLoop = 0; currentLoop < maxLoopIterations; currentLoop++)
            {
                this.SetProgressOverwrite(currentLoop + 1, maxLoopIterations);
                if (!this.IsTaskActive())
                {
                    throw new CameraOperationAbortedException();
                }

                // Frames are WYSIWYG-adjusted like live frames before analysis.
                this.GetLiveSnapImageCore(image, parameters);
                if (this.liveWYSIWYGEnabled)
                {
                    this.liveWYSIWYG.AdjustLiveImage(image);
                }

                double newExposureTime = this.liveWYSIWYG.SnapExposureTime;
                double orgExposureTime = newExposureTime;

                loopResult = this.liveAutoExposure.AnalyseImage(
                    ref newExposureTime,
                    image,
                    this.GetAutoExposureFrame(parameters, image.Width, image.Height));
                // The ratio of new to old snap exposure is multiplied into the caller's factor.
                exposureTimeFactor = exposureTimeFactor * (newExposureTime / orgExposureTime);
                this.liveWYSIWYG.SnapExposureTime = newExposureTime;

                // Success or Failed ends the loop. Other results set the new live exposure and
                // prepare again, except after the last iteration.
                if (loopResult == AutoExposureResult.Success)
                {
                    break;
                }
                else if (loopResult == AutoExposureResult.Failed)
                {
                    log.Warn("CalculateAutoExposure failed");
                    break;
                }

                parameters.ExposureTime = this.liveWYSIWYG.LiveExposureTime;

                if (currentLoop < maxLoopIterations - 1)
                {
                    this.PrepareForAcquisition(parameters, true);
                }
            }

            this.SetProgressOverwrite(maxLoopIterations, maxLoopIterations);
            this.OverwriteSetProgress = false;
            return loopResult;
        }

        /// <summary>Measures exposure accuracy directly with the "correct gain". Acquiring
        /// images and changing their exposure times.</summary>
        /// <param name="parameters">Parameters of the camera.</param>
        /// <param name="image">the image to be acquired</param>
        /// <param name="newExposureTime">new exposure time</param>
        private AutoExposureResult AutoExposureMeasureLoop(
            CameraParameterCollection parameters,
            Primitives.CameraImageStream image,
            ref double newExposureTime)
        {
            // Same loop on snaps. newExposureTime carries the start value in and the last analysed
            // value out.
            int maxLoopIterations = this.snapAutoExposure.MaxExposureCount;

            this.OverwriteSetProgress = true;
            AutoExposureResult loopResult = AutoExposureResult.Failed;
            for (int currentLoop = 0; currentLoop < maxLoopIterations; currentLoop++)
            {
                if (!this.IsTaskActive())
                {
                    throw new CameraOperationAbortedException();
                }

                this.SetProgressOverwrite(currentLoop + 1, maxLoopIterations);
                this.GetSnapImageCore(image, parameters);
                loopResult = this.snapAutoExposure.AnalyseImage(
                    ref newExposureTime,
                    image,
                    this.GetAutoExposureFrame(parameters, image.Width, image.Height));
                if (loopResult == AutoExposureResult.Success)
                {
                    break;
                }
                else if (loopResult == AutoExposureResult.Failed)
                {
                    log.Warn("AutoExposureMeasureLoop failed");
                    break;
                }

                // The next iteration acquires at the new exposure. Callers read it back from
                // parameters.
                parameters.ExposureTime = newExposureTime;

                if (currentLoop < maxLoopIterations - 1)
                {
                    this.PrepareForAcquisition(parameters, false);
                }
            }

            this.SetProgressOverwrite(maxLoopIterations, maxLoopIterations);
            this.OverwriteSetProgress = false;
            return loopResult;
        }

        /// <summary>Sets exposure time for initialization of auto exposure setup</summary>
        /// <param name="parameters">Parameters of the camera.</param>
        /// <returns>Exposure time set after initialize auto exposure.</returns>
        private double InitializeSnapAutoExposure(CameraParameterCollection parameters)
        {
            // Sets up the snap auto exposure with the snap maximum pixel value and gray bias.
            double newExposureTime;
            ushort bias = 0;
            this.GetCameraBias(parameters, ref bias);
            this.snapAutoExposure.Setup(
                parameters,
                this.GetMaximumPixelValue(parameters, false),
                bias);
            // The requested exposure divided by ExposureAdjust, at least the minimum and capped at
            // 500 ms. 900 ms with an adjustment of 1.5 gives 500 ms.
            newExposureTime = Math.Max(
                parameters.ExposureTime / this.snapAutoExposure.ExposureAdjust,
                parameters.MinExposureTime);
            if (newExposureTime > 500)
            {
                newExposureTime = 500;
            }

            return newExposureTime;
        }

        /// <summary>Executes the compressed raw processing graph for the image.</summary>
        /// <param name="image">the image to be processed</param>
        private void ExecuteRawProcessingGraph(CameraImageStream image)
        {
            // The compressed graph is started, fed one image, waited for and stopped on every
            // call, unlike the persistent pre and post graphs.
            if (this.compressedRawProcessingGraph != null)
            {
                // Reset before starting, so only this image's completion ends the wait.
                this.compressedRawFinishedEvent.Reset();

                this.compressedRawProcessingGraph.PrepareStart();
                this.compressedRawProcessingGraph.Start();

                CameraProcessingItem pitem = new CameraProcessingItem(image);
                this.compressedRawProcessingGraph.AddProcessingItem(pitem);

                bool isTaskCancelled = false;
                bool isFinished = false;
                do
                {
                    isTaskCancelled = !this.IsTaskActive();
                    isFinished = this.compressedRawFinishedEvent.WaitOne(GraphStopDelay);
                }
                while (!isFinished && !isTaskCancelled);

                this.compressedRawProcessingGraph.PrepareStop();
                this.compressedRawProcessingGraph.Stop(true);

                // An extra pause follows when the graph was stopped before finishing.
                if (!isFinished)
                {
                    Thread.Sleep(GraphStopDelay);
                }
            }

            // A stopped task aborts even when the graph finished.
            if (!this.IsTaskActive())
            {
                throw new CameraOperationAbortedException();
            }
        }

        /// <summary>Updates raw processing graph parameters.</summary>
        /// <param name="parameters">camera parameters</param>
        /// <param name="gain">gain factor</param>
        /// <param name="forLive">indicates that the raw image is from live mode, in which
        /// case the image quality, LUT etc. is more important than component handling</param>
        private void UpdateRawProcessingGraph(CameraParameterCollection parameters, double gain, bool forLive)
        {
            // Configures only the filters PrepareRawProcessingGraph left active, with per-image
            // data.
            if (this.compressedRawProcessingGraph != null)
            {
                bool debugBlackImages =
                    (this.OptionDebugMode & 8) == 0 ? false : true;
                bool debugShadingReference =
                    (this.OptionDebugMode & 16) == 0 ? false : true;

                System.Windows.Rect cameraMax = parameters.MaxFrame;
                var geometry = new CameraGeometry(
                    (int)cameraMax.Width,
                    (int)parameters.MaxFrame.Height,
                    parameters.ImageOrientation);
                geometry.CameraOrientation = parameters.CameraOrientation;
                geometry.ImageOrientation = parameters.ImageOrientation;
                // Live images take frame and binning from the live clone, as in the direct path.
                if (forLive && this.liveParameters != null)
                {
                    geometry.ImageFrame = this.liveParameters.Frame;
                    geometry.ImageBinning = this.liveParameters.Binning;
                }
                else
                {
                    geometry.ImageFrame = parameters.Frame;
                    geometry.ImageBinning = parameters.Binning;
                }

                int validBits = forLive ? parameters.LiveValidBits : parameters.ValidBits;

                foreach (IProcessingFilter filter in this.compressedRawProcessingGraph.Filters)
                {
                    if (filter.Name == "ColorFilter")
                    {
                        if (filter.IsActive)
                        {
                            ((RawColorProcessingFilter)filter).InputProfile = parameters.CameraProfile;
                        }
                    }
                    else if (filter.Name == "LookupFilter")
                    {
                        if (filter.IsActive)
                        {
                            CameraLookUpTable preProResult = new CameraLookUpTable();
                            // The pre-LUT is parsed fresh from the parameter text for every image.
                            preProResult.LoadFromXmlString(parameters.Value("PreProcessingLUT"));
                            ((RawLookupTableFilter)filter).RawLookupTable = preProResult;
                        }
                    }
                    else if (filter.Name == "BlackFilter")
                    {
                        // The black filter gets the geometry, the current reference, the gain mode
                        // and the exposure. Debug bit 8 adds statistics.
                        if (filter.IsActive)
                        {
                            ((RawBlackReferenceFilter)filter).Geometry = geometry;
                            ((RawBlackReferenceFilter)filter).BlackReference = this.blackReference;
                            ((RawBlackReferenceFilter)filter).UseLinearGain(parameters.LinearGain, parameters.HasLinearGain && parameters.IsLinearGainEnabled);
                            ((RawBlackReferenceFilter)filter).ExposureTime = parameters.ExposureTime;
                            ((RawBlackReferenceFilter)filter).LogStatistics = debugBlackImages;
                        }
                    }
                    else if (filter.Name == "ShadingFilter")
                    {
                        if (filter.IsActive)
                        {
                            // The shading bias is refreshed from current parameters before the
                            // filter gets the reference.
                            if (parameters.HasColorMode && parameters.ColorMode ==
                                CameraParameterCollection.RGBColorMode)
                            {
                                ushort red, green, blue;
                                red = green = blue = 0;
                                this.GetCameraBias(parameters, ref red, ref green, ref blue);
                                this.shadingReference.SetBias(red, green, blue);
                            }
                            else
                            {
                                ushort gray = 0;
                                this.GetCameraBias(parameters, ref gray);
                                this.shadingReference.SetBias(gray);
                            }

                            ((RawShadingReferenceFilter)filter).Geometry = geometry;
                            ((RawShadingReferenceFilter)filter).LogStatistics = debugShadingReference;
                            ((RawShadingReferenceFilter)filter).ShadingReference = this.shadingReference;
                        }
                    }
                    else if (filter.Name == "NoiseFilter")
                    {
                        if (filter.IsActive)
                        {
                            ((RawNoiseFilter)filter).Threshold = parameters.NoiseFilterThreshold;
                        }
                    }
                    else if (filter.Name == "SharpenFilter")
                    {
                        if (filter.IsActive)
                        {
                            ((RawUnsharpMaskFilter)filter).UnsharpMask.State =
                                parameters.UnsharpMaskState;
                            ((RawUnsharpMaskFilter)filter).UnsharpMask.ValidBits =
                                validBits;
                        }
                    }
                    else if (filter.Name == "VisualizationFilter")
                    {
                        CameraLookUpTable options = new CameraLookUpTable();
                        options.Reset();
                        if (parameters.HasBrightness && parameters.IsBrightnessEnabled)
                        {
                            options.Brightness = parameters.Brightness;
                        }

                        if (parameters.HasContrast && parameters.IsContrastEnabled)
                        {
                            options.Contrast = parameters.Contrast;
                        }

                        if (parameters.HasGamma && parameters.IsGammaEnabled)
                        {
                            options.Gamma = parameters.Gamma;
                        }

                        options.PixelBitDepth = validBits;
                        options.Gain = gain;

                        options.PixelBias = this.GetBias(parameters);
                        options.Offset = this.GetBias(parameters);

                        // The visualization table is rebuilt with the current gain, and may be
                        // switched off when UseTable is false.
                        filter.IsActive = options.UseTable();
                        if (filter.IsActive)
                        {
                            ((RawLookupTableFilter)filter).RawLookupTable = options;
                        }
                    }
                    else if (filter.Name == "EventSink")
                    {
                        // ExecuteRawProcessingGraph waits on this event.
                        this.compressedRawFinishedEvent = ((EventFilterSink)filter).FinishedEvent;
                    }
                }
            }
        }

        /// <summary>
        /// Finalizes the processing graph.
        /// </summary>
        private void FinalizeImagePostProcessing()
        {
            // Stops the persistent pre and post graphs. The compressed raw graph is stopped after
            // every image.
            if (this.preProcessingGraph != null)
            {
                this.preProcessingGraph.PrepareStop();
                this.preProcessingGraph.Stop(true);
            }

            if (this.postProcessingGraph != null)
            {
                this.postProcessingGraph.PrepareStop();
                this.postProcessingGraph.Stop(true);
            }
        }

        /// <summary>
        /// Initializes the processing graph used for live mode.
        /// </summary>
        private void InitializeLiveProcessing()
        {
            ProcessingGraph graph;

            // A discard filter set to 3, feeding an event sink.
            graph = new ProcessingGraph("LiveProcessingGraph");
            RawDiscardFilter discard = new RawDiscardFilter("DiscardFilter");
            discard.DiscardCount = 3;
            discard.IsActive = true;

            EventFilterSink sink;
            sink = new EventFilterSink("EventSink");
            sink.IsActive = true;

            graph.Add(discard, 2);
            graph.Add(sink, 1);
            graph.Connect(discard, sink);
            this.LiveProcessingGraph = graph;
        }

        /// <summary>
        /// Initializes the processing graphs used for image post- and preprocessing.
        /// </summary>
        private void InitializeImagePostProcessing()
        {
            // The pre graph runs colour, then LUT, then the sink. Both filters stay inactive until
            // PerformRawImageIntensityProcessing switches them on per image.
            this.preProcessingGraph = new ProcessingGraph("PreProcessingGraph");

            RawColorProcessingFilter colorProcFilter = new RawColorProcessingFilter("ColorFilter");
            colorProcFilter.IsActive = false;

            RawLookupTableFilter lutFilterPre = new RawLookupTableFilter("LookupFilter");
            lutFilterPre.IsActive = false;

            EventFilterSink eventSink = new EventFilterSink("EventSink");
            eventSink.IsActive = true;

            this.preProcessingGraph.Add(colorProcFilter, 3);
            this.preProcessingGraph.Add(lutFilterPre, 2);
            this.preProcessingGraph.Add(eventSink, 1);
            this.preProcessingGraph.Connect(colorProcFilter, lutFilterPre);
            this.preProcessingGraph.Connect(lutFilterPre, eventSink);

            // The graph layout is saved as XML in the camera's documents folder.
            string preGraphFile = this.GetCameraSpecificDocumentsPath() + "\\PreProcessingGraph.xml";
            this.preProcessingGraph.SaveToXmlFile("PreProcessingGraph", preGraphFile);

            // Started once and kept running for all images.
            this.preProcessingGraph.PrepareStart();
            this.preProcessingGraph.Start();

            // The raw graph chain runs colour, pre-LUT, black, shading, noise, sharpen,
            // visualization, orientation, then the sink. This is the order of the direct path.
            ProcessingGraph graph = new ProcessingGraph("RawProcessingGraph");

            colorProcFilter = new RawColorProcessingFilter("ColorFilter");
            lutFilterPre = new RawLookupTableFilter("LookupFilter");

            RawBlackReferenceFilter blackFilter = new RawBlackReferenceFilter("BlackFilter");
            RawShadingReferenceFilter shadingFilter = new RawShadingReferenceFilter("ShadingFilter");
            RawNoiseFilter noiseFilter = new RawNoiseFilter("NoiseFilter");
            RawUnsharpMaskFilter sharpFilter = new RawUnsharpMaskFilter("SharpenFilter");
            RawLookupTableFilter lutFilterPost = new RawLookupTableFilter("VisualizationFilter");
            RawOrientationFilter orientationFilter = new RawOrientationFilter("OrientationFilter");

            eventSink = new EventFilterSink("EventSink");
            eventSink.IsActive = true;

            // The filters are registered with their numbers and connected in chain order.
            graph.Add(orientationFilter, 9);
            graph.Add(lutFilterPost, 8);
            graph.Add(sharpFilter, 7);
            graph.Add(noiseFilter, 6);
            graph.Add(shadingFilter, 5);
            graph.Add(blackFilter, 4);
            graph.Add(lutFilterPre, 3);
            graph.Add(colorProcFilter, 2);
            graph.Add(eventSink, 1);
            graph.Connect(colorProcFilter, lutFilterPre);
            graph.Connect(lutFilterPre, blackFilter);
            graph.Connect(blackFilter, shadingFilter);
            graph.Connect(shadingFilter, noiseFilter);
            graph.Connect(noiseFilter, sharpFilter);
            graph.Connect(sharpFilter, lutFilterPost);
            graph.Connect(lutFilterPost, orientationFilter);
            graph.Connect(orientationFilter, eventSink);
            this.RawProcessingGraph = graph;

            string graphFile = this.GetCameraSpecificDocumentsPath() + "\\RawProcessingGraph.xml";
            graph.SaveToXmlFile("RawProcessingGraph", graphFile);

            // The post graph runs orientation, then dual camera calibration, then the sink.
            // Orientation is always active, while dual camera is switched per image.
            this.postProcessingGraph = new ProcessingGraph("PostProcessingGraph");

            orientationFilter = new RawOrientationFilter("OrientationFilter");
            orientationFilter.IsActive = true;

            RawDualCameraFilter dualCameraFilter = new RawDualCameraFilter("DualCameraFilter");

            eventSink = new EventFilterSink("EventSink");
            eventSink.IsActive = true;

            this.postProcessingGraph.Add(orientationFilter, 3);
            this.postProcessingGraph.Add(dualCameraFilter, 2);
            this.postProcessingGraph.Add(eventSink, 1);
            this.postProcessingGraph.Connect(orientationFilter, dualCameraFilter);
            this.postProcessingGraph.Connect(dualCameraFilter, eventSink);

            string postGraphFile = this.GetCameraSpecificDocumentsPath() + "\\PostProcessingGraph.xml";
            this.postProcessingGraph.SaveToXmlFile("PostProcessingGraph", postGraphFile);

            // Started once and kept running until FinalizeImagePostProcessing.
            this.postProcessingGraph.PrepareStart();
            this.postProcessingGraph.Start();
        }
    }
}
#pragma warning restore 1591
