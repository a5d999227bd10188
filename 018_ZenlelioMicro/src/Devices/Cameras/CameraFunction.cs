/*
 * Runs one camera command as a job. The device service request is sent before execution.
 * ExecuteCore then waits in half-second slices until either a request-state response ends the
 * acquisition or the job's cancel handle fires. Two DeviceManager response handlers share state
 * with the waiting thread: one stores the ImageAcquisitionData payload, and the other sets
 * acquisitionTerminated when the request finishes, is aborted or returns unreadable data. On
 * cancel, a Stop command carrying the original request id is sent. Otherwise the acquired data
 * becomes either a new single-channel document or an update of one sub-block of a supplied
 * document, with display and information channels kept in step.
 */
using System;
using System.Linq;
using Zenlelio.Micro;
using Zenlelio.Micro.Document;
using CyriTix;
using CyriTix.View;
using Zenlelio.Micro.Interfaces;
using System.Threading;

namespace Zenlelio.Micro.Devices.Cameras
{
    /// <summary>
    /// One instance holds one service request and can be executed again, since each run resets the
    /// terminated event, the acquisition data and the final document before waiting.
    /// </summary>
    public class CameraFunction : FunctionBase
    {
        /// <summary>
        /// Created once in the constructor. Its RequestId is what both response handlers and the
        /// Stop command match against.
        /// </summary>
        private ServiceRequest serviceRequest;
        /// <summary>
        /// Written by DeviceManager_ImageAcquisitionUpdated and read once the wait ends. If no
        /// matching ImageAcquisition response arrived it stays null, and no document is produced.
        /// </summary>
        private ImageAcquisitionData imageAcquisitionData;
        /// <summary>
        /// Set only by the third constructor. When it is null, ExecuteCore builds a fresh document
        /// from the acquisition data alone.
        /// </summary>
        private ImageDocument imageDocument;
        /// <summary>
        /// Result exposed through SnapImageDocument; it is null until a run that was not cancelled
        /// receives acquisition data.
        /// </summary>
        private ImageDocument finalDocument;
        /// <summary>
        /// Index of the sub-block, and of the matching display and information channel, that an
        /// acquisition writes into.
        /// </summary>
        private int imageAccessorBlockIndex;
        /// <summary>
        /// Manual-reset, so it stays signalled after a run until PreExecuteOverride resets it at the
        /// start of the next one.
        /// </summary>
        private ManualResetEvent acquisitionTerminated = new ManualResetEvent(false);
        private CameraFunction dependentFunction;
        private Action preExecutionDelegate;
        private Action postExecutionDelegate;

        /// <summary>
        /// Builds a parameterless command with no target document, so a completed run yields a
        /// newly built document.
        /// </summary>
        public CameraFunction(string commandId, string deviceId, ComponentId componentId)
        {
            HardwareCommand command = new HardwareCommand(commandId, componentId, null);
            Name = command.ToString().LocalizeFunctionName();
            serviceRequest = new ServiceRequest(deviceId, "ExecuteCommand", command);
            this.imageDocument = null;
            this.imageAccessorBlockIndex = 0;
        }

        /// <summary>
        /// Same as the parameterless form, but passes the given parameters to the command
        /// unchanged; no target document is kept.
        /// </summary>
        public CameraFunction(string commandId, string deviceId, ComponentId componentId, ParameterCollection parameters)
        {
            HardwareCommand command = new HardwareCommand(commandId, componentId, parameters);
            Name = command.ToString().LocalizeFunctionName();
            serviceRequest = new ServiceRequest(deviceId, "ExecuteCommand", command);
            this.imageDocument = null;
            this.imageAccessorBlockIndex = 0;
        }

        /// <summary>
        /// Makes sure the target document has a sub-block at imageAccessorBlockIndex and passes
        /// that sub-block's cross-process channel name to the device as ImageChannelName. For
        /// example, an empty document with index 2 receives three zero-filled sub-blocks of the
        /// given pixel type and size.
        /// </summary>
        public CameraFunction(string commandId, string deviceId, ComponentId componentId, ImageDocument imageDocument, int imageAccessorBlockIndex, PixelType pixelType, int width, int height, int componentBitCount, ParameterCollection parameters, bool restrictSharedMemorySizeToMinimum = false)
        {
            this.imageDocument = imageDocument;
            this.imageAccessorBlockIndex = imageAccessorBlockIndex;
            // The ImageChannelName parameter is added to the caller's own collection object, not
            // to a copy, unless the caller passed null.
            ParameterCollection newParameters = parameters;
            if (null == this.imageDocument)
            {
                this.imageDocument = new ImageDocument();
            }

            //
            //  Ensure that sufficient channels exist.
            //
            while (imageAccessorBlockIndex >= this.imageDocument.SubBlocks.Count)
            {
                ImageSubBlock subBlock = new ImageSubBlock(ImageSubBlock.UniqueName);
                // Math.Max keeps each dimension at least 1, so a width or height of 0 still
                // allocates a one-pixel block.
                subBlock.Initialize(pixelType, Math.Max(1, width), Math.Max(1, height), restrictSharedMemorySizeToMinimum);
                subBlock.Fill(0);
                subBlock.Bounds.SizeC = 1;
                subBlock.Bounds.StartC = this.imageDocument.SubBlocks.Count;
                this.imageDocument.SubBlocks.Add(subBlock);
            }
            if (newParameters == null)
            {
                newParameters = new ParameterCollection();
            }
            // Reads the sub-block at the index after the loop above, which guarantees that index
            // exists.
            newParameters.Add(new Parameter("ImageChannelName", this.imageDocument.SubBlocks[imageAccessorBlockIndex].CrossProcessChannelName));
            HardwareCommand command = new HardwareCommand(commandId, componentId, newParameters);
            Name = command.ToString().LocalizeFunctionName();
            serviceRequest = new ServiceRequest(deviceId, "ExecuteCommand", command);
        }

        /// <summary>
        /// Another camera function started asynchronously at the start of ExecuteCore. It is
        /// cancelled on user abort and waited for before ExecuteCore returns.
        /// </summary>
        public CameraFunction DependentFunction
        {
            set { this.dependentFunction = value; }
            get { return dependentFunction; }
        }

        /// <summary>
        /// Document built or updated by the most recent run; null after a cancel or when no
        /// acquisition data arrived.
        /// </summary>
        public ImageDocument SnapImageDocument
        {
            get { return finalDocument; }
        }

        public ServiceRequest SnapServiceRequest
        {
            get { return serviceRequest; }
        }

        public Action PreExecutionDelegate
        {
            get { return this.preExecutionDelegate; }
            set { this.preExecutionDelegate = value; }
        }

        public Action PostExecutionDelegate
        {
            get { return this.postExecutionDelegate; }
            set { this.postExecutionDelegate = value; }
        }

        /// <summary>
        /// When true, post-processing of a supplied document runs on the executing thread instead
        /// of on the document's creating dispatcher.
        /// </summary>
        public bool DoNotDispatchImagePostProcessing { get; set; }

        /// <summary>
        /// Wraps ExecuteCore between the optional pre and post delegates; if ExecuteCore throws,
        /// the post delegate is not reached.
        /// </summary>
        internal sealed override void InternalExecuteCore()
        {
            PreExecuteCoreOverride();
            ExecuteCore();
            PostExecuteCoreOverride();
        }

        /// <summary>
        /// Both handlers are subscribed, and the run state is reset, before the request is sent, so a
        /// response that arrives right after sending is not missed. Removing before adding keeps a
        /// single subscription across repeated executions.
        /// </summary>
        protected override void PreExecuteOverride()
        {
            base.PreExecuteOverride();
            // Clears a signal left from a previous run; without this, WaitAny would return at
            // once.
            acquisitionTerminated.Reset();
            imageAcquisitionData = null;
            DeviceManager.Instance.ServiceResponseAvailable -= DeviceManager_ServiceRequestStateChanged;
            DeviceManager.Instance.ServiceResponseAvailable += DeviceManager_ServiceRequestStateChanged;
            DeviceManager.Instance.ServiceResponseAvailable -= DeviceManager_ImageAcquisitionUpdated;
            DeviceManager.Instance.ServiceResponseAvailable += DeviceManager_ImageAcquisitionUpdated;
            if (null != serviceRequest)
            {
                DeviceManager.Instance.SendServiceRequest(serviceRequest);
            }
        }

        /// <summary>
        /// Blocks until the acquisition ends or is cancelled. It then sends Stop, builds a new
        /// document, or updates the supplied one, and finally waits for any dependent function.
        /// </summary>
        protected override void ExecuteCore()
        {
            if (null != this.dependentFunction)
            {
                this.dependentFunction.ExecuteAsync();
            }

            this.finalDocument = null;

            bool userAborted = false;
            // Loops until one handle is signalled; a 500 ms timeout just repeats the wait.
            while (true)
            {
                //  Wait for any of the handles to signal in a fixed time interval.
                int waitHandleIndex = WaitHandle.WaitAny(new WaitHandle[] { acquisitionTerminated, ((IGetJobHandles)this).GetCancelHandle() }, 500);
                // Index 0 means the acquisition ended (finished, aborted or invalid response), and
                // index 1 is the job's cancel handle. When both are set, WaitAny returns the lower
                // index, so termination wins over cancel.
                if (waitHandleIndex == 0)
                {
                    userAborted = false;
                    break;
                }
                else if (waitHandleIndex == 1)
                {
                    //  Indicate user aborted.
                    userAborted = true;
                    break;
                }
            }

            // Both handlers are detached once the wait ends, so later responses no longer change
            // imageAcquisitionData.
            DeviceManager.Instance.ServiceResponseAvailable -= DeviceManager_ImageAcquisitionUpdated;
            DeviceManager.Instance.ServiceResponseAvailable -= DeviceManager_ServiceRequestStateChanged;

            if (userAborted)
            {
                if (null != this.dependentFunction)
                {
                    this.dependentFunction.Cancel();
                }

                // The Stop command targets the same component and device as the original request
                // and carries that request's id.
                ParameterCollection parameters = new ParameterCollection();
                parameters.Add(new Parameter(ServiceRequest.DeviceParameterServiceRequestId, serviceRequest.RequestId));
                // The cast holds because every constructor sets the payload to a HardwareCommand.
                HardwareCommand command = new HardwareCommand("Stop", ((HardwareCommand)serviceRequest.Payload).ComponentId, parameters);
                ServiceRequest cancelServiceRequest = new ServiceRequest(serviceRequest.SenderId, "ExecuteCommand", command);
                DeviceManager.Instance.SendServiceRequest(cancelServiceRequest);
            }
            else if (null != this.imageAcquisitionData)
            {
                // Null only for the first two constructors; a single-channel document is then
                // built purely from the acquisition data.
                var document = this.imageDocument;
                if (null == document)
                {
                    var pixelType = this.imageAcquisitionData.PixelType;
                    var componentBitCount = PixelHelper.GetComponentBitCount(pixelType);
                    document = new ImageDocument();
                    // tmp serves only as a template: imageSubBlock is initialized from it with the
                    // bounds, minimum and maximum modes.
                    var tmp = new ImageSubBlock(this.imageAcquisitionData.ImageName);
                    tmp.Initialize(pixelType, this.imageAcquisitionData.SizeX, this.imageAcquisitionData.SizeY);
                    var imageSubBlock = new ImageSubBlock();
                    imageSubBlock.InitializeFrom(tmp, ImageSubBlockInitializeModes.Bounds | ImageSubBlockInitializeModes.InitializeMinimum | ImageSubBlockInitializeModes.InitializeMaximum);
                    // Metadata is applied to the sub-block before it is added to the document.
                    SetMetadata(document, imageSubBlock);
                    document.SubBlocks.Add(imageSubBlock);
                    // Creates one black-and-white display channel whose low and high levels are
                    // set from the acquired pixel type's component bit count.
                    document.Metadata.DisplaySetting.Channels.SetSize(1);
                    var channel = document.Metadata.DisplaySetting.Channels[0];
                    channel.ColorMode = ChannelColorModes.BlackAndWhite;
                    channel.AdjustLowAndHigh(componentBitCount, pixelType);
                    var imageMetadata = document.Metadata.Information.Image;
                    // The information channel is tied to the display channel's id and given the
                    // same bit count and pixel type.
                    imageMetadata.Dimensions.Channels.OpenAndInitialize(channel.Id, componentBitCount, pixelType);
                    imageMetadata.PixelType = pixelType;
                    imageMetadata.ComponentBitCount = componentBitCount;
                }
                else if (this.imageDocument.SubBlocks.Count > this.imageAccessorBlockIndex)
                {
                    var targetSubBlock = this.imageDocument.SubBlocks[this.imageAccessorBlockIndex];
                    // sameImageFormat stays true only when the pixel type and size match, there
                    // are at least as many display channels as sub-blocks, and the document bounds
                    // are valid in X and Y. Only a memory-changed notice is then raised. For
                    // example, a 1024x1024 target receiving a 2048x2048 image takes the
                    // reinitialize path.
                    var sameImageFormat = true;
                    if (targetSubBlock.PixelType != this.imageAcquisitionData.PixelType)
                    {
                        sameImageFormat = false;
                    }
                    else if (targetSubBlock.Bounds.SizeX != this.imageAcquisitionData.SizeX || targetSubBlock.Bounds.SizeY != this.imageAcquisitionData.SizeY)
                    {
                        sameImageFormat = false;
                    }
                    else if (this.imageDocument.Metadata.DisplaySetting.Channels.Count < this.imageDocument.SubBlocks.Count)
                    {
                        sameImageFormat = false;
                    }
                    else if (!this.imageDocument.Bounds.ValidX || !this.imageDocument.Bounds.ValidY)
                    {
                        sameImageFormat = false;
                    }
                    // A closure, so it can run either inline or on the creating dispatcher. It
                    // captures this run's targetSubBlock and sameImageFormat.
                    ImagePostProcessingDelegate postProcessing = delegate ()
                    {
                        SetMetadata(this.imageDocument, targetSubBlock);
                        if (sameImageFormat)
                        {
                            // Pixels were written in place, so only a memory change is announced
                            // and the thumbnail is refreshed.
                            this.imageDocument.RaiseDataChanged(new DataChangedEventArgs(DataChangeHints.Pixels));
                            this.imageDocument.InvalidateThumbnail();
                        }
                        else
                        {
                            // Set when a newly assigned channel's acquisition bit depth differs
                            // from its sub-block's component bit count; it adds DataReplaced to
                            // the change hints.
                            var replaceImage = false;
                            var subBlock = this.imageDocument.SubBlocks[this.imageAccessorBlockIndex];
                            // Takes the acquired size and, when the acquisition names a dimension,
                            // moves that dimension's start to the acquired index before the
                            // sub-block is reinitialized.
                            var bounds = subBlock.Bounds;
                            bounds.SizeX = this.imageAcquisitionData.SizeX;
                            bounds.SizeY = this.imageAcquisitionData.SizeY;
                            var dimensionIndex = this.imageAcquisitionData.IndexDimension;
                            if (dimensionIndex != ImageDimension.None)
                            {
                                bounds.SetStart(dimensionIndex, this.imageAcquisitionData.IndexValue);
                            }
                            var pixelType = this.imageAcquisitionData.PixelType;
                            subBlock.Reinitialize(pixelType, bounds, bounds);
                            //  Check if the subblock's metadata exists
                            if (this.imageDocument.SubBlocks.Count != this.imageDocument.Metadata.DisplaySetting.Channels.Count)
                            {
                                // Adds black-and-white display channels only for sub-blocks that
                                // have none yet, and leaves existing channels untouched. For
                                // example, with three sub-blocks and one channel, channels 1 and 2
                                // are added.
                                var oldChannelCount = this.imageDocument.Metadata.DisplaySetting.Channels.Count;
                                this.imageDocument.Metadata.DisplaySetting.Channels.SetSize(this.imageDocument.SubBlocks.Count);
                                for (var i = oldChannelCount; i < this.imageDocument.SubBlocks.Count; ++i)
                                {
                                    var channel = this.imageDocument.Metadata.DisplaySetting.Channels[i];
                                    channel.ColorMode = ChannelColorModes.BlackAndWhite;
                                    var subBlock1 = this.imageDocument.SubBlocks[i];
                                    var componentBitCount = PixelHelper.GetComponentBitCount(subBlock1.PixelType);
                                    if (channel.AcquisitionBitDepth != componentBitCount)
                                    {
                                        replaceImage = true;
                                    }
                                    channel.AdjustLowAndHigh(componentBitCount, pixelType);
                                }
                            }
                            else
                            {
                                // Channel and sub-block counts match, so only the target index's
                                // channel is reset.
                                var channel = this.imageDocument.Metadata.DisplaySetting.Channels[this.imageAccessorBlockIndex];
                                channel.ColorMode = ChannelColorModes.BlackAndWhite;
                                var subBlock1 = this.imageDocument.SubBlocks[this.imageAccessorBlockIndex];
                                var componentBitCount = PixelHelper.GetComponentBitCount(subBlock1.PixelType);
                                if (channel.AcquisitionBitDepth != componentBitCount)
                                {
                                    replaceImage = true;
                                }
                                channel.AdjustLowAndHigh(componentBitCount, pixelType);
                            }
                            var infoImageMetadata = this.imageDocument.Metadata.Information.Image;
                            if (this.imageDocument.SubBlocks.Count != infoImageMetadata.Dimensions.Channels.Count)
                            {
                                // Applies the same growth rule to the information channels,
                                // copying each new sub-block's pixel type and bit count.
                                var oldChannelCount = infoImageMetadata.Dimensions.Channels.Count;
                                infoImageMetadata.Dimensions.Channels.SetSize(this.imageDocument.SubBlocks.Count);
                                for (var i = oldChannelCount; i < this.imageDocument.SubBlocks.Count; ++i)
                                {
                                    var channel = infoImageMetadata.Dimensions.Channels[i];
                                    var subBlock1 = this.imageDocument.SubBlocks[i];
                                    channel.PixelType = subBlock1.PixelType;
                                    channel.ComponentBitCount = PixelHelper.GetComponentBitCount(subBlock1.PixelType);
                                }
                            }
                            else
                            {
                                // Counts match, so only the target sub-block's information channel
                                // is refreshed.
                                var channel = infoImageMetadata.Dimensions.Channels[this.imageAccessorBlockIndex];
                                var subBlock1 = this.imageDocument.SubBlocks[this.imageAccessorBlockIndex];
                                channel.PixelType = subBlock1.PixelType;
                                channel.ComponentBitCount = PixelHelper.GetComponentBitCount(subBlock1.PixelType);
                            }
                            // Bounds are recalculated after the sub-block changed size. The hints
                            // then report array, dimension, representation and object changes.
                            this.imageDocument.InvalidateThumbnail();
                            this.imageDocument.RecalculateBounds();
                            var flags = DataChangeHints.ArrayChanged | DataChangeHints.DimensionCountChanged | DataChangeHints.DimensionChanged
                                | DataChangeHints.RepresentationChanged | DataChangeHints.ObjectChanged;
                            if (replaceImage)
                            {
                                flags |= DataChangeHints.DataReplaced;
                            }
                            this.imageDocument.RaiseDataChanged(new DataChangedEventArgs(flags));
                        }
                    };
                    // The closure runs inline here; otherwise it is handed to the document's
                    // creating dispatcher.
                    if (DoNotDispatchImagePostProcessing)
                    {
                        postProcessing();
                    }
                    else
                    {
                        this.imageDocument.CreatingDispatcher.Invoke(postProcessing);                    
                    }
                }
                // Also set when the target index is out of range; the supplied document is then
                // returned unchanged.
                this.finalDocument = document;
            }

            // Blocks until the dependent function's completion handle is set, including after a
            // cancel.
            if (null != this.dependentFunction)
            {
                ((IGetJobHandles)this.dependentFunction).GetIsCompleteHandle().WaitOne();
            }
        }

        private void PreExecuteCoreOverride()
        {
            if(null != this.preExecutionDelegate)
            {
                this.preExecutionDelegate();
            }
        }

        private void PostExecuteCoreOverride()
        {
            if(null != this.postExecutionDelegate)
            {
                this.postExecutionDelegate();
            }
        }

        /// <summary>
        /// Does nothing without acquisition metadata. The hardware setting storage is assigned to
        /// the document and also supplies the sub-block's stage and focus positions. The
        /// information XML is loaded into the document, while the first information channel's pixel
        /// type and bit count from before the load are kept.
        /// </summary>
        private void SetMetadata(ImageDocument imageDocument, ImageSubBlock subBlock)
        {
            if (this.imageAcquisitionData == null || this.imageAcquisitionData.Metadata == null)
            {
                return;
            }
            if (this.imageAcquisitionData.Metadata.HasHardwareSettingStorage)
            {
                imageDocument.Metadata.HardwareSettingStorage = this.imageAcquisitionData.Metadata.HardwareSettingStorage;
                this.SetSubBlockMetadata(subBlock);
            }
            if (this.imageAcquisitionData.Metadata.HasInformation)
            {
                // Captured before the load. If the loaded XML has channels, the old pixel type and
                // bit count are copied into the first one; if it has none, the old channel object
                // is placed back at index 0.
                var channel = imageDocument.Metadata.Information.Image.Dimensions.Channels.Count > 0 ? imageDocument.Metadata.Information.Image.Dimensions.Channels[0] : null;
                imageDocument.Metadata.Information.LoadFromXmlString(this.imageAcquisitionData.Metadata.Information.Xml);
                if (null != channel)
                {
                    if (imageDocument.Metadata.Information.Image.Dimensions.Channels.Count > 0)
                    {
                        var channel0 = imageDocument.Metadata.Information.Image.Dimensions.Channels[0];
                        channel0.PixelType = channel.PixelType;
                        channel0.ComponentBitCount = channel.ComponentBitCount;
                    }
                    else
                    {
                        imageDocument.Metadata.Information.Image.Dimensions.Channels.SetAt(0, channel);
                    }
                } 
            }
        }

        /// <summary>
        /// Copies the acquisition time, then stage X, stage Y and focus positions from the hardware
        /// storage. A missing Position value reads as 0.0, and a component missing from the storage
        /// leaves that position unchanged.
        /// </summary>
        private void SetSubBlockMetadata(ImageSubBlock subBlock)
        {
            if(null == this.imageAcquisitionData)
            {
                return;
            }
            subBlock.Metadata.AcquisitionTime = this.imageAcquisitionData.AcquisitionTime;
            if (this.imageAcquisitionData.Metadata != null && this.imageAcquisitionData.Metadata.HasHardwareSettingStorage)
            {
                IXStorage hardwareSettings = this.imageAcquisitionData.Metadata.HardwareSettingStorage;
                IXStorage element = hardwareSettings.FindElementById(ComponentIds.StageAxisX.Id);
                if (element != null)
                {
                    var position = element.GetElementValue("Position", 0.0);
                    subBlock.Metadata.StageXPosition = position;
                }
                element = hardwareSettings.FindElementById(ComponentIds.StageAxisY.Id);
                if (element != null)
                {
                    var position = element.GetElementValue("Position", 0.0);
                    subBlock.Metadata.StageYPosition = position;
                }
                element = hardwareSettings.FindElementById(ComponentIds.Focus.Id);
                if (element != null)
                {
                    var position = element.GetElementValue("Position", 0.0);
                    subBlock.Metadata.FocusPosition = position;
                }
            }
        }

        /// <summary>
        /// Only ServiceRequestState responses for this function's request count. Progress is
        /// reported against 100. Finished, Aborted or an unreadable payload sets
        /// acquisitionTerminated, and the last two also set LastError. Other states are ignored.
        /// </summary>
        private void DeviceManager_ServiceRequestStateChanged(object sender, ServiceResponseAvailableEventArgs e)
        {
            if (e.Response.Id != "ServiceRequestState")
            {
                return;
            }
            if (e.Response.RequestId != serviceRequest.RequestId)
            {
                return;
            }
            var state = e.Response.GetPayload<ServiceRequestState>();
            if (null == state)
            {
                // The event is still set, so ExecuteCore stops waiting instead of looping until
                // cancel.
                LastError = new Exception(string.Format("{0} : {1}", Name, "Invalid service response data."));
                acquisitionTerminated.Set();
                return;
            }
            switch (state.State)
            {
                case ServiceRequestStateType.Progress:
                    SetProgress(state.Progress, 100.0, "CameraFunction Progress");
                    break;
                case ServiceRequestStateType.Complete:
                    acquisitionTerminated.Set();
                    break;
                case ServiceRequestStateType.Error:
                    LastError = new Exception(string.Format("{0} : {1}", Name, state.Error));
                    acquisitionTerminated.Set();
                    break;
            }
        }

        /// <summary>
        /// Keeps the payload of the latest ImageAcquisition response for this request; a later
        /// response overwrites an earlier one.
        /// </summary>
        private void DeviceManager_ImageAcquisitionUpdated(object sender, ServiceResponseAvailableEventArgs e)
        {
            if (e.Response.Id != "ImageAcquisition")
            {
                return;
            }
            if (e.Response.RequestId != serviceRequest.RequestId)
            {
                return;
            }
            imageAcquisitionData = e.Response.GetPayload<ImageAcquisitionData>();
        }

        /// <summary>
        /// Signature of the post-processing closure built in ExecuteCore.
        /// </summary>
        private delegate void ImagePostProcessingDelegate();
    }
}
