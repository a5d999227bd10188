/*
 * Drives one camera through EDSDK on behalf of the Camera base class. The constructor finds the
 * device whose ID matches. InitializeCore opens a session, writes default settings and fills the
 * parameter collection with the camera's shutter, ISO, metering, resolution, white-balance and
 * picture-style options; SetParameters later writes the user's choices back one property at a
 * time. Live frames are pulled synchronously by GetLiveImage. Snaps are asynchronous: GetSnapImage
 * presses the shutter and polls snapReady, which the SDK object callback sets once DownloadImage
 * has filled snapStream. Every SDK call returns a uint status that gates the next step, and a
 * non-OK status left at the end of an operation is thrown as CanonAPIException.
 */
#region Using directives.

using System;
using System.IO;
using System.Drawing;
using System.Windows;
using System.Threading;
using System.Runtime.InteropServices;
using System.Collections.Generic;

using CyriTix;
using Zenlelio.Micro.Devices;
using Zenlelio.Micro.Diagnostics;
using Zenlelio.Micro.Cameras.Primitives;
using EDSDKLib;

#endregion Using directives.

namespace Zenlelio.Micro.Cameras.CanonSLRCam
{
    /// <summary>
    /// Represents
    /// </summary>
    internal class CanonSLRCamDriver : Camera
    {
        #region Fields.

        /// <summary>
        /// Bytes skipped at the start of the BMP produced by Convert8BitStreamToByteArray before
        /// pixel data is copied. A BMP file header is 14 bytes and its info header is 40, so only
        /// pixel rows reach the image buffer.
        /// </summary>
        private const int BitmapFileHeaderSize = 54;

        /// <summary>
        /// Resolution chosen by the last SetParameters call. DownloadImage reads it later, on the
        /// SDK callback, to pick the snap pixel type and to decide whether to decode JPEG data. It
        /// holds the enum's default value until SetParameters first runs.
        /// </summary>
        private CanonSLRStatics.ResolutionType resolution;
        /// <summary>
        /// Handshake flag between two threads. GetSnapImage clears it and then polls it, and
        /// DownloadImage sets it on every exit path, so the wait also ends when the download fails.
        /// </summary>
        private bool snapReady;
        /// <summary>
        /// Exception text captured by DownloadImage, which resets it to empty at the start of every
        /// download. GetSnapImage treats any non-empty value as a failed snap.
        /// </summary>
        private string snapErrorMsg;
        /// <summary>
        /// SDK image reference from the most recent download. DownloadImage releases the previous
        /// reference before creating a new one, and the finalizer releases whatever remains.
        /// </summary>
        private IntPtr snapImageRef;

        /// <summary>
        /// Directory prefix that SetParameters joins to a file name when a profile index of 2 or
        /// more is selected; the constructor sets it to empty.
        /// </summary>
        private string iccPath;
        
        /// <summary>
        /// Orientation worked out at the start of GetSnapImage. It is kept in a field so the same
        /// value is applied after the wait for the download.
        /// </summary>
        private ImageOrientation snapImageOrientation;
        /// <summary>
        /// Target stream handed from GetSnapImage to the SDK callback. DownloadImage writes its
        /// size, pixel type and pixels; when it is null the download returns status 96 and writes
        /// nothing.
        /// </summary>
        private CameraImageStream snapStream;

        /// <summary>
        /// One logger shared by all instances; the callbacks and GetSnapImage put the instance Name
        /// at the start of their messages.
        /// </summary>
        private static Zenlelio.Micro.Diagnostics.ILog2 log = Zenlelio.Micro.Diagnostics.Log4NetWrapper.GetLogger(typeof(CanonSLRCamDriver));

        #endregion Fields.

        #region Construction.

        /// <summary>
        /// The ID is stored before SearchCamera runs because the search compares each device's ID
        /// with this field. The search leaves cameraRef pointing at the match, or at zero when
        /// nothing matches. A failing SDK call in the search throws CanonAPIException from the
        /// constructor.
        /// </summary>
        public CanonSLRCamDriver(CameraManager manager, int id)
            : base(manager, id)
        {
            this.id = id;
            this.snapErrorMsg = string.Empty;
            this.snapImageRef = IntPtr.Zero;

            SearchCamera();

            // Example: a manager named Cams and id 2 give the unique name Cams_S2.
            UniqueName = manager.Name + string.Format("_S{0}", id);

            iccPath = string.Empty;

            StartUp();
        }

        /// <summary>
        /// Drops both callback delegates and frees SDK handles still held: the last snap image
        /// reference and, unless Disconnect or the Shutdown state event already zeroed cameraRef,
        /// the session and the camera reference.
        /// </summary>
        ~CanonSLRCamDriver()
        {
            this.edsObjectEventHandler = null;
            this.edsStateEventHandler = null;

            if (this.snapImageRef != IntPtr.Zero)
            {
                EDSDK.EdsRelease(this.snapImageRef);
            }

            if (this.cameraRef != IntPtr.Zero)
            {
                EDSDK.EdsCloseSession(this.cameraRef);
                EDSDK.EdsRelease(this.cameraRef);
            }
        }

        #endregion Construction.

        #region Public methods.

        /// <summary>
        /// Exposure time is hidden after the base setup because exposure is chosen here through the
        /// shutter-time list that InitializeCore builds from the camera.
        /// </summary>
        protected override void AddParameters(CameraParameterCollection parameters)
        {
            base.AddParameters(parameters);

            parameters.HasExposureTime = false;
        }

        /// <summary>
        /// Writes 0 to property 0x404 before the session is closed; InitializeCore writes 3 to the
        /// same property just after it opens the session. cameraRef is zeroed so the finalizer does
        /// not release it a second time.
        /// </summary>
        protected override void Disconnect()
        {
            if (this.cameraRef != IntPtr.Zero)
            {
                EDSDKcomWrapper.EdsSetPropertyData(cameraRef, 0x404, 0, Marshal.SizeOf(typeof(uint)), 0u);
                EDSDK.EdsCloseSession(this.cameraRef);
                EDSDK.EdsRelease(this.cameraRef);
                this.cameraRef = IntPtr.Zero;
            }
        }

        protected override void AddCommands(CameraCommands commands)
        {
            base.AddCommands(commands);

            commands.AddCommand(CameraCommands.SetWhiteBalanceAutomaticCommandKey);
            commands.AddCommand(CameraCommands.SetWhiteBalanceInteractiveCommandKey);
        }

        protected override void CalculateExposureTime(CameraParameterCollection parameters)
        {
            throw new NotImplementedException("CalculateExposureTime");
        }

        protected override void DefineBlackReference(CameraParameterCollection parameters)
        {
            throw new NotImplementedException("DefineBlackReference");
        }

        protected override void DefineShadingReference(CameraParameterCollection parameters)
        {
            throw new NotImplementedException("DefineShadingReference");
        }

        /// <summary>
        /// Pulls one live-view frame. The evf image is downloaded into a memory stream, and that
        /// stream is opened again as an image to read its size. The encoded bytes are then
        /// converted to a BMP and the pixel bytes after the header are copied into the stream's
        /// buffer. The early returns give false, but the finally block throws CanonAPIException
        /// whenever err is not OK, so a failing SDK call reaches the caller as an exception.
        /// </summary>
        protected override bool GetLiveImage(CameraImageStream cameraImageStream, CameraParameterCollection parameters)
        {
            var liveImageParameters = parameters;

            // Get the orientation of the live frame.
            var orientation = ImageOrientationHelper.Combine(parameters.CameraOrientation, ImageOrientationHelper.Inverse(parameters.ImageOrientation));

            // The buffer is filled as delivered; the orientation computed above is applied only at
            // the end, and only when ApplyImageOrientation is set.
            cameraImageStream.DataOrientation = ImageOrientation.Original;
            uint err = EDSDK.EDS_ERR_OK;

            if (parameters == null)
            {
                return false;
            }

            // With no camera reference the method returns false without calling the SDK.
            if (this.cameraRef != IntPtr.Zero)
            {
                // Every handle starts at zero so the finally block can release all of them,
                // however far the sequence got.
                IntPtr imgStreamPtr = IntPtr.Zero;
                IntPtr evfImgRef = IntPtr.Zero;
                IntPtr pinnedStreamPtr = IntPtr.Zero;
                IntPtr fullImgRef = IntPtr.Zero;
                IntPtr fullImgStreamPtr = IntPtr.Zero;
                uint ocLen = 0;

                try
                {
                    err = EDSDK.EdsCreateMemoryStream(0, out imgStreamPtr);
                    if (err == EDSDK.EDS_ERR_OK)
                    {
                        // The evf image reference is bound to the memory stream, so downloading
                        // the evf image leaves the encoded live frame in imgStreamPtr.
                        err = EDSDK.EdsCreateEvfImageRef(imgStreamPtr, out evfImgRef);
                    }
                    else
                    {
                        return false;
                    }

                    if (err == EDSDK.EDS_ERR_OK)
                    {
                        err = EDSDKcomWrapper.EdsDownloadEvfImage(cameraRef, evfImgRef);
                    }
                    else
                    {
                        return false;
                    }

                    if (err != EDSDK.EDS_ERR_OK)
                    {
                        return false;
                    }

                    // The downloaded live stream is opened again as an ordinary image reference
                    // only so EdsGetImageInfo can report its width and height.
                    err = EDSDK.EdsCreateImageRef(imgStreamPtr, out fullImgRef);

                    if (err == EDSDK.EDS_ERR_OK)
                    {
                        err = EDSDK.EdsCreateMemoryStream(0, out pinnedStreamPtr);
                    }
                    else
                    {
                        return false;
                    }

                    EDSDK.EdsImageInfo imgInfo;
                    EDSDK.EdsImageSource eis = EDSDK.EdsImageSource.FullView;

                    if (err == EDSDK.EDS_ERR_OK)
                    {
                        err = EDSDK.EdsGetImageInfo(fullImgRef, eis, out imgInfo);
                    }
                    else
                    {
                        return false;
                    }

                    if (err == EDSDK.EDS_ERR_OK)
                    {
                        // EdsGetPointer and EdsGetLength give the address and byte count of the
                        // encoded frame held in the memory stream; both are passed to the
                        // converter below.
                        err = EDSDK.EdsGetPointer(imgStreamPtr, out fullImgStreamPtr);
                    }
                    else
                    {
                        return false;
                    }

                    if (err == EDSDK.EDS_ERR_OK)
                    {
                        err = EDSDK.EdsGetLength(imgStreamPtr, out ocLen);
                    }
                    else
                    {
                        return false;
                    }

                    // Set the camera live frame/image dimensions and Zenlelio display size.
                    cameraImageStream.Height = (int)imgInfo.Height;
                    // The full-view size sets the stream dimensions. After it is mapped into image
                    // orientation, the same rectangle becomes the live, maximum-live and
                    // live-image frames, so all three cover the whole live picture.
                    cameraImageStream.Width = (int)imgInfo.Width;

                    var imgSize = FromCameraToImageOrientation(parameters, new System.Windows.Size(imgInfo.Width, imgInfo.Height));
                    var liveFrame = new Rect(imgSize);

                    liveImageParameters.LiveImageFrame = liveFrame;
                    liveImageParameters.MaxLiveImageFrame = liveFrame;
                    liveImageParameters.LiveFrame = liveFrame;

                    liveImageParameters.LiveImageByteSize = cameraImageStream.Stride * cameraImageStream.Height;

                    // Live frames are always reported as 8-bit planar RGB, whatever resolution is
                    // chosen for snaps.
                    cameraImageStream.PixelType = PixelType.Bgr24;
                    cameraImageStream.ValidBits = 8;

                    liveImageParameters.LiveImagePixelType = cameraImageStream.PixelType;
                    liveImageParameters.LiveValidBits = PixelHelper.GetBitsPerPixel(liveImageParameters.LiveImagePixelType);

                    if (err == EDSDK.EDS_ERR_OK)
                    {
                        err = EDSDK.EdsGetPointer(imgStreamPtr, out fullImgStreamPtr);
                    }

                    if (err == EDSDK.EDS_ERR_OK)
                    {
                        err = EDSDK.EdsGetLength(imgStreamPtr, out ocLen);
                    }

                    // The converter returns a whole BMP file, and the copy skips its 54 header
                    // bytes. Example: a 1056x704 frame at 24 bits has 3168-byte rows with no
                    // padding, so the BMP is 54 + 2230272 bytes and 2230272 bytes are copied.
                    var scaledImage = Convert8BitStreamToByteArray(fullImgStreamPtr, ocLen);

                    Marshal.Copy(scaledImage, BitmapFileHeaderSize, cameraImageStream.DataHandle.ImageData, scaledImage.Length - BitmapFileHeaderSize);

                    if(liveImageParameters.IsCollectionDirty)
                    {
                        parameters.MergeDirtyParameters(liveImageParameters);
                    }

                    // Fills the image metadata with the live flag true; GetSnapImage calls the
                    // same method with false.
                    this.InitializeCameraImageMetadata(cameraImageStream, parameters, true);

                    if(parameters.ApplyImageOrientation)
                    {
                        // The frame is already copied at this point, so the return value only
                        // reports whether the orientation could be applied.
                        return cameraImageStream.RealizeOrientation(orientation);
                    }
                    else
                    {
                        return true;
                    }                    
                }
                catch (ArgumentNullException e)
                {
                    // Only ArgumentNullException is logged before it is rethrown. Other exceptions
                    // pass through unlogged, and the finally block still releases the SDK handles.
                    log.ErrorFormat("{0}\t{1}\t{2}", e.Message, e.ParamName, "GetLiceImage");
                    throw;
                }
                finally
                {
                    // The handles are released before the status check, so they are freed even
                    // when that check turns the failure into an exception.
                    EDSDK.EdsRelease(imgStreamPtr);
                    EDSDK.EdsRelease(evfImgRef);
                    EDSDK.EdsRelease(fullImgRef);
                    EDSDK.EdsRelease(pinnedStreamPtr);

                    if (err != EDSDK.EDS_ERR_OK)
                    {
                        throw new CanonAPIException(err, "GetLiveImage");
                    }
                }
            }

            return false;

        }

        /// <summary>
        /// Starts a still capture and blocks until the SDK object callback has run DownloadImage.
        /// inSnapCommand stays true for the whole call, which lets HandleObjectEvents log transfers
        /// that arrive outside a snap. The wait is a 200 ms poll with progress updates. It ends
        /// when snapReady is set or when a timeout of the expected exposure plus five seconds
        /// passes; a timeout or a recorded download error throws a plain Exception.
        /// </summary>
        protected override bool GetSnapImage(CameraImageStream cameraImageStream, CameraParameterCollection parameters)
        {
            log.Debug(this.Name + "  - GetSnapImage (begin)");
            this.inSnapCommand = true;

            try
            {
                if (parameters == null)
                {
                    return false;
                }

                snapImageOrientation = ImageOrientationHelper.Combine(parameters.CameraOrientation, ImageOrientationHelper.Inverse(parameters.ImageOrientation));

                uint err = EDSDK.EDS_ERR_OK;
                // The target is published before the shutter is pressed, because the callback can
                // fire as soon as TakePicture is sent.
                snapStream = cameraImageStream;
                // Cleared before the capture so a flag left true by an earlier snap cannot end the
                // wait at once.
                this.snapReady = false;

                if (err == EDSDK.EDS_ERR_OK)
                {
                    // Three shutter-button commands are sent in turn with parameters 0x00010003,
                    // 0x00010001 and 0, each only if the one before returned OK. Status 7 or 96
                    // from this sequence is then turned into OK, so those two codes do not stop
                    // the TakePicture step.
                    err = EDSDKcomWrapper.EdsSendCommand(cameraRef, EDSDK.CameraCommand_PressShutterButton, 0x00010003);
                    if (err == EDSDK.EDS_ERR_OK)
                        err = EDSDKcomWrapper.EdsSendCommand(cameraRef, EDSDK.CameraCommand_PressShutterButton, 0x00010001);
                    if (err == EDSDK.EDS_ERR_OK)
                        err = EDSDKcomWrapper.EdsSendCommand(cameraRef, EDSDK.CameraCommand_PressShutterButton, 0);
                    if (err == 7u || err == 96u)
                        err = EDSDK.EDS_ERR_OK;
                }

                if (err == EDSDK.EDS_ERR_OK || err == 7u)
                {
                    log.Debug(this.Name + " - SendCommand(TakePicture)");
                    err = EDSDKcomWrapper.EdsSendCommand(this.cameraRef, EDSDK.CameraCommand_TakePicture, 0);
                }

                // Any other failure from the shutter or TakePicture commands throws before any
                // waiting starts.
                if (err != EDSDK.EDS_ERR_OK)
                {
                    throw new CanonAPIException(err, "GetSnapImage");
                }

                // The expected exposure defaults to 10000 when the selected index is out of range.
                // The item list and shutterTimeIds are filled together in InitializeCore, so an
                // index below the item count is also a position in the id list. The arithmetic
                // below treats the value as milliseconds.
                double expose = 10000;

                if (parameters.ShutterTime < parameters.ShutterTimeItems.Count)
                    expose = CanonSLRStatics.ShutterTimeDic[shutterTimeIds[parameters.ShutterTime]].ExposureTime;

                // The progress span is the exposure plus one second. Example: an exposure of 1000
                // gives a span of 2000 ms.
                int exposr = ((int)expose + 1000);

                DateTime startDT = DateTime.UtcNow;

                this.SetProgress(0.0, exposr);

                // TimeSpan counts 100 ns ticks, so 10000 ticks make one millisecond and the wait
                // lasts expose + 5000 ms. Example: an exposure of 500 allows up to 5.5 s; the
                // default of 10000 allows 15 s.
                DateTime timeout = DateTime.UtcNow + new TimeSpan(10000L * ((long)expose + 5000L));
                
                while (this.snapReady == false && DateTime.UtcNow < timeout)
                {
                    this.SetProgress((DateTime.UtcNow - startDT).TotalMilliseconds, exposr);
                    System.Threading.Thread.Sleep(200);
                }

                // On timeout the pending download is cancelled before a plain Exception is thrown
                // rather than CanonAPIException.
                if (!snapReady)
                {
                    EDSDK.EdsDownloadCancel(this.cameraRef);
                    string ret = "Snap timed out";
                    log.ErrorFormat("{0}", ret);
                    throw new Exception(ret);
                }

                // DownloadImage sets snapReady on failure too, so its error text has to be checked
                // separately. A non-zero compare result here simply means the message is not
                // empty.
                if (this.snapErrorMsg.Length.CompareTo(0) != 0)
                {
                    EDSDK.EdsDownloadCancel(this.cameraRef);
                    log.ErrorFormat("{0}\t{1}", this.snapErrorMsg, "DownloadImage");
                    throw new Exception(snapErrorMsg);
                }

                // Takes back the stream that DownloadImage filled through the field; it is the
                // object that was passed in.
                cameraImageStream = snapStream;

                cameraImageStream.AddToHistory("Acquired snap");

                // Snaps carry no bias offset, matching the zero set in InitializeCore.
                parameters.CameraBias = 0;

                // ValidBits follows the pixel type that DownloadImage chose: 8 for RGB8_Planar and
                // 16 for anything else.
                cameraImageStream.ValidBits = cameraImageStream.PixelType == PixelType.Bgr24 ? 8 : 16;

                if(parameters.ApplyImageOrientation)
                    cameraImageStream.RealizeOrientation(this.snapImageOrientation);

                InitializeCameraImageMetadata(cameraImageStream, parameters, false);

                log.Debug(this.Name + "  - GetSnapImage (done)");
                // err is always OK when this line is reached, because every non-OK status throws
                // earlier.
                return (err == EDSDK.EDS_ERR_OK);
            }
            finally
            {
                // Cleared in finally so a timeout or download error does not leave the callback
                // thinking a snap is still running.
                this.inSnapCommand = false;
            }
        }

        /// <summary>
        /// initialize camera
        /// </summary>
        protected override void InitializeCore(CameraParameterCollection parameters)
        {
            uint err = EDSDK.EDS_ERR_OK;
            uint imgQuality = 0x00130f0f; // Large superfine
            // 1 is the value SetParameters writes to the colour-space property for profile index
            // 0, which IntializeICC selects by default.
            uint colorSpace = 0x1;
            EDSDK.EdsCapacity capacity;

            base.InitializeCore(parameters);

            parameters.HasHDRBits = false;
            parameters.HasImageCount = false;
            parameters.HasSnapMode = false;
            parameters.HasISOSpeed = true;
            parameters.HasShutterTime = true;
            parameters.HasWhiteBalancePresets = true;
            parameters.HasMeteringModes = true;
            parameters.HasICCProfiles = true;
            parameters.CameraOrientation = ImageOrientation.Original;
            parameters.ImageOrientation = ImageOrientation.Original;

            // Open session with camera.
            err = EDSDK.EdsOpenSession(this.cameraRef);

            parameters.HasWhiteBalanceOffset = true;
            parameters.WhiteBalanceOffsetIncrement = 0.1;
            parameters.MinWhiteBalanceOffset = -3;
            parameters.MaxWhiteBalanceOffset = 3;
            parameters.IsWhiteBalanceOffsetEnabled = true;
            parameters.HasWhiteBalance = false;
            parameters.HasTemperature = false;

            // Writes 3 to property 0x404 as soon as the session is open; Disconnect writes 0 to it
            // before closing. From here on each step runs only while err is still OK, so the first
            // failure skips the remaining writes.
            if (err == EDSDK.EDS_ERR_OK)
                err = EDSDKcomWrapper.EdsSetPropertyData(this.cameraRef, 0x404, 0, Marshal.SizeOf(typeof(uint)), 3u);

            if (err == EDSDK.EDS_ERR_OK)
            {
                // Initialize Picture Style and Parameters
                err = InitializePictureStyle(parameters);
            }

            if (err == EDSDK.EDS_ERR_OK)
            {
                // Reads the exposure mode and sets automaticMode, which later decides whether the
                // shutter-time control is enabled. A mode it does not recognise throws from inside
                // TestMode.
                err = TestMode();
            }

            if (err == EDSDK.EDS_ERR_OK)
            {
                err = EDSDKcomWrapper.EdsSetPropertyData(this.cameraRef, 0x0b, 0, Marshal.SizeOf(typeof(uint)), 2u);
            }

            // Set capacity.
            if (err == EDSDK.EDS_ERR_OK)
            {
                // Presents the host as having very large free space to the SDK: int.MaxValue
                // clusters of 0x1000 bytes each.
                capacity.NumberOfFreeClusters = int.MaxValue;
                capacity.BytesPerSector = 0x1000;
                capacity.Reset = 1;
                err = EDSDK.EdsSetCapacity(this.cameraRef, capacity);
            }

            // Register object event handler
            this.edsObjectEventHandler = new EDSDK.EdsObjectEventHandler(this.HandleObjectEvents);
            // The delegate is kept in a field because unmanaged code keeps calling it, and a
            // delegate without a managed reference can be collected. ObjectEvent_All sends every
            // object event to HandleObjectEvents, which acts only on transfer requests.
            if (err == EDSDK.EDS_ERR_OK)
            {
                err = EDSDK.EdsSetObjectEventHandler(
                    this.cameraRef,
                    EDSDK.ObjectEvent_All,
                    this.edsObjectEventHandler,
                    IntPtr.Zero);
            }

            // Register event handler for camera status
            this.edsStateEventHandler = new EDSDK.EdsStateEventHandler(this.HandleStateEvents);
            // Kept in a field for the same reason as the object handler. HandleStateEvents reacts
            // only to the shutdown warning and shutdown events.
            if (err == EDSDK.EDS_ERR_OK)
            {
                err = EDSDK.EdsSetCameraStateEventHandler(
                    this.cameraRef,
                    EDSDK.StateEvent_All,
                    this.edsStateEventHandler,
                    IntPtr.Zero);
            }

            if (err == EDSDK.EDS_ERR_OK)
            {
                // Large superfine is only the starting quality; SetParameters rewrites this
                // property from the chosen resolution.
                err = EDSDKcomWrapper.EdsSetPropertyData(this.cameraRef, EDSDK.PropID_ImageQuality, 0, Marshal.SizeOf(typeof(uint)), imgQuality);
            }

            if (err == EDSDK.EDS_ERR_OK)
            {
                err = EDSDKcomWrapper.EdsSetPropertyData(this.cameraRef, 0x101, 0, Marshal.SizeOf(typeof(uint)), 0u);
            }

            if (err == EDSDK.EDS_ERR_OK)
            {
                err = EDSDKcomWrapper.EdsSetPropertyData(this.cameraRef, EDSDK.PropID_ColorSpace, 0, Marshal.SizeOf(typeof(uint)), colorSpace);
            }

            parameters.HasAdjust = false;
            parameters.HasAutoExposure = false;
            parameters.HasExposureTime = false;
            parameters.HasAutoExposureFrame = false;
            parameters.HasBlackReference = false;

            // Read shutter time options from camera and store in list
            shutterTimeIds.Clear();
            // The id list is cleared so a second initialisation does not append to old entries.
            // Each new item's index equals its position in shutterTimeIds, and SetParameters and
            // GetSnapImage depend on that.
            CameraItemCollection shutterTimeItems = new CameraItemCollection();

            EDSDK.EdsPropertyDesc stpd;
            // Only codes the camera reports that are also in ShutterTimeDic are offered. Example:
            // the camera lists five codes and three are known, so the items are numbered 0 to 2.
            // When the description read fails, the err check in the loop keeps the list empty and
            // the control hidden.
            err = EDSDKcomWrapper.EdsGetPropertyDesc(this.cameraRef, EDSDK.PropID_Tv, out stpd);

            bool stFoundKnown = false;
            for (int k = 0; k < stpd.NumElements; k++)
            {
                ShutterTimeEntry ste = null;
                if (err == EDSDK.EDS_ERR_OK && CanonSLRStatics.ShutterTimeDic.TryGetValue(stpd.PropDesc[k], out ste))
                {
                    shutterTimeItems.Add(new CameraItem(shutterTimeItems.Count, ste.ToString()));
                    shutterTimeIds.Add(stpd.PropDesc[k]);
                    stFoundKnown = true;
                }
            }

            parameters.HasShutterTime = stFoundKnown;
            parameters.ShutterTimeItems = shutterTimeItems;
            // In automatic exposure modes, which TestMode flags, the control is shown but
            // disabled, and SetParameters then skips writing shutter time.
            parameters.IsShutterTimeEnabled = stFoundKnown && !this.automaticMode;

            // Initialize shutter time from camera
            if (stFoundKnown)
            {
                // The current Tv code is read through a 4-byte unmanaged buffer, which is freed
                // before the status is checked. The code is then mapped to its list position;
                // a code that is not in the list selects item 0.
                IntPtr buffer = IntPtr.Zero;
                buffer = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(uint)));
                err = EDSDKcomWrapper.EdsGetPropertyData(cameraRef, EDSDK.PropID_Tv, 0, Marshal.SizeOf(typeof(uint)), buffer);
                int iShutter = (int)Marshal.PtrToStructure(buffer, typeof(int));
                Marshal.FreeHGlobal(buffer);
                if (err == EDSDK.EDS_ERR_OK)
                {
                    parameters.ShutterTime = Math.Max(0, shutterTimeIds.IndexOf(iShutter));
                }
            }
            CameraItemCollection newCameraItemCollection = new CameraItemCollection();

            bool bItemFound = false;
            EDSDK.EdsPropertyDesc pd;
            // ISO works like shutter time, except that items carry the dictionary's display name.
            // SetParameters finds the code again by that name instead of through a parallel id
            // list.
            err = EDSDKcomWrapper.EdsGetPropertyDesc(
                this.cameraRef,
                EDSDK.PropID_ISOSpeed,
                out pd);

            for (int i = 0; i < pd.NumElements; i++)
            {
                string name = string.Empty;

                if (CanonSLRStatics.ISOSpeedDic.TryGetValue(pd.PropDesc[i], out name))
                {
                    newCameraItemCollection.Add(new CameraItem(newCameraItemCollection.Count, name));
                    bItemFound = true;
                }
            }

            parameters.HasISOSpeed = bItemFound;
            parameters.ISOSpeedItems = newCameraItemCollection;
            parameters.IsISOSpeedEnabled = bItemFound;

            // The current ISO code is turned into its name and then into the item with the same
            // identifier. When the code is unknown, ISOSpeed keeps the value it had before.
            if (bItemFound)
            {
                uint iso = 0;
                err = EDSDK.EdsGetPropertyData(cameraRef, EDSDK.PropID_ISOSpeed, 0, out iso);

                string name = string.Empty;
                if (CanonSLRStatics.ISOSpeedDic.TryGetValue(iso, out name))
                {
                    foreach (CameraItem item in newCameraItemCollection)
                    {
                        if (item.Identifier == name)
                        {
                            parameters.ISOSpeed = item.Index;
                            break;
                        }
                    }
                }
            }

            // Features this driver does not control are switched off. RGB is the default colour
            // mode; when BW is chosen, SetPictureStyle switches to the monochrome style.
            parameters.CameraBias = 0; // no bias
            parameters.HasBinningList = false;
            parameters.HasBlackReference = false;
            parameters.HasBusSpeed = false;
            parameters.HasColorMode = true;
            parameters.IsColorModeEnabled = true;
            parameters.ColorMode = CameraParameterCollection.RGBColorMode;
            parameters.HasEMGain = false;
            parameters.HasEMGainProtection = false;
            parameters.HasLiveShutter = false;
            parameters.HasNIRMode = false;
            parameters.HasShadingReference = false;
            parameters.HasShutterMode = false;
            parameters.HasSnapShutter = false;
            parameters.HasTrigger = false;
            parameters.HasTriggerMode = false;

            // Set up the image/spatial parameters
            var deviceInfo = new EDSDK.EdsDeviceInfo();
            // A failed device-info read throws at once, unlike most steps above, because its
            // description string feeds the sensor lookup below.
            err = EDSDK.EdsGetDeviceInfo(this.cameraRef, out deviceInfo);

            if (err != EDSDK.EDS_ERR_OK)
            {
                throw new CanonAPIException(err, "Get device info failed");
            }

            int pixelWidth, pixelHeight;
            double sensorWidth, sensorHeight;
            // Sensor geometry comes from a fixed table keyed by parts of the device description.
            // An unknown description gives zeros for all four values.
            GetSensorParametersFromModelString(deviceInfo.szDeviceDescription, out pixelWidth, out pixelHeight, out sensorWidth, out sensorHeight);
            var fullFrame = new Rect(FromCameraToImageOrientation(parameters, new System.Windows.Size(pixelWidth, pixelHeight)));

            // Pixel pitch is the sensor size scaled by 1e3 and divided by the pixel count; with
            // sensor sizes in millimetres the result is in micrometres. Example: 22.2 over 4272
            // pixels gives about 5.20. The check on pixelWidth keeps the size at 0 x 0 for unknown
            // models and avoids dividing by zero.
            var pixelSize = new System.Windows.Size(0.0, 0.0);
            if (pixelWidth > 0)
            {
                pixelSize = new System.Windows.Size(sensorWidth * 1e3 / pixelWidth, sensorHeight * 1e3 / pixelHeight);
            }

            // Sub-frames are not supported, so both the maximum frame and the current frame are
            // the full sensor rectangle in image orientation.
            parameters.HasFrame = false;
            parameters.MaxImageFrame = fullFrame;
            parameters.ImageFrame = fullFrame;
            parameters.CameraPixelDistances = pixelSize;
            parameters.HasImageOrientation = true;

            parameters.HasResolution = true;
            parameters.IsResolutionEnabled = true;
            {
                // Item indexes follow the dictionary's enumeration order. SetParameters and
                // ValidateParameters map the selected item back to the enum through its display
                // name.
                var resolutionItems = new CameraItemCollection();

                foreach (var resolutionOption in CanonSLRStatics.ResolutionDic)
                {
                    resolutionItems.Add(new CameraItem(resolutionItems.Count, resolutionOption.Value));
                }

                parameters.ResolutionItems = resolutionItems;
                parameters.HasShutterOpenDelay  = false;
                parameters.HasShutterCloseDelay = false;
            }

            // The chained assignment sets both snap and live bit depths to 8.
            parameters.LiveValidBits = parameters.ValidBits = 8;

            // Get the WB presets.
            parameters.HasWhiteBalancePresets = true;
            parameters.IsWhiteBalancePresetsEnabled = true;

            // Each preset item's index is the dictionary key rather than its position in the list;
            // preset 0 is selected by default.
            CameraItemCollection newCIC = new CameraItemCollection();

            foreach (KeyValuePair<int, string> wbpreset in CanonSLRStatics.WhiteBalancePresets)
            {
                newCIC.Add(new CameraItem(wbpreset.Key, wbpreset.Value));
            }

            parameters.WhiteBalancePresetsItems = newCIC;
            parameters.WhiteBalancePreset = 0;

            IntializeICC(parameters);

            parameters.HasUnsharpMask = false;

            // Get the metering modes.
            if (err == EDSDK.EDS_ERR_OK)
            {
                // The starting value of 1 is overwritten by the read. When the read fails,
                // metering stays unconfigured and err carries the failure to the throw below.
                uint meteringModeIndex = 1;
                err = EDSDK.EdsGetPropertyData(this.cameraRef, EDSDK.PropID_MeteringMode, 0, out meteringModeIndex);
                if (err == EDSDK.EDS_ERR_OK)
                {
                    parameters.HasMeteringModes = true;
                    parameters.IsMeteringModesEnabled = true;

                    try
                    {
                        err = UpdateMeteringModes(parameters, meteringModeIndex);
                    }
                    catch (Exception e)
                    {
                        // Exceptions from UpdateMeteringModes are logged and swallowed. err keeps
                        // the value from the read above, so initialisation goes on.
                        log.ErrorFormat("{0}\t{1}", e.Message, e.InnerException != null ? e.InnerException.Message : string.Empty);
                    }
                }
            }

            if (err != EDSDK.EDS_ERR_OK)
            {
                // A failure left in err throws here, before ValidateParameters, so the parameters
                // are not normalised after a failed initialisation.
                throw new CanonAPIException(err, "Initialize");
            }

            ValidateParameters(parameters);
        }

        protected override void ResetCamera()
        {
            // silently ignore
        }

        /// <summary>
        /// SetParameters
        /// </summary>
        protected override void SetParameters(CameraParameterCollection parameters)
        {
            // Writes the parameters in a fixed order: picture style, exposure-mode check, ISO,
            // shutter time, quality, white-balance preset, colour temperature, colour space or
            // profile, then metering. Each step runs only while err is OK. The else branches
            // return early, and the finally block then throws with the failing status.
            uint err = EDSDK.EDS_ERR_OK;

            try
            {
                err = SetPictureStyle(parameters);

                // automaticMode is refreshed before shutter time is considered, so a change of
                // exposure mode on the camera is picked up.
                if (err == EDSDK.EDS_ERR_OK)
                    err = TestMode();

                CameraItemCollection lstISO = parameters.ISOSpeedItems;

                if (!lstISO.Count.Equals(0))
                {
                    if (err == EDSDK.EDS_ERR_OK)
                    {
                        long value = 0;
                        CameraItem isoItem = lstISO[parameters.ISOSpeed];

                        // The selected ISO item's name is looked up back to its SDK code. When no
                        // code matches, the ISO write is skipped and err stays OK.
                        if (CanonSLRStatics.ISOSpeedDic.FindKeyByValue(isoItem.Identifier, out value))
                        {
                            err = EDSDKcomWrapper.EdsSetPropertyData(
                                cameraRef,
                                EDSDK.PropID_ISOSpeed,
                                0,
                                Marshal.SizeOf(value),
                                value);
                        }
                    }
                    else
                    {
                        return;
                    }
                }

                // Set exposure time
                if (shutterTimeIds.Count != 0 && parameters.IsShutterTimeEnabled == true)
                {
                    if (err == EDSDK.EDS_ERR_OK)
                    {
                        long timeValue = shutterTimeIds[parameters.ShutterTime];

                        err = EDSDKcomWrapper.EdsSetPropertyData(
                            cameraRef,
                            EDSDK.PropID_Tv,
                            0,
                            Marshal.SizeOf(timeValue),
                            timeValue);
                    }
                    else
                    {
                        return;
                    }
                }

                // Set resolution
                CameraItemCollection lstResolution = parameters.ResolutionItems;

                if (!lstResolution.Count.Equals(0))
                {
                    if (err == EDSDK.EDS_ERR_OK)
                    {
                        CameraItem pic_quality = lstResolution[parameters.Resolution];

                        // An unmatched name falls back to JPEG8Bit. The result goes into the field
                        // so DownloadImage, which runs later on the SDK callback, knows how to
                        // treat the next snap.
                        if (!CanonSLRStatics.ResolutionDic.FindKeyByValue(pic_quality.Identifier, out resolution))
                        {
                            resolution = CanonSLRStatics.ResolutionType.JPEG8Bit;
                        }
                    }
                    else
                    {
                        return;
                    }
                }

                // Set image quality/size: width, height; 8-bit or 16-bit as mode.
                if (err == EDSDK.EDS_ERR_OK)
                {
                    var sz = parameters.ImageFrame.Size;
                    // Byte sizes assume three planes. Example: a 4272x2848 frame has 12166656
                    // pixels, which is 36499968 bytes at 8 bits and 72999936 bytes at 16 bits.
                    int numberOfPixels = (int)(sz.Width * sz.Height);
                    uint pictQuality;
                    
                    if (resolution == CanonSLRStatics.ResolutionType.Raw)
                    {
                        parameters.ValidBits = 16;
                        // Raw uses its own quality code; the JPEG branch uses the same
                        // large-superfine value that InitializeCore writes.
                        pictQuality = 0x00640f0f;
                        parameters.ImagePixelType = PixelType.Bgr48;
                        parameters.ImageByteSize = (numberOfPixels * 2) * 3;
                    }
                    else
                    {
                        parameters.ValidBits = 8;
                        pictQuality = 0x00130f0f;
                        parameters.ImagePixelType = PixelType.Bgr24;
                        parameters.ImageByteSize = numberOfPixels * 3;
                    }

                    parameters.CameraPixelType = parameters.ImagePixelType;
                    // For live view.
                    parameters.LiveValidBits = parameters.ValidBits;

                    // and finally set it
                    err = EDSDKcomWrapper.EdsSetPropertyData(
                        this.cameraRef,
                        EDSDK.PropID_ImageQuality,
                        0,
                        Marshal.SizeOf(pictQuality),
                        pictQuality);
                }
                else
                {
                    return;
                }

                // Set the WB Preset
                CameraItemCollection lstWBPresets = parameters.WhiteBalancePresetsItems;
                if (!lstWBPresets.Count.Equals(0))
                {
                    if (err == EDSDK.EDS_ERR_OK)
                    {
                        int value = 0;
                        CameraItem wbPreset = lstWBPresets[parameters.WhiteBalancePreset];
                        // When the selected name has no key, preset 0 is written instead and the
                        // selection moves to the item named like key 0, so the stored choice
                        // matches what the camera now uses.
                        if (CanonSLRStatics.WhiteBalancePresets.FindKeyByValue(wbPreset.Identifier, out value))
                        {
                            err = EDSDKcomWrapper.EdsSetPropertyData(
                                cameraRef,
                                EDSDK.PropID_WhiteBalance,
                                0,
                                4,
                                value);
                        }
                        else
                        {
                            err = EDSDKcomWrapper.EdsSetPropertyData(
                                cameraRef,
                                EDSDK.PropID_WhiteBalance,
                                0,
                                4,
                                0);

                            foreach (CameraItem item in parameters.WhiteBalancePresetsItems)
                            {
                                if (item.Identifier == CanonSLRStatics.WhiteBalancePresets[0])
                                {
                                    parameters.WhiteBalancePreset = item.Index;
                                    break;
                                }
                            }
                        }
                    }
                    else
                    {
                        return;
                    }
                }

                // Set the WB offset
                if (err == EDSDK.EDS_ERR_OK)
                {
                    // The offset is mapped around 5500, with every 0.1 step moving the value by
                    // 100, and adding 0.5 before the cast rounds non-negative products. Example:
                    // offset 1.2 gives 1200.5, which becomes 1200, so 4300 is written; offset 3
                    // gives 2500.
                    UInt32 colorTemperature = 5500 - (UInt32)(parameters.WhiteBalanceOffset * 1000 + 5e-1);
                    err = EDSDKcomWrapper.EdsSetPropertyData(cameraRef, EDSDK.PropID_ColorTemperature, 0, 4, colorTemperature);
                }
                else
                {
                    return;
                }

                if (err == EDSDK.EDS_ERR_OK)
                {
                    uint iccProfile = (uint)parameters.ICCProfile;
                    // Profile indexes 0 and 1 are written to the colour-space property as 1 and 2.
                    if (iccProfile < 2)
                    {
                        err = EDSDKcomWrapper.EdsSetPropertyData(cameraRef, EDSDK.PropID_ColorSpace, 0, Marshal.SizeOf(iccProfile), iccProfile + 1);
                    }
                    else
                    {
                        string ICCPath = iccPath + @"\" + parameters.BinningListItems[parameters.BinningListItem];
                       
                        err = EDSDKcomWrapper.EdsSetPropertyData(cameraRef, EDSDK.PropID_ICCProfile, 0, ICCPath.Length, ICCPath);
                    }
                }
                else
                {
                    return;
                }

                if (err == EDSDK.EDS_ERR_OK)
                {
                    uint meteringMode = 1;
                    // The selected metering item's name is turned back into its SDK code.
                    // UpdateMeteringModes then rebuilds the list from the camera, reselects that
                    // code and writes it.
                    CanonSLRStatics.MeteringModeDic.FindKeyByValue(parameters.MeteringModesItems[parameters.MeteringMode].Identifier, out meteringMode);
                    err = UpdateMeteringModes(parameters, meteringMode);

                    if(err == EDSDK.EDS_ERR_OK && CanonSLRStatics.MeteringModeDic.FindKeyByValue(parameters.MeteringModesItems[parameters.MeteringMode].Identifier, out meteringMode))
                        err = EDSDKcomWrapper.EdsSetPropertyData(cameraRef, EDSDK.PropID_MeteringMode, 0, Marshal.SizeOf(typeof(int)), meteringMode);
                }
                else
                {
                    return;
                }
            }
            finally
            {
                if (err != EDSDK.EDS_ERR_OK)
                {
                    // Turns any failing status, including the ones behind the early returns, into
                    // CanonAPIException. If the try block is already throwing while err is not OK,
                    // this exception replaces the first one.
                    throw new CanonAPIException(err, "SetParameters");
                }
            }
        }

        protected override void SetWhiteBalanceAutomatic(CameraParameterCollection parameters)
        {
            throw new NotImplementedException("SetWhiteBalanceAutomatic");
        }

        protected override void SetWhiteBalanceInteractive(CameraParameterCollection parameters)
        {
            throw new NotImplementedException("SetWhiteBalanceInteractive");
        }

        /// <summary>
        /// Puts the camera into live view: reads the output-device flags, sets Evf_Mode to 1, adds
        /// value 2 to the flags and writes them back, then asks for live-view autofocus.
        /// base.StartLive runs only after the camera side is set up. Nothing is done when a
        /// continuous command was interrupted.
        /// </summary>
        protected override void StartLive(CameraParameterCollection parameters)
        {
            if (IsContinuousCommandInterrupted())
            {
                return;
            }

            uint err = EDSDK.EDS_ERR_OK;
            uint device = 1;
            uint evfMode = 0;

            try
            {
                if (err == EDSDK.EDS_ERR_OK)
                {
                    err = EDSDK.EdsGetPropertyData(
                        this.cameraRef,
                        EDSDK.PropID_Evf_OutputDevice,
                        0,
                        out evfMode);
                }
                else
                {
                    return;
                }

                if (err == EDSDK.EDS_ERR_OK)
                {
                    err = EDSDKcomWrapper.EdsSetPropertyData(
                        this.cameraRef,
                        EDSDK.PropID_Evf_Mode,
                        0,
                        Marshal.SizeOf(device),
                        device);
                }

                if (err == EDSDK.EDS_ERR_OK)
                {
                    // The bitwise OR keeps flags that are already set. Example: flags 1 become 3.
                    evfMode |= 2u;

                    err = EDSDKcomWrapper.EdsSetPropertyData(
                        this.cameraRef,
                        EDSDK.PropID_Evf_OutputDevice,
                        0,
                        Marshal.SizeOf(evfMode),
                        evfMode);
                }
                else
                {
                    return;
                }

                if (err == EDSDK.EDS_ERR_OK)
                {
                    // The autofocus status is not stored in err, so a failed focus neither stops
                    // live view nor throws.
                    EDSDKcomWrapper.EdsSendCommand(
                        this.cameraRef,
                        EDSDK.CameraCommand_DoEvfAf,
                        0);
                }

                base.StartLive(parameters);
            }
            finally
            {
                if(err != EDSDK.EDS_ERR_OK)
                {
                    throw new CanonAPIException(err, "StartLive");
                }
            }
        }

        /// <summary>
        /// Reverses StartLive on the camera side: Evf_Mode is set to 0 first, then value 2 is
        /// cleared from the output-device flags and the other flags are kept. It returns at once
        /// when a continuous command was interrupted.
        /// </summary>
        protected override void StopLive(CameraParameterCollection parameters)
        {
            if (IsContinuousCommandInterrupted())
            {
                return;
            }

            uint err = EDSDK.EDS_ERR_OK;
            uint evfMode = 0;
            uint device = 0;

            try
            {
                if (err == EDSDK.EDS_ERR_OK)
                {
                    err = EDSDK.EdsGetPropertyData(
                        this.cameraRef,
                        EDSDK.PropID_Evf_OutputDevice,
                        0,
                        out evfMode);
                }
                else
                {
                    return;
                }

                if (err == EDSDK.EDS_ERR_OK)
                {
                    err = EDSDKcomWrapper.EdsSetPropertyData(
                        this.cameraRef,
                        EDSDK.PropID_Evf_Mode,
                        0,
                        Marshal.SizeOf(device),
                        device);
                }
                else
                {
                    return;
                }


                if (err == EDSDK.EDS_ERR_OK)
                {
                    // Clearing with a mask leaves the other flags as they are. Example: flags 3
                    // become 1.
                    evfMode &= ~2u;
                    err = EDSDKcomWrapper.EdsSetPropertyData(
                        this.cameraRef,
                        EDSDK.PropID_Evf_OutputDevice,
                        0,
                        Marshal.SizeOf(evfMode),
                        evfMode);
                }
                else
                {
                    return;
                }
            }
            finally
            {
                if(err != EDSDK.EDS_ERR_OK)
                {
                    throw new CanonAPIException(err, "StopLive");
                }
            }
        }

        protected override void ValidateParameters(CameraParameterCollection parameters)
        {
            double offset = parameters.WhiteBalanceOffset;
            // The white-balance offset is snapped to the nearest 0.1, with halves rounding up, and
            // clamped to the range -3 to 3. Example: 1.26 becomes 1.3, -1.26 becomes -1.3 and 4.0
            // becomes 3.0.
            offset = Math.Floor(offset / 1e-1 + 0.5) * 1e-1;
            offset = Math.Min(3.0, Math.Max(-3.0, offset));
            parameters.WhiteBalanceOffset = offset;

            parameters.ImagePixelDistances = parameters.CameraPixelDistances;

            // A local variable with the same name as the field is used, so validating does not
            // change the resolution that DownloadImage reads for the next snap.
            CanonSLRStatics.ResolutionType resolution = 0;
            CameraItemCollection items = parameters.ResolutionItems;

            if (!items.Count.Equals(0))
            {
                string name = items[parameters.Resolution].Identifier;
                if (!CanonSLRStatics.ResolutionDic.FindKeyByValue(name, out resolution))
                {
                    resolution = CanonSLRStatics.ResolutionType.JPEG8Bit;
                }
            }

            if (resolution == CanonSLRStatics.ResolutionType.Raw)
            {
                parameters.ValidBits = 16;
                parameters.ImagePixelType = PixelType.Bgr48;
            }
            else
            {
                parameters.ValidBits = 8;
                parameters.ImagePixelType = PixelType.Bgr24;
            }

            parameters.CameraPixelType = parameters.ImagePixelType;
            parameters.LiveValidBits = parameters.ValidBits;

            // TestMode's status is discarded here, but automaticMode is still refreshed, and an
            // unrecognised exposure mode still throws from inside it.
            TestMode();
        }

        #region Private methods

        /// <summary>
        /// Offers two fixed profiles and selects index 0; SetParameters writes index + 1 for these
        /// two.
        /// </summary>
        private void IntializeICC(CameraParameterCollection parameters)
        {
            parameters.HasICCProfiles = true;
            parameters.IsICCProfilesEnabled = true;
            var iccList = new CameraItemCollection();
            iccList.Add(new CameraItem(0, "sRGB"));
            iccList.Add(new CameraItem(1, "AdobeRGB"));

            parameters.ICCProfilesItems = iccList;
            parameters.ICCProfile = 0;
        }

        /// <summary>
        /// Convert image stream is 8Bit format to byte array(BGR sequence)
        /// </summary>
        /// <param name="imgStreamPtr">8-Bit image stream</param>
        /// <param name="imgLen">The input image 8-Bit Format data length</param>
        /// <returns>ic array of Bitmap with reverse (BGR) sequence.</returns>
        private unsafe byte[] Convert8BitStreamToByteArray(IntPtr imgStreamPtr, uint imgLen)
        {
            try
            {
                byte[] outBuffer = new byte[(int)imgLen];
                Marshal.Copy(imgStreamPtr, outBuffer, 0, (int)imgLen);

                var retval = new MemoryStream();

                // Mapping the unmanaged memory
                var eq = new UnmanagedMemoryStream((byte*)imgStreamPtr.ToPointer(), (int)imgLen);

                // System.Drawing decodes the bytes directly from SDK memory through the unmanaged
                // stream, so imgStreamPtr must stay valid until the BMP is saved. Both callers
                // release the SDK stream only after this method returns.
                using (System.Drawing.Image img = System.Drawing.Image.FromStream(eq))
                {
                    // Rotate180FlipX amounts to a vertical flip. Because BMP stores rows bottom-up,
                    // the saved pixel rows then start with the picture's top row once the 54-byte
                    // header is skipped.
                    img.RotateFlip(RotateFlipType.Rotate180FlipX);

                    img.Save(retval, System.Drawing.Imaging.ImageFormat.Bmp);
                }
                retval.Flush();

                return retval.ToArray();
            }
            catch (Exception)
            {
                // When decoding fails, the error is logged and the exception is passed on to the
                // caller.
                log.Error("8Bit image not convertable to BGR");

                throw;
            }
        }

        /// <summary>
        /// Convert image stream is 16Bit format to byte array(BGR sequence)
        /// </summary>
        /// <param name="data">16-Bit image data</param>
        /// <param name="buf">The buffer receiving the reordered data</param>
        private unsafe void Convert16BitStreamToByteArray(
                byte[] data,
                byte[] buf)
        {
            try
            {
                fixed (byte* ptrdata = data)
                {
                    fixed (byte* ptrbuff = buf)
                    {
                        // Swaps the first and third 16-bit values of each 6-byte group and keeps
                        // the middle one. Example: bytes a0 a1 b0 b1 c0 c1 become c0 c1 b0 b1 a0
                        // a1. A trailing group shorter than 6 bytes is not copied, and buf must be
                        // at least as long as data.
                        for (uint i = 0; i < data.Length - 5; i += 6)
                        {
                            ptrbuff[i] = ptrdata[i + 4];
                            ptrbuff[i + 1] = ptrdata[i + 5];
                            ptrbuff[i + 2] = ptrdata[i + 2];
                            ptrbuff[i + 3] = ptrdata[i + 3];
                            ptrbuff[i + 4] = ptrdata[i];
                            ptrbuff[i + 5] = ptrdata[i + 1];
                        }
                    }
                }
            }
            catch (Exception e)
            {
                log.ErrorFormat("{0}\t{1}", e.Message, e.InnerException.Message);
            }

            return;
        }

        /// <summary>
        /// Runs on the SDK object callback when a transfer is requested. It reads the directory
        /// item, downloads it into a memory stream, signals completion and builds snapImageRef to
        /// read the image size. It then sizes snapStream, sets its pixel type from resolution and,
        /// for JPEG8Bit, converts the data to BMP and copies the pixels in. Exceptions become
        /// snapErrorMsg plus status 100, 96 or 131, and snapReady is set on every path.
        /// </summary>
        private uint DownloadImage(IntPtr dirItem)
        {
            snapErrorMsg = string.Empty;

            uint err = EDSDK.EDS_ERR_OK;
            IntPtr outStream = IntPtr.Zero;
            IntPtr imageDataPtr = IntPtr.Zero;
            uint dataLen = 0;

            // The reference from the previous snap is released here rather than after that snap,
            // so the latest image reference stays alive until the next download or finalisation.
            if (this.snapImageRef != IntPtr.Zero)
            {
                EDSDK.EdsRelease(this.snapImageRef);
                this.snapImageRef = IntPtr.Zero;
            }

            EDSDK.EdsDirectoryItemInfo dirItemInfo = new EDSDK.EdsDirectoryItemInfo();
            dirItemInfo.szFileName = string.Empty;

            EDSDK.EdsImageInfo imgInfo = new EDSDK.EdsImageInfo();

            try
            {
                // Get directory item information.
                err = EDSDK.EdsGetDirectoryItemInfo(dirItem, out dirItemInfo);

                // Create stream for output.
                if (err == EDSDK.EDS_ERR_OK)
                {
                    err = EDSDK.EdsCreateMemoryStream(0, out outStream);
                }

                // Download directory item.
                if (err == EDSDK.EDS_ERR_OK)
                {
                    err = EDSDK.EdsDownload(dirItem, dirItemInfo.Size, outStream);
                }

                // Notify done.
                if (err == EDSDK.EDS_ERR_OK)
                {
                    // Completion is signalled only after the transfer itself succeeded.
                    err = EDSDK.EdsDownloadComplete(dirItem);
                }

                // Create image reference from stream.
                if (err == EDSDK.EDS_ERR_OK)
                {
                    err = EDSDK.EdsCreateImageRef(outStream, out this.snapImageRef);
                }

                // Get image information.
                imgInfo.Height = 0;
                imgInfo.Width = 0;
                imgInfo.EffectiveRect = new EDSDK.EdsRect();
                imgInfo.NumOfComponents = 0;

                EDSDK.EdsImageSource edsImgSrc = EDSDK.EdsImageSource.FullView;

                if (err == EDSDK.EDS_ERR_OK)
                {
                    err = EDSDK.EdsGetImageInfo(this.snapImageRef, edsImgSrc, out imgInfo);

                    if (this.resolution == CanonSLRStatics.ResolutionType.Raw)
                    {
                        edsImgSrc = EDSDK.EdsImageSource.RAWFullView;
                    }
                }
                else
                {
                    snapErrorMsg = string.Format("Image download failed with status {0}", err);
                    return err;
                }

                // Without a published target the stream fields are left alone and status 96 goes
                // back to the SDK.
                if (snapStream == null)
                {
                    return 96u;
                }

                snapStream.Height = (int)imgInfo.Height;
                snapStream.Width = (int)imgInfo.Width;

                // JPEG8Bit gives 8-bit planar RGB; every other resolution is marked as 16-bit.
                if(this.resolution == CanonSLRStatics.ResolutionType.JPEG8Bit)
                    snapStream.PixelType = CyriTix.PixelType.Bgr24;
                else
                    snapStream.PixelType = CyriTix.PixelType.Bgr48;

                if (this.resolution == CanonSLRStatics.ResolutionType.JPEG8Bit)
                {
                    if (err == EDSDK.EDS_ERR_OK)
                    {
                        err = EDSDK.EdsGetPointer(outStream, out imageDataPtr);
                    }

                    if (err == EDSDK.EDS_ERR_OK)
                    {
                        err = EDSDK.EdsGetLength(outStream, out dataLen);
                    }

                    byte[] scaledImage = Convert8BitStreamToByteArray(imageDataPtr, dataLen);
          
                    // As in GetLiveImage, the 54-byte BMP header is skipped so only pixel rows
                    // land in the stream's buffer.
                    Marshal.Copy(scaledImage, BitmapFileHeaderSize, snapStream.DataHandle.ImageData, scaledImage.Length - BitmapFileHeaderSize);
                }

                this.snapReady = true;

                return err;
            }
            catch (ArgumentNullException e)
            {
                // Each exception type maps to its own status for the SDK, while GetSnapImage only
                // looks at snapErrorMsg.
                snapErrorMsg = e.Message;
                return 100u;
            }
            catch (NullReferenceException e)
            {
                snapErrorMsg = e.Message;
                return 96u;
            }
            catch (Exception e)
            {
                snapErrorMsg = e.Message;
                return 131u;
            }
            finally
            {
                // outStream is released on every path, while snapImageRef is kept for the
                // finalizer or the next download.
                EDSDK.EdsRelease(outStream);

                this.snapReady = true;              
            }
        }

        /// <summary>
        /// News the object event do.
        /// </summary>
        /// <param name="inEvent">inEvent.</param>
        /// <param name="inRef">inRef.</param>
        /// <param name="inContext">inContext.</param>
        /// <returns></returns>
        private uint HandleObjectEvents(uint inEvent, IntPtr inRef, IntPtr inContext)
        {
            log.DebugFormat(this.Name + "  - ImageAvailable {0}, {1}", inEvent, inContext);

            // A transfer outside a snap is logged as an error but still downloaded into whatever
            // snapStream points to.
            if (!this.inSnapCommand)
            {
                log.Debug(this.Name + "  - ImageAvailable ERROR: !inSnapCommand");
            }

            uint err = EDSDK.EDS_ERR_OK;

            // Only a transfer request starts a download; every other object event is answered with
            // OK.
            switch (inEvent)
            {
                case EDSDK.ObjectEvent_DirItemRequestTransfer:
                    err = DownloadImage(inRef);
                    break;
                default:
                    break;
            }

            // The reference delivered with the event is released for every event type, after
            // DownloadImage has finished with it.
            if (inRef != IntPtr.Zero)
            {
                EDSDK.EdsRelease(inRef);
            }

            return err;
        }

        /// <summary>
        /// StatusCameraInterrupted
        /// </summary>
        private uint HandleStateEvents(uint inEvent, uint inEventData, IntPtr inContext)
        {
            // Answers the shutdown warning with SDK command 1. On Shutdown it zeroes cameraRef so
            // Disconnect and the finalizer skip a camera that has already gone. A failing command
            // throws from inside the callback.
            uint err = EDSDK.EDS_ERR_OK;

            switch (inEvent)
            {
                case EDSDK.StateEvent_WillSoonShutDown:
                    err = EDSDKcomWrapper.EdsSendCommand(this.cameraRef, 1, 0);
                    break;
                case EDSDK.StateEvent_Shutdown:
                    this.cameraRef = IntPtr.Zero;
                    break;
                default:
                    break;
            }

            if (err != EDSDK.EDS_ERR_OK)
            {
                throw new CanonAPIException(err, "HandleStateEvent");
            }

            return err;
        }

        /// <summary>
        /// Reads AEMode and sorts it into two groups: Program and Av set automaticMode to true,
        /// while Manual and Tv set it to false. For any other mode a failed read returns its
        /// status; otherwise the method throws CanonAPIException with status 246. Example: a camera
        /// in Tv mode leaves the shutter-time control editable.
        /// </summary>
        private uint TestMode()
        {
            uint err = EDSDK.EDS_ERR_OK;

            uint modeAEProgram = EDSDK.AEMode_Program;
            uint modeAVValue = EDSDK.AEMode_Av;
            uint modeTVValue = EDSDK.AEMode_Tv;
            uint modeManual = EDSDK.AEMode_Manual;
            
            uint AEMode;
            err = EDSDK.EdsGetPropertyData(
                cameraRef,
                EDSDK.PropID_AEMode,
                0,
                out AEMode);

            if (AEMode.Equals(modeAVValue) || AEMode.Equals(modeAEProgram))
            {
                this.automaticMode = true;
                return err;
            }
            else if (AEMode.Equals(modeManual) || AEMode.Equals(modeTVValue))
            {
                this.automaticMode = false;
                return err;
            }
            else if (err != EDSDK.EDS_ERR_OK)
            {
                return err;
            }
            else
            {
                err = 246u;
                throw new CanonAPIException(err, "SetAEMode");
            }
        }

        /// <summary>
        /// Walks the SDK camera list and opens a session on each camera to read property 3, then
        /// compares it with id. A match leaves cameraRef set and returns true; a camera that does
        /// not match is closed, released and zeroed. The finally block always closes the session on
        /// cameraRef, so the match comes back with a reference but no open session, and
        /// InitializeCore opens it again.
        /// </summary>
        private bool SearchCamera()
        {
            IntPtr ptrCameraList;
            int i;
            int count = 0;
            uint err = EDSDK.EDS_ERR_OK;

            try
            {
                err = EDSDK.EdsGetCameraList(out ptrCameraList);

                if (err == EDSDK.EDS_ERR_OK)
                {
                    err = EDSDK.EdsGetChildCount(ptrCameraList, out count);
                }

                if (err == EDSDK.EDS_ERR_OK && count > 0)
                {
                    // The loop stops at the first SDK failure, and the finally block then throws
                    // with that status.
                    for (i = 0; (i < count) && (err == EDSDK.EDS_ERR_OK); i++)
                    {
                        uint devID = 0;
                        // The second comparison clears this bit. Example: a device reporting
                        // 0x80000002 matches id 2.
                        const uint MASK_ID = 0x80000000;

                        err = EDSDK.EdsGetChildAtIndex(ptrCameraList, i, out this.cameraRef);

                        if (err == EDSDK.EDS_ERR_OK)
                        {
                            err = EDSDK.EdsOpenSession(this.cameraRef);
                        }
                        if (err == EDSDK.EDS_ERR_OK)
                        {
                            err = EDSDK.EdsGetPropertyData(this.cameraRef, 3, 0, out devID);

                            if (devID == this.id)
                            {
                                // In case if desire camera found
                                EDSDK.EdsRelease(ptrCameraList);
                                return true;
                            }
                            else if ((devID &= ~MASK_ID) == this.id)
                            {
                                // In case if desire camera found
                                EDSDK.EdsRelease(ptrCameraList);
                                return true;
                            }
                            else
                            {
                                err = EDSDK.EdsCloseSession(this.cameraRef);
                                EDSDK.EdsRelease(this.cameraRef);
                                this.cameraRef = IntPtr.Zero;
                            }
                        }
                    }
                }

                // The camera list is released both on a match and when no device matches.
                EDSDK.EdsRelease(ptrCameraList);
                return false;
            }
            finally
            {
                EDSDK.EdsCloseSession(this.cameraRef);

                if (err != EDSDK.EDS_ERR_OK)
                {
                    throw new CanonAPIException(err, "SearchCamera");
                }
            }
        }

        /// <summary>
        /// Picks Standard, or Monochrome for BW colour mode, and writes it as the active style. It
        /// then reads that style's description, overwrites saturation, contrast, colour tone and
        /// sharpness from the parameters, and writes the description back. The unmanaged buffer is
        /// freed right after the read, whether or not the read succeeded.
        /// </summary>
        private uint SetPictureStyle(CameraParameterCollection parameters)
        {
            EDSDK.EdsPictureStyleDesc picStyldesc = new EDSDK.EdsPictureStyleDesc();
            uint err = EDSDK.EDS_ERR_OK;
            int pictureStyle = EDSDK.PictureStyle_Standard;
            if (parameters.ColorMode == CameraParameterCollection.BWColorMode)
            {
                pictureStyle = EDSDK.PictureStyle_Monochrome;
            }

            err = EDSDKcomWrapper.EdsSetPropertyData(this.cameraRef, EDSDK.PropID_PictureStyle, 0, Marshal.SizeOf(typeof(uint)), pictureStyle);

            int dataSize = Marshal.SizeOf(typeof(EDSDK.EdsPictureStyleDesc));
            IntPtr buffer = Marshal.AllocHGlobal(dataSize);
            if (err == EDSDK.EDS_ERR_OK)
            {
                err = EDSDKcomWrapper.EdsGetPropertyData(this.cameraRef, EDSDK.PropID_PictureStyleDesc, 0, dataSize, buffer);
            }

            if (err == EDSDK.EDS_ERR_OK)
            {
                picStyldesc = (EDSDK.EdsPictureStyleDesc)Marshal.PtrToStructure(buffer, typeof(EDSDK.EdsPictureStyleDesc));
            }

            Marshal.FreeHGlobal(buffer);

            // Recorded before the write back, so it reflects only the style write and the
            // description read.
            hasPictureStyle = (err != 7u);
            // The parameters are doubles, and the casts truncate them toward zero. Example: a
            // contrast of 2.7 becomes 2.
            picStyldesc.saturation = (int)parameters.ColorSaturation;
            picStyldesc.contrast = (int)parameters.Contrast;
            picStyldesc.colorTone = (int)parameters.Hue;
            picStyldesc.sharpness = (uint)parameters.Sharpness;

            if (err == EDSDK.EDS_ERR_OK)
            {
                err = EDSDKcomWrapper.EdsSetPropertyData(this.cameraRef, EDSDK.PropID_PictureStyleDesc, 0, dataSize, picStyldesc);
            }

            return err;
        }

        /// <summary>
        /// Reads the description for the chosen style by passing the style as the property
        /// parameter, without making the style active. It publishes saturation, contrast and hue in
        /// the range -4 to 4 and sharpness in 0 to 7, starting from the camera's values, then calls
        /// SetPictureStyle to apply the style with those values. When the read fails, the controls
        /// start from a zeroed struct and SetPictureStyle is not called.
        /// </summary>
        private uint InitializePictureStyle(CameraParameterCollection parameters)
        {
            EDSDK.EdsPictureStyleDesc picStyldesc = new EDSDK.EdsPictureStyleDesc();
            uint err = EDSDK.EDS_ERR_OK;
            int pictureStyle = EDSDK.PictureStyle_Standard;

            if (parameters.ColorMode == CameraParameterCollection.BWColorMode)
            {
                pictureStyle = EDSDK.PictureStyle_Monochrome;
            }

            int dataSize = Marshal.SizeOf(typeof(EDSDK.EdsPictureStyleDesc));
            IntPtr buffer = Marshal.AllocHGlobal(dataSize);

            err = EDSDKcomWrapper.EdsGetPropertyData(this.cameraRef, EDSDK.PropID_PictureStyleDesc, pictureStyle, dataSize, buffer);

            if (err == EDSDK.EDS_ERR_OK)
            {
                picStyldesc = (EDSDK.EdsPictureStyleDesc)Marshal.PtrToStructure(buffer, typeof(EDSDK.EdsPictureStyleDesc));
            }

            Marshal.FreeHGlobal(buffer);

            parameters.HasColorSaturation = true;
            parameters.IsColorSaturationEnabled = true;
            parameters.ColorSaturationIncrement = 1;
            parameters.MinColorSaturation = -4;
            parameters.MaxColorSaturation = 4;
            parameters.ColorSaturation = picStyldesc.saturation;

            parameters.HasContrast = true;
            parameters.IsContrastEnabled = true;
            parameters.ContrastIncrement = 1;
            parameters.MinContrast = -4;
            parameters.MaxContrast = 4;
            parameters.Contrast = picStyldesc.contrast;

            parameters.HasHue = true;
            parameters.IsHueEnabled = true;
            parameters.HueIncrement = 1;
            parameters.MinHue = -4;
            parameters.MaxHue = 4;
            parameters.Hue = picStyldesc.colorTone;

            parameters.HasSharpness = true;
            parameters.IsSharpnessEnabled = true;
            parameters.SharpnessIncrement = 1;
            parameters.MinSharpness = 0;
            parameters.MaxSharpness = 7;
            parameters.Sharpness = (double)picStyldesc.sharpness;

            if (err == EDSDK.EDS_ERR_OK)
            {
                err = this.SetPictureStyle(parameters);
            }

            return err;
        }

        /// <summary>
        /// Tests parts of the description in a fixed order, and the first match wins. A code that
        /// is contained in a longer code must therefore be tested after it, as the two-digit code
        /// ending a three-digit one is here. An unknown description gives all zeros, which
        /// InitializeCore treats as an unknown pixel size.
        /// </summary>
        private void GetSensorParametersFromModelString(string modelName, out int pixelWidth, out int pixelHeight, out double sensorWidth, out double sensorHeight)
        {
            if (modelName.Contains("1000D"))
            {
                pixelWidth = 3888;
                pixelHeight = 2592;
                sensorWidth = 22.2;
                sensorHeight = 14.8;
            }
            else if (modelName.Contains("450D"))
            {
                pixelWidth = 4272;
                pixelHeight = 2848;
                sensorWidth = 22.2;
                sensorHeight = 14.8;
            }
            else if (modelName.Contains("500D"))
            {
                pixelWidth = 4752;
                pixelHeight = 3168;
                sensorWidth = 22.2;
                sensorHeight = 14.8;
            }
            else if (modelName.Contains("550D"))
            {
                pixelWidth = 5184;
                pixelHeight = 3456;
                sensorWidth = 22.2;
                sensorHeight = 14.8;
            }
            else if (modelName.Contains("40D"))
            {
                pixelWidth = 3888;
                pixelHeight = 2592;
                sensorWidth = 22.2;
                sensorHeight = 14.8;
            }
            else if (modelName.Contains("50D"))
            {
                pixelWidth = 3168;
                pixelHeight = 4752;
                sensorWidth = 22.2;
                sensorHeight = 14.8;
            }
            else if (modelName.Contains("7D"))
            {
                pixelWidth = 3456;
                pixelHeight = 5184;
                sensorWidth = 22.2;
                sensorHeight = 14.8;
            }
            else if (modelName.Contains("5D") && modelName.Contains("Mark II"))
            {
                pixelWidth = 5616;
                pixelHeight = 3744;
                sensorWidth = 36.0;
                sensorHeight = 24.0;
            }
            else
            {
                pixelHeight = 0;
                pixelWidth = 0;
                sensorWidth = 0.0;
                sensorHeight = 0.0;
            }
        }

        /// <summary>
        /// Rebuilds the metering list from the modes the camera reports, in the camera's order. It
        /// selects the item named after currentModeIndex and falls back to item 0 when the code is
        /// unknown or no item has that name. It then writes the selected code to the camera, so
        /// every call also applies the selection. A reported code missing from MeteringModeDic
        /// is left out of the list.
        /// </summary>
        private uint UpdateMeteringModes(CameraParameterCollection parameters, uint currentModeIndex)
        {
            uint err = EDSDK.EDS_ERR_OK;

            EDSDK.EdsPropertyDesc pd_Mode;

            err = EDSDKcomWrapper.EdsGetPropertyDesc(this.cameraRef, EDSDK.PropID_MeteringMode, out pd_Mode);
            if (err == EDSDK.EDS_ERR_OK && pd_Mode.NumElements > 0)
            {
                CameraItemCollection newCIC_modes = new CameraItemCollection();

                for (uint i = 0; i < pd_Mode.NumElements; i++)
                {
                    string modeLabel;
                    if (CanonSLRStatics.MeteringModeDic.TryGetValue((uint)pd_Mode.PropDesc[i], out modeLabel))
                        newCIC_modes.Add(new CameraItem(newCIC_modes.Count, modeLabel));
                }

                parameters.MeteringModesItems = newCIC_modes;
                string modeName = string.Empty;
                int idex = 0;

                if (CanonSLRStatics.MeteringModeDic.TryGetValue(currentModeIndex, out modeName))
                {
                    foreach (CameraItem item in newCIC_modes)
                    {
                        if (item.Identifier == modeName)
                        {
                            idex = item.Index;
                            break;
                        }
                    }
                }
                else
                {
                    idex = -1;
                }
                parameters.MeteringMode = idex != -1 ? idex : 0;

                uint mode;

                CanonSLRStatics.MeteringModeDic.FindKeyByValue(parameters.MeteringModesItems[parameters.MeteringMode].Identifier, out mode);

                err = EDSDKcomWrapper.EdsSetPropertyData(cameraRef, EDSDK.PropID_MeteringMode, 0, 4, mode);

            }
            return err;
        }

        #endregion Private methods  
 
        #endregion Public methods.

        #region Private member variables.

        /// <summary>
        /// Both delegates stay in fields for as long as the SDK may call them; the finalizer drops
        /// them.
        /// </summary>
        private EDSDK.EdsObjectEventHandler edsObjectEventHandler;
        private EDSDK.EdsStateEventHandler edsStateEventHandler;
        /// <summary>
        /// Zero means there is no camera. SearchCamera sets it, and Disconnect, a non-matching
        /// search and the Shutdown state event zero it.
        /// </summary>
        private IntPtr cameraRef = System.IntPtr.Zero;

        /// <summary>
        /// Kept in step with ShutterTimeItems: position k holds the SDK Tv code for item k.
        /// </summary>
        private List<long> shutterTimeIds = new List<long>();

        private int id;
        /// <summary>
        /// Set by TestMode; when true, InitializeCore disables the shutter-time control.
        /// </summary>
        private bool automaticMode = false;
        /// <summary>
        /// True only while GetSnapImage runs; HandleObjectEvents reads it to flag transfers that
        /// arrive outside a snap.
        /// </summary>
        private bool inSnapCommand = false;
        private bool hasPictureStyle = false;

        #endregion Private member variables.
    }
}
