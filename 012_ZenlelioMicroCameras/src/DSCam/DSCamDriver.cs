/*
 * Wraps one DirectShow video-capture device as a microscope camera, so that it can be used through
 * the camera base class. The constructor binds the device moniker and gets the graph interfaces.
 * It then builds a graph that sends the capture pin through an RGB24 sample grabber, starts the
 * graph and registers this object as the grabber's buffer callback. InitializeCore turns the
 * driver's exposure range into milliseconds and exposes the negotiated frame size.
 * GetSnapImageCore sets the exposure, arms a reset event and waits for a frame to signal it. The
 * shared snapshot state is guarded by acquisitionLock. CloseInterfaces stops the graph before it
 * releases the COM objects.
 */
using Zenlelio.Micro.Cameras.Primitives;
using Zenlelio.Micro.Cameras.DShowNET;
using Zenlelio.Micro.Diagnostics;
using CyriTix;
using System;
using System.Runtime.InteropServices;
using System.Windows;
using DeviceList = Zenlelio.Micro.Cameras.DShowNET.Device.DsDevice;
using Zenlelio.Micro.Interfaces;

namespace Zenlelio.Micro.Cameras.DSCam
{
    partial class DSCamDriver : BasicCamera, ISampleGrabberCB
    {
        private const int WM_GRAPHNOTIFY = 0x8000 + 1;
        private const int WS_CHILD = 0x40000000; // attributes for video window
        private const int WS_CLIPCHILDREN = 0x02000000;
        private const int WS_CLIPSIBLINGS = 0x04000000;

        /// <summary>
        /// Chosen in InitializeCore. When true, the driver's exposure values are milliseconds. When
        /// false, they are base-2 exponents of seconds. GetSnapImageCore converts requests to
        /// match.
        /// </summary>
        private bool directExposure = false;

        /// <summary>
        /// Defaults only; StartupVideo overwrites both with the size negotiated at the grabber.
        /// Because the constructor throws when startup fails, later callers always see the
        /// negotiated values.
        /// </summary>
        private Int32 Width = 320;
        private Int32 Height = 240;

        /// <summary>
        /// Cleared when a snapshot is requested; read together with cameraImageStream under
        /// acquisitionLock.
        /// </summary>
        bool captured = true;
        CameraImageStream cameraImageStream;
  
        /// <summary>
        /// Obtained through FindInterface on the capture filter's capture pin; GetInterfaces needs
        /// capFilter to exist first.
        /// </summary>
        private IAMCameraControl cameraControl;
        private IBaseFilter capFilter;
        private IGraphBuilder graphBuilder;
        private ICaptureGraphBuilder2 capGraph;
        private ISampleGrabber sampGrabber;
        private IMediaControl mediaCtrl;
        private IMediaEventEx mediaEvt;
        private IVideoWindow videoWin;
        private IBaseFilter baseGrabFlt;
        /// <summary>
        /// Copy of the grabber's connected format, so the frame width and height stay valid after
        /// the native format block is freed in SetupGraph.
        /// </summary>
        private VideoInfoHeader videoInfoHeader;
        /// <summary>
        /// Starts unsignalled. GetSnapImageCore resets it before arming a capture and then waits on
        /// it for a frame.
        /// </summary>
        System.Threading.ManualResetEvent manualResetEvent = new System.Threading.ManualResetEvent(false);
        Rect exposureFrame;
        /// <summary>
        /// Guards the snapshot target, exposure frame and captured flag, which are shared with the
        /// sample-grabber callback registered in the constructor.
        /// </summary>
        object acquisitionLock = new object();

        static readonly ILog2 log = Log4NetWrapper.GetLogger(typeof(DSCamDriver));

        private delegate void CaptureDone();

        /// <summary>
        /// Index is part of UniqueName, e.g. manager name "DS" and index 2 give "DS_S2". Any
        /// failure in StartupVideo turns into an exception here, so no half-built driver is
        /// returned.
        /// </summary>
        public DSCamDriver(int index, DeviceList dev, DSCamManager api) : base(api, index)
        {
            UniqueName = api.Name + $"_S{index}";
            log.InfoFormat("{0} - device name is {1}", UniqueName, dev.Name);
            if (!StartupVideo(dev.Mon))
            {
                CloseInterfaces();
                throw new Exception($"Initialization of camera {UniqueName} failed");
            }

            // Registered only after the graph is running; SetupGraph cleared the callback. The
            // mode value 1 selects the BufferCB variant of ISampleGrabberCB, which receives a
            // buffer pointer and its length.
            this.sampGrabber.SetCallback(this, 1);
            this.StartUp();
        }

        /// <summary>
        /// The setup runs under the lock, but the wait runs outside it. This lets the frame
        /// callback take the lock and signal. If no frame arrives within 10 seconds, the method
        /// returns without setting ValidBits and without throwing.
        /// </summary>
        public override void GetSnapImageCore(CameraImageStream cameraImageStream, CameraParameterCollection parameters)
        {
            lock (acquisitionLock)
            {
                this.cameraImageStream = cameraImageStream;
                cameraImageStream.AcquisitionTime = DateTime.UtcNow;
                int currExposure = 0;

                // Stored for later use when a frame arrives; nothing in this method crops to it.
                this.exposureFrame = parameters.Frame;

                double exposureTime = parameters.ExposureTime; // in [ms]

                CameraControlFlags s;
                int exposure;
                if (directExposure)
                {
                    // Direct mode rounds milliseconds to the nearest integer, e.g. 12.4 gives 12
                    // and 12.5 gives 13.
                    exposure = (int) (exposureTime + 0.5); // rounding
                }
                else
                {
                    // Exponent mode converts milliseconds to seconds and rounds log2 to the
                    // nearest integer. For example, 125 ms gives 0.125 s, log2 of -3, floor(-2.5)
                    // = -3. 100 ms gives log2 of about -3.32, floor(-2.82) = -3.
                    exposure = (int) Math.Floor(0.5 + Math.Log(exposureTime * 0.001)/Math.Log(2));
                }

                // The exposure is written only when it differs from the current value, so repeated
                // snaps at one exposure skip the device call.
                this.cameraControl.Get(CameraControlProperty.Exposure, out currExposure, out s);
                if (currExposure != exposure)
                {
                    this.cameraControl.Set(CameraControlProperty.Exposure, exposure, CameraControlFlags.Manual);
                }

                // Reset before captured is cleared, so no earlier signal can satisfy the wait that
                // follows.
                this.manualResetEvent.Reset();

                this.captured = false;
            }

            if (this.manualResetEvent.WaitOne(10000))
            {
                lock (acquisitionLock)
                {
                    // Frames come from the 24-bit RGB grabber, so each channel has 8 valid bits.
                    this.cameraImageStream.ValidBits = 8;
                }
            }
        }

        protected override void Disconnect()
        {
            CloseInterfaces();
        }

        protected override void InitializeCore(CameraParameterCollection parameters)
        {
            base.InitializeCore(parameters);

            parameters.HasHDRBits = false;
            parameters.HasImageCount = false;
            parameters.HasSnapMode = false;

            // No pixel conversion is done between sensor and image, so both types are the same.
            parameters.CameraPixelType = parameters.ImagePixelType;

            parameters.LiveValidBits = parameters.ValidBits = 8;

            int min, max, step, defaultval;
            double maxExp = 0;
            CameraControlFlags flags;
            // The range decides which unit the driver uses for exposure. A maximum above 10 is
            // taken as a range in milliseconds rather than a range of exponents.
            cameraControl.GetRange(CameraControlProperty.Exposure, out min, out max, out step, out defaultval, out flags);
            if (max > 10) // ich denke, 10 Millisekunden maximale Belichtung gibt uns den hinreichenden Abstand zu 
            {
                // values are given in exposure time itself
                directExposure = true;

                parameters.ExposureTime = defaultval;
                parameters.MinExposureTime = min;
                maxExp = max; // there are exposure times even greater
                parameters.ExposureTimeIncrement = Math.Max(1, min); // 1
            }
            else
            {
                // values are given as exponents
                parameters.ExposureTime = Math.Pow(2, defaultval) * 1000;
                // Exponent e means 2^e seconds, reported in ms. For example, min -7 gives 7.8125
                // ms and default -5 gives 31.25 ms.
                parameters.MinExposureTime = Math.Pow(2, min) * 1000;
                maxExp = Math.Pow(2, max) * 1000;
                // In exponent mode every step doubles the exposure, so the smallest time is used
                // as the nominal increment.
                parameters.ExposureTimeIncrement = parameters.MinExposureTime;
            }

            // The device maximum is capped by a per-model setting, which defaults to 600000 ms.
            // For example, exponent max 3 gives 8000 ms, which is below the cap and is kept.
            double maximumExposureTime = InitializationSettings.Instance.GetValue(Model, "MaximumExposureTime", 600000.0);
            parameters.MaxExposureTime = Math.Min(maximumExposureTime, maxExp);

            parameters.IsExposureTimeEnabled = true;

            parameters.HasColorMode = true;
            parameters.ColorMode = CameraParameterCollection.RGBColorMode;
            // The colour mode is reported as RGB but can't be changed.
            parameters.IsColorModeEnabled = false;

            parameters.HasFrame = true;
            parameters.IsFrameEnabled = true; // ROI supported, but no AutoExposure/WhiteBalance
            // Frame and MaxFrame both cover the full negotiated image, e.g. a 640x480 grabber
            // format gives Rect(0, 0, 640, 480).
            parameters.Frame = new Rect(0, 0, Width, Height);
            parameters.MaxFrame = new Rect(0, 0, Width, Height);

            // Runs the frame checks on the values just set, before they are handed back.
            this.ValidateParameters(parameters);
        }

        protected override void ResetCamera()
        {
        }

        protected override void ValidateParameters(CameraParameterCollection parameters)
        {
            base.ValidateParameters(parameters);

            ValidateAutoExposureFrame(parameters);
        }

        /// <summary>
        /// Stream size follows the requested frame, but the pixel type is always BGR8. That is the
        /// byte order of DirectShow RGB24 data in memory.
        /// </summary>
        protected override void InitializeCameraStream(CameraImageStream cameraImageStream, CameraParameterCollection parameters, bool forLive)
        {
            int height, width;
            Rect rect = parameters.Frame;
            width = (int) rect.Width;
            height = (int) parameters.Frame.Height;

            cameraImageStream.PixelType = PixelType.Bgr24;
            cameraImageStream.Width = width;
            cameraImageStream.Height = height;
        }

        protected override void PrepareForAcquisition(CameraParameterCollection parameters, bool forLive)
        {
            // here nothing to prepare for DSCam
        }

        /// <summary>
        /// The order is required. CreateCaptureDevice supplies capFilter, which GetInterfaces needs
        /// for FindInterface. SetupGraph needs the grabber from GetInterfaces, and Width/Height can
        /// only be read after SetupGraph filled videoInfoHeader. A false from any step, or any
        /// exception, makes the method return false.
        /// </summary>
        private bool StartupVideo(System.Runtime.InteropServices.ComTypes.IMoniker mon)
        {
            try
            {
                if (!CreateCaptureDevice(mon)) return false;
                if (!GetInterfaces()) return false;
                if (!SetupGraph()) return false;
                if (!SetupVideoWindow()) return false;

                Width = videoInfoHeader.BmiHeader.Width;
                Height = videoInfoHeader.BmiHeader.Height;

                // Starts streaming immediately, so frames flow into the grabber before any
                // snapshot is requested.
                int hr = this.mediaCtrl.Run();
                if (hr < 0)
                    Marshal.ThrowExceptionForHR(hr);
                // The preview renderer's window is hidden again once the graph runs; only grabbed
                // frames are used.
                this.videoWin.put_Visible(OABool.False); // Japp das ist wieder so ein scheiss Trick
            }
            catch (Exception ex)
            {
                log.Debug("Could not start video stream\r\n" + ex.Message);
                return false;
            }

            return true;
        }


        private bool SetupVideoWindow()
        {
            try
            {
                int hr = 0;

                // Makes the renderer window a child window that clips its children, so it is not
                // shown as a separate top-level window.
                hr = this.videoWin.put_WindowStyle(WS_CHILD | WS_CLIPCHILDREN);
                if (hr < 0)
                    Marshal.ThrowExceptionForHR(hr);

                // Make the video window visible, now that it is properly positioned
                hr = this.videoWin.put_Visible(OABool.True);
                // Hidden right after being shown. The HRESULT checked below is still the one from
                // showing it.
                videoWin.put_Visible(OABool.False); // see above
                if (hr < 0)
                    Marshal.ThrowExceptionForHR(hr);
            }
            catch (Exception ex)
            {
                log.Debug("Could not setup video window\r\n" + ex.Message);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Builds the graph in order: register the graph with the capture builder, add the capture
        /// filter, fix the grabber to RGB24 video and add it, render preview, then route the
        /// capture pin into the grabber. A failed AddFilter, SetMediaType or preview render returns
        /// false directly. Other failures throw and are caught below.
        /// </summary>
        private bool SetupGraph()
        {
            try
            {
                int hr; // first we connect the capturing stream to the grabbers input
                
                hr = this.capGraph.SetFiltergraph(this.graphBuilder);
                if (hr < 0)
                    Marshal.ThrowExceptionForHR(hr);

                hr = this.graphBuilder.AddFilter(this.capFilter, "Ds.NET Video Capture Device");
                if (hr < 0) return false;
                    

                // Only the major type, subtype and format type are set. Connecting the capture pin
                // then has to produce 24-bit RGB at the grabber, with converters inserted if
                // needed.
                AMMediaType sampGrabberMediaType = new AMMediaType();
                sampGrabberMediaType.majorType = MediaType.Video;
                sampGrabberMediaType.subType = MediaSubType.RGB24;
                sampGrabberMediaType.formatType = FormatType.VideoInfo;
                hr = this.sampGrabber.SetMediaType(sampGrabberMediaType);
                if (hr < 0)
                    return false;// to test other Video-Formats delete/change this code
                // the format "sampGrabberMediaType.formatType = RGB24Type;" does not work even with other cameras as HD-1110 
                //"2.2K Wide Angle Open Source Webcam"
                // but "sampGrabberMediaType.formatType = YUYVType;" is supported

                hr = this.graphBuilder.AddFilter(this.baseGrabFlt, "Ds.NET Grabber");
                if (hr < 0)
                    Marshal.ThrowExceptionForHR(hr);

                // second the preview
                Guid cat = PinCategory.Preview;
                Guid med = MediaType.Video;
                // Renders the preview pin with default filters. This creates the video renderer
                // whose window is reached through IVideoWindow.
                hr = this.capGraph.RenderStream(ref cat, ref med, this.capFilter, null, null);
                if (hr < 0)
                {
                    return false;
                }
                
                cat = PinCategory.Capture;
                med = MediaType.Video;
                // A null sink after the grabber leaves its output to the default rendering of the
                // capture builder.
                hr = this.capGraph.RenderStream(ref cat, ref med, this.capFilter, null, this.baseGrabFlt);
                if (hr < 0)
                    Marshal.ThrowExceptionForHR(hr);

                sampGrabberMediaType = new AMMediaType();
                // Reads the format actually agreed on during connection; the frame size is only
                // known from here.
                hr = this.sampGrabber.GetConnectedMediaType(sampGrabberMediaType);
                if (hr < 0)
                    Marshal.ThrowExceptionForHR(hr);

                // Read and store the negotiated video size
                if ((sampGrabberMediaType.formatType != FormatType.VideoInfo) || (sampGrabberMediaType.formatPtr == IntPtr.Zero))
                    throw new NotSupportedException("Unknown Grabber Media Format");
                // Copies the header out before the native block is freed two lines later.
                this.videoInfoHeader = (VideoInfoHeader)Marshal.PtrToStructure(sampGrabberMediaType.formatPtr, typeof(VideoInfoHeader));

                // Anything other than one plane of 24 bits is rejected. Later code assumes 3 bytes
                // per pixel.
                if ((this.videoInfoHeader.BmiHeader.BitCount != 24) || (this.videoInfoHeader.BmiHeader.Planes != 1))
                    throw new NotSupportedException("Unexpected media format");
                
                Marshal.FreeCoTaskMem(sampGrabberMediaType.formatPtr);
                sampGrabberMediaType.formatPtr = IntPtr.Zero;
                // Continuous streaming with no internal copy of samples. Each step runs only if
                // the previous one returned 0.
                hr = this.sampGrabber.SetBufferSamples(false);
                if (hr == 0)
                {
                    hr = this.sampGrabber.SetOneShot(false);
                }
                if (hr == 0)
                {
                    // Leaves the grabber with no callback while startup finishes; the constructor
                    // installs the real one.
                    hr = this.sampGrabber.SetCallback(null, 0);
                }

                if (hr < 0)
                    Marshal.ThrowExceptionForHR(hr);
            }
            catch (Exception ex)
            {
                log.Debug("Could not setup graph\r\n" + ex.Message);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Creates the filter graph and capture graph builder, finds the camera-control interface
        /// on the capture pin, and creates the sample grabber. The graph's control, window and
        /// event interfaces are taken from the graph object by casting. comObj is cleared after
        /// each successful assignment, so the finally block releases only an object that failed to
        /// be stored.
        /// </summary>
        private bool GetInterfaces()
        {
            Type comType = null;
            object comObj = null;
            try
            {
                // Get DirectShow interfaces
                comType = Type.GetTypeFromCLSID(Clsid.FilterGraph);
                // A null type means the filter graph CLSID is not registered on the machine.
                if (comType == null)
                    throw new NotImplementedException(@"DSCam FilterGraph not installed/registered!");
                comObj = Activator.CreateInstance(comType);
                this.graphBuilder = (IGraphBuilder)comObj; comObj = null;

                Guid clsid = Clsid.CaptureGraphBuilder2;
                Guid riid = typeof(ICaptureGraphBuilder2).GUID;
                comObj = DsBugWO.CreateDsInstance(ref clsid, ref riid);
                this.capGraph = (ICaptureGraphBuilder2)comObj; comObj = null;


                Guid category = PinCategory.Capture;
                Guid MediaType = DShowNET.MediaType.Video;
                Guid iid = typeof(IAMCameraControl).GUID;
                comObj = null;
                // Any non-zero HRESULT, including success codes other than S_OK, counts as failure
                // here.
                int hr = this.capGraph.FindInterface(ref category, ref MediaType, this.capFilter, ref iid, out comObj);

                if (hr != 0)
                        return false;
                
                this.cameraControl = comObj as IAMCameraControl; comObj = null;

                
                CameraControlProperty prop = CameraControlProperty.Exposure;
                CameraControlFlags foo1 = CameraControlFlags.Manual;
                Int32 foo2 = 0;
                this.cameraControl.Get(prop, out foo2, out foo1);
                // Sets exposure to 1 in manual mode, reading the value before and after the write.
                this.cameraControl.Set(prop, 1, CameraControlFlags.Manual);
                this.cameraControl.Get(prop, out foo2, out foo1);

                Int32 min, max, step, defaultVal;
                this.cameraControl.GetRange(CameraControlProperty.Exposure, out min, out max, out step, out defaultVal, out foo1);
                // -7 .... 3536 -> ca. 5 ms bis 5 s

                comType = Type.GetTypeFromCLSID(Clsid.SampleGrabber);
                if (comType == null)
                    throw new NotImplementedException(@"DSCam SampleGrabber not installed/registered!");
                comObj = Activator.CreateInstance(comType);
                this.sampGrabber = (ISampleGrabber)comObj; comObj = null;

                // These casts perform COM QueryInterface on the filter graph object, which
                // provides all three interfaces.
                this.mediaCtrl = (IMediaControl)this.graphBuilder;
                this.videoWin = (IVideoWindow)this.graphBuilder;
                this.mediaEvt = (IMediaEventEx)this.graphBuilder;
                // The sample grabber object is also a filter, so the graph can add it directly.
                this.baseGrabFlt = (IBaseFilter)this.sampGrabber;
            }
            catch (Exception ex)
            {
                log.Debug("Could not get interfaces\r\n" + ex.Message);
                return false;
            }
            finally
            {
                if (comObj != null)
                    Marshal.ReleaseComObject(comObj);
                comObj = null;
            }
            return true;
        }

        /// <summary>
        /// Binds the device moniker to its IBaseFilter. capObj is cleared once stored, so the
        /// finally block releases it only when the cast fails.
        /// </summary>
        private bool CreateCaptureDevice(System.Runtime.InteropServices.ComTypes.IMoniker mon)
        {
            object capObj = null;
            try
            {
                Guid tFilter = typeof(IBaseFilter).GUID;
                mon.BindToObject(null, null, ref tFilter, out capObj);
                this.capFilter = (IBaseFilter)capObj; capObj = null;
                return true;
            }
            catch (Exception ex)
            {
                log.Debug("Could not create capture device\r\n" + ex.Message);
                return false;
            }
            finally
            {
                if (capObj != null)
                    Marshal.ReleaseComObject(capObj);
                capObj = null;
            }
        }

        /// <summary>
        /// Stops the graph first so no more frames reach the grabber callback during teardown. It
        /// then detaches the event notification and the video window before releasing the COM
        /// objects. Any exception during teardown is swallowed, so Disconnect never throws from
        /// here.
        /// </summary>
        private void CloseInterfaces()
        {
            try
            {
                if (this.mediaCtrl != null)
                {
                    this.mediaCtrl.Stop();
                    this.mediaCtrl = null;
                }

                if (this.mediaEvt != null)
                {
                    this.mediaEvt.SetNotifyWindow(IntPtr.Zero, WM_GRAPHNOTIFY, IntPtr.Zero);
                    this.mediaEvt = null;
                }

                if (this.videoWin != null)
                {
                    this.videoWin.put_Visible(OABool.False);
                    this.videoWin.put_Owner(IntPtr.Zero);
                    this.videoWin = null;
                }

                // The grabber filter is the sample grabber object, released below, so it is only
                // set to null here. The camera control came from FindInterface and holds its own
                // reference.
                this.baseGrabFlt = null;
                if (this.cameraControl != null) { Marshal.ReleaseComObject(this.cameraControl); this.cameraControl = null; }

                // Each field is set to null after release, so a second call skips objects that
                // were already released.
                if (this.sampGrabber != null) { Marshal.ReleaseComObject(this.sampGrabber); this.sampGrabber = null; }
                if (this.capGraph != null) { Marshal.ReleaseComObject(this.capGraph); this.capGraph = null; }
                if (this.graphBuilder != null) { Marshal.ReleaseComObject(this.graphBuilder); this.graphBuilder = null; }
                if (this.capFilter != null) { Marshal.ReleaseComObject(this.capFilter); this.capFilter = null; }
            }
            catch
            {
            }
        }


        /// <summary>
        /// Not used: the grabber is registered for BufferCB (SetCallback(this, 1)).
        /// </summary>
        public int SampleCB(double sampleTime, IntPtr sample)
        {
            return 0;
        }

        /// <summary>
        /// Copies the grabbed frame (24-bit BGR rows, bottom-up, each padded to 4 bytes) into the image of the
        /// waiting snap and releases it; frames that arrive while no snap waits are dropped.
        /// </summary>
        public unsafe int BufferCB(double sampleTime, IntPtr buffer, int bufferLength)
        {
            lock (this.acquisitionLock)
            {
                if (this.captured || this.cameraImageStream == null)
                {
                    return 0;
                }

                int lineBytes = this.Width * 3;
                int stride = (lineBytes + 3) & ~3;
                if (buffer == IntPtr.Zero || bufferLength < stride * this.Height)
                {
                    return 0;
                }

                this.cameraImageStream.Initialize(this.Width, this.Height, PixelType.Bgr24);
                this.cameraImageStream.Image2d.BeginAccess();
                try
                {
                    byte** lines = (byte**)this.cameraImageStream.Image2d.GetDataLines();
                    byte* source = (byte*)buffer;
                    for (int y = 0; y < this.Height; y++)
                    {
                        Buffer.MemoryCopy(source + (this.Height - 1 - y) * stride, lines[y], lineBytes, lineBytes);
                    }
                }
                finally
                {
                    this.cameraImageStream.Image2d.EndAccess();
                }

                this.captured = true;
                this.manualResetEvent.Set();
            }

            return 0;
        }

        /// <summary>
        /// Empties the graph event queue. Each GetEvent uses a zero timeout, so the loop stops as
        /// soon as no event is left (negative HRESULT). FreeEventParams is called for every event
        /// so its parameters are freed.
        /// </summary>
        private void onGraphNotify()
        {
            log.Debug("DSCam: OnGraphNotify");
            DsEvCode code;
            int p1, p2;
            int hr = 0;

            do
            {
                hr = this.mediaEvt.GetEvent(out code, out p1, out p2, 0);
                if (hr < 0)
                    return;
                hr = this.mediaEvt.FreeEventParams(code, p1, p2);

                log.Debug("DSCam: In OnGraphNotify : "  + hr.ToString());

            } while (hr == 0);
        }
    }
}
