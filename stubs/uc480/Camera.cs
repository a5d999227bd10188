// Stand-in for the uc480 camera SDK's camera object: a simulated sensor that keeps every setting it is sent (area of interest, binning, pixel format, exposure, frame rate, pixel clock, gains) and fills image memory of that size and depth with a frame per trigger.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Threading;
using uc480.Defines;
using uc480.Types;

namespace uc480
{
    public class Camera
    {
        private const int SensorWidth = 2560;
        private const int SensorHeight = 1920;
        private const int MinPixelClock = 5;
        private const int MaxPixelClock = 43;
        private const int EEPROMSize = 64;

        private readonly object sync = new object();
        private readonly Dictionary<int, ImageMemory> memories = new Dictionary<int, ImageMemory>();
        private int nextMemId = 1;
        private int activeMemId;
        private bool isOpen;
        private int cameraId;
        private Thread captureThread;
        private volatile bool capturing;
        private int lastErrorCode;
        private readonly byte[] eeprom = new byte[EEPROMSize];
        private string lastErrorMessage = string.Empty;

        private System.Drawing.Rectangle aoi = new System.Drawing.Rectangle(0, 0, SensorWidth, SensorHeight);
        private int binningX = 1;
        private int binningY = 1;
        private ColorMode colorMode = ColorMode.Mono8;
        private TriggerMode triggerMode = TriggerMode.Continuous;
        private double exposure = 10.0;
        private double frameRate = 10.0;
        private int pixelClock = MaxPixelClock;
        private int masterGain = 100;
        private int redGain = 100;
        private int greenGain = 100;
        private int blueGain = 100;
        private bool gainBoost;
        private int saturationU = 100;
        private int saturationV = 100;
        private ColorCorrectionMode colorCorrectionMode = ColorCorrectionMode.Disable;
        private double colorCorrectionFactor;

        public Camera()
        {
            Information = new InformationAccess(this);
            Trigger = new TriggerAccess(this);
            Acquisition = new AcquisitionAccess(this);
            Memory = new MemoryAccess(this);
            Display = new DisplayAccess();
            Gain = new GainAccess(this);
            AutoFeatures = new AutoFeaturesAccess();
            Timing = new TimingAccess(this);
            Size = new SizeAccess(this);
            Saturation = new SaturationAccess(this);
            PixelFormat = new PixelFormatAccess(this);
            Color = new ColorAccess(this);
        }

        /// <summary>
        /// Raised when a frame has been written to the active image memory.
        /// </summary>
        public event EventHandler EventFrame;

        /// <summary>
        /// This stub never raises EventCaptureStatus. The SDK raises it when the camera reports a
        /// change of capture status, such as a transfer error.
        /// </summary>
        public event EventHandler EventCaptureStatus;

        public InformationAccess Information { get; private set; }

        public TriggerAccess Trigger { get; private set; }

        public AcquisitionAccess Acquisition { get; private set; }

        public MemoryAccess Memory { get; private set; }

        public DisplayAccess Display { get; private set; }

        public GainAccess Gain { get; private set; }

        public AutoFeaturesAccess AutoFeatures { get; private set; }

        public TimingAccess Timing { get; private set; }

        public SizeAccess Size { get; private set; }

        public SaturationAccess Saturation { get; private set; }

        public PixelFormatAccess PixelFormat { get; private set; }

        public ColorAccess Color { get; private set; }

        /// <summary>
        /// Opens the camera with the given id (1 is the first camera of the list).
        /// </summary>
        public Status Init(int id, IntPtr windowHandle)
        {
            if (id < 1)
            {
                return Fail(Status.InvalidParameter, "Camera id must be 1 or more.");
            }

            cameraId = id;
            isOpen = true;
            return Status.Success;
        }

        public Status Exit()
        {
            StopCapture();
            lock (sync)
            {
                foreach (ImageMemory memory in memories.Values)
                {
                    memory.Dispose();
                }

                memories.Clear();
                activeMemId = 0;
            }

            isOpen = false;
            return Status.Success;
        }

        private static int BytesPerPixel(ColorMode mode)
        {
            switch (mode)
            {
                case ColorMode.Mono12:
                case ColorMode.Mono16:
                    return 2;
                case ColorMode.BGR8Packed:
                    return 3;
                case ColorMode.BGR10Packed:
                    return 4;
                default:
                    return 1;
            }
        }

        private static int BitsPerChannel(ColorMode mode)
        {
            switch (mode)
            {
                case ColorMode.Mono12:
                    return 12;
                case ColorMode.Mono16:
                    return 16;
                case ColorMode.BGR10Packed:
                    return 10;
                default:
                    return 8;
            }
        }

        private Status Fail(Status status, string message)
        {
            lastErrorCode = (int)status;
            lastErrorMessage = message;
            return status;
        }

        private Status CheckOpen()
        {
            return isOpen ? Status.Success : Fail(Status.CameraNotOpen, "Camera is not open.");
        }

        private Status AllocateMemory(ref int memId, bool select)
        {
            Status status = CheckOpen();
            if (status != Status.Success)
            {
                return status;
            }

            lock (sync)
            {
                memId = nextMemId++;
                memories[memId] = new ImageMemory(aoi.Width, aoi.Height, colorMode);
                if (select)
                {
                    activeMemId = memId;
                }
            }

            return Status.Success;
        }

        private Status FreeMemory(int[] memIds)
        {
            lock (sync)
            {
                foreach (int memId in memIds)
                {
                    ImageMemory memory;
                    if (memories.TryGetValue(memId, out memory))
                    {
                        memory.Dispose();
                        memories.Remove(memId);
                    }

                    if (activeMemId == memId)
                    {
                        activeMemId = 0;
                    }
                }
            }

            return Status.Success;
        }

        private ImageMemory FindMemory(int memId)
        {
            lock (sync)
            {
                ImageMemory memory;
                return memories.TryGetValue(memId, out memory) ? memory : null;
            }
        }

        /// <summary>
        /// Writes one frame into the active memory: a diagonal ramp whose level follows exposure
        /// and master gain, clipped to the bit depth of the pixel format.
        /// </summary>
        private Status TakeFrame()
        {
            ImageMemory memory;
            lock (sync)
            {
                memory = FindMemory(activeMemId);
                if (memory == null)
                {
                    return Fail(Status.NoSuccess, "No active image memory.");
                }

                if (!memory.IsLocked)
                {
                    int maxValue = (1 << BitsPerChannel(memory.ColorMode)) - 1;
                    double level = Math.Min(1.0, exposure / 100.0) * masterGain / 100.0;
                    memory.Fill(maxValue, level);
                }
            }

            EventFrame?.Invoke(this, EventArgs.Empty);
            return Status.Success;
        }

        private Status StartCapture()
        {
            Status status = CheckOpen();
            if (status != Status.Success || capturing)
            {
                return status;
            }

            capturing = true;
            // This thread writes the frames, timed by Thread.Sleep at the stored frame rate. It
            // replaces the image stream that the SDK receives from the camera, so frame timing
            // here follows only the sleep interval.
            captureThread = new Thread(() =>
            {
                while (capturing)
                {
                    if (triggerMode == TriggerMode.Continuous)
                    {
                        TakeFrame();
                    }

                    Thread.Sleep(Math.Max(1, (int)(1000.0 / Math.Max(frameRate, 0.1))));
                }
            }) { IsBackground = true, Name = "uc480 simulated capture" };
            captureThread.Start();
            return Status.Success;
        }

        private Status StopCapture()
        {
            capturing = false;
            Thread thread = captureThread;
            captureThread = null;
            if (thread != null && thread != Thread.CurrentThread)
            {
                thread.Join(2000);
            }

            return Status.Success;
        }

        private void ClipAoi()
        {
            int maxWidth = SensorWidth / binningX;
            int maxHeight = SensorHeight / binningY;
            int x = Math.Max(0, Math.Min(aoi.X, maxWidth - 1));
            int y = Math.Max(0, Math.Min(aoi.Y, maxHeight - 1));
            aoi = new System.Drawing.Rectangle(x, y, Math.Max(1, Math.Min(aoi.Width, maxWidth - x)), Math.Max(1, Math.Min(aoi.Height, maxHeight - y)));
        }

        /// <summary>
        /// Longest frame time at the current pixel clock, in seconds: a slower clock gives longer frames.
        /// </summary>
        private double MaxFrameTime
        {
            get { return 10.0 * MaxPixelClock / pixelClock; }
        }

        /// <summary>
        /// Shortest frame time: the lines of the area of interest read out at the pixel clock.
        /// </summary>
        private double MinFrameTime
        {
            get { return Math.Max(0.001, (double)aoi.Width * aoi.Height / (pixelClock * 1.0e6)); }
        }

        private sealed class ImageMemory : IDisposable
        {
            public ImageMemory(int width, int height, ColorMode colorMode)
            {
                Width = width;
                Height = height;
                ColorMode = colorMode;
                int lineBytes = width * BytesPerPixel(colorMode);
                Pitch = (lineBytes + 3) / 4 * 4;
                Data = Marshal.AllocHGlobal(Pitch * height);
            }

            public int Width { get; private set; }

            public int Height { get; private set; }

            public int Pitch { get; private set; }

            public ColorMode ColorMode { get; private set; }

            public IntPtr Data { get; private set; }

            public bool IsLocked { get; set; }

            public void Fill(int maxValue, double level)
            {
                int bytesPerPixel = BytesPerPixel(ColorMode);
                int span = Math.Max(1, Width + Height - 2);
                var line = new byte[Pitch];
                for (int y = 0; y < Height; y++)
                {
                    for (int x = 0; x < Width; x++)
                    {
                        int value = (int)Math.Round(maxValue * level * (x + y) / span);
                        int offset = x * bytesPerPixel;
                        switch (ColorMode)
                        {
                            case ColorMode.Mono12:
                            case ColorMode.Mono16:
                                line[offset] = (byte)value;
                                line[offset + 1] = (byte)(value >> 8);
                                break;
                            case ColorMode.BGR8Packed:
                                line[offset] = line[offset + 1] = line[offset + 2] = (byte)value;
                                break;
                            case ColorMode.BGR10Packed:
                                int packed = value | (value << 10) | (value << 20);
                                line[offset] = (byte)packed;
                                line[offset + 1] = (byte)(packed >> 8);
                                line[offset + 2] = (byte)(packed >> 16);
                                line[offset + 3] = (byte)(packed >> 24);
                                break;
                            default:
                                line[offset] = (byte)value;
                                break;
                        }
                    }

                    Marshal.Copy(line, 0, Data + y * Pitch, Pitch);
                }
            }

            public void Dispose()
            {
                if (Data != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(Data);
                    Data = IntPtr.Zero;
                }
            }
        }

        public sealed class InformationAccess
        {
            private readonly Camera camera;

            internal InformationAccess(Camera camera)
            {
                this.camera = camera;
            }

            /// <summary>
            /// This stub only returns Success. The SDK clears the camera's capture status counters.
            /// </summary>
            public Status ResetCaptureStatus()
            {
                return Status.Success;
            }

            public Status GetLastError(out int errorCode, out string errorMessage)
            {
                errorCode = camera.lastErrorCode;
                errorMessage = camera.lastErrorMessage;
                return Status.Success;
            }

            /// <summary>
            /// This stub writes fixed values, even when the camera is not open, before reporting
            /// CameraNotOpen. The SDK reports what it reads from the attached sensor.
            /// </summary>
            public Status GetSensorInfo(ref SensorInfo sensorInfo)
            {
                sensorInfo.SensorName = "Simulated sensor";
                sensorInfo.MaxSize = new System.Drawing.Size(SensorWidth, SensorHeight);
                sensorInfo.PixelSize = 220;
                sensorInfo.SensorColorMode = SensorColorMode.RGBBayer;
                return camera.CheckOpen();
            }

            /// <summary>
            /// The id here is fixed text, and the serial number is only the opened id padded to ten
            /// digits. The SDK reads both from the camera.
            /// </summary>
            public Status GetCameraInfo(ref CameraInfo cameraInfo)
            {
                cameraInfo.ID = "Simulated";
                cameraInfo.SerialNumber = string.Format("{0:D10}", camera.cameraId);
                return camera.CheckOpen();
            }

            /// <summary>
            /// Reads <paramref name="count"/> bytes of the camera's user memory chip from
            /// <paramref name="offset"/>; a new camera's memory holds zeros.
            /// </summary>
            public Status ReadEEPROM(int offset, byte[] data, int count)
            {
                if (data == null || offset < 0 || count < 0 || offset + count > EEPROMSize || count > data.Length)
                {
                    return camera.Fail(Status.InvalidParameter, "The range lies outside the memory chip.");
                }

                Array.Copy(camera.eeprom, offset, data, 0, count);
                return camera.CheckOpen();
            }

            /// <summary>
            /// Writes <paramref name="count"/> bytes of <paramref name="data"/> to the camera's user
            /// memory chip at <paramref name="offset"/>.
            /// </summary>
            public Status WriteEEPROM(int offset, byte[] data, int count)
            {
                if (data == null || offset < 0 || count < 0 || offset + count > EEPROMSize || count > data.Length)
                {
                    return camera.Fail(Status.InvalidParameter, "The range lies outside the memory chip.");
                }

                Array.Copy(data, 0, camera.eeprom, offset, count);
                return camera.CheckOpen();
            }
        }

        public sealed class TriggerAccess
        {
            private readonly Camera camera;

            internal TriggerAccess(Camera camera)
            {
                this.camera = camera;
            }

            public Status Set(TriggerMode mode)
            {
                camera.triggerMode = mode;
                return Status.Success;
            }
        }

        public sealed class AcquisitionAccess
        {
            private readonly Camera camera;

            internal AcquisitionAccess(Camera camera)
            {
                this.camera = camera;
            }

            /// <summary>
            /// Takes one frame into the active image memory.
            /// </summary>
            public Status Freeze()
            {
                Status status = camera.CheckOpen();
                return status != Status.Success ? status : camera.TakeFrame();
            }

            /// <summary>
            /// Starts taking frames at the frame rate (in continuous trigger mode).
            /// </summary>
            public Status Capture()
            {
                return camera.StartCapture();
            }

            public Status Stop()
            {
                return camera.StopCapture();
            }

            public Status HasStarted(out bool started)
            {
                started = camera.capturing;
                return Status.Success;
            }
        }

        public sealed class MemoryAccess
        {
            private readonly Camera camera;

            internal MemoryAccess(Camera camera)
            {
                this.camera = camera;
            }

            /// <summary>
            /// Allocates image memory of the current area of interest and pixel format.
            /// </summary>
            public Status Allocate(ref int memId, bool select)
            {
                return camera.AllocateMemory(ref memId, select);
            }

            public Status Free(int[] memIds)
            {
                return camera.FreeMemory(memIds);
            }

            public Status GetActive(out int memId)
            {
                memId = camera.activeMemId;
                return Status.Success;
            }

            public Status SetActive(int memId)
            {
                if (camera.FindMemory(memId) == null)
                {
                    return camera.Fail(Status.InvalidParameter, "Unknown image memory " + memId + ".");
                }

                camera.activeMemId = memId;
                return Status.Success;
            }

            public Status GetPitch(int memId, out int pitch)
            {
                ImageMemory memory = camera.FindMemory(memId);
                pitch = memory != null ? memory.Pitch : 0;
                return memory != null ? Status.Success : camera.Fail(Status.InvalidParameter, "Unknown image memory " + memId + ".");
            }

            public Status ToIntPtr(int memId, out IntPtr data)
            {
                ImageMemory memory = camera.FindMemory(memId);
                data = memory != null ? memory.Data : IntPtr.Zero;
                return memory != null ? Status.Success : camera.Fail(Status.InvalidParameter, "Unknown image memory " + memId + ".");
            }

            public Status Lock(int memId)
            {
                return SetLocked(memId, true);
            }

            public Status Unlock(int memId)
            {
                return SetLocked(memId, false);
            }

            private Status SetLocked(int memId, bool locked)
            {
                ImageMemory memory = camera.FindMemory(memId);
                if (memory == null)
                {
                    return camera.Fail(Status.InvalidParameter, "Unknown image memory " + memId + ".");
                }

                memory.IsLocked = locked;
                return Status.Success;
            }
        }

        public sealed class DisplayAccess
        {
            internal DisplayAccess()
            {
                Mode = new DisplayModeAccess();
            }

            public DisplayModeAccess Mode { get; private set; }

            public sealed class DisplayModeAccess
            {
                public DisplayMode Current { get; private set; }

                /// <summary>
                /// This stub only records the mode. The SDK changes how and where the driver puts
                /// each frame.
                /// </summary>
                public Status Set(DisplayMode mode)
                {
                    Current = mode;
                    return Status.Success;
                }
            }
        }

        public sealed class GainAccess
        {
            internal GainAccess(Camera camera)
            {
                Hardware = new HardwareGainAccess(camera);
            }

            public HardwareGainAccess Hardware { get; private set; }

            public sealed class HardwareGainAccess
            {
                internal HardwareGainAccess(Camera camera)
                {
                    Factor = new FactorAccess(camera);
                    Scaled = new ScaledAccess(camera);
                    ConvertScaledToFactor = new ConvertAccess();
                    Boost = new BoostAccess(camera);
                }

                public FactorAccess Factor { get; private set; }

                public ScaledAccess Scaled { get; private set; }

                public ConvertAccess ConvertScaledToFactor { get; private set; }

                public BoostAccess Boost { get; private set; }

                /// <summary>
                /// Gain factors in hundredths (100 is a gain of 1).
                /// </summary>
                public sealed class FactorAccess
                {
                    private readonly Camera camera;

                    internal FactorAccess(Camera camera)
                    {
                        this.camera = camera;
                    }

                    public Status GetMaster(out int value)
                    {
                        value = camera.masterGain;
                        return Status.Success;
                    }

                    public Status GetRed(out int value)
                    {
                        value = camera.redGain;
                        return Status.Success;
                    }

                    public Status GetGreen(out int value)
                    {
                        value = camera.greenGain;
                        return Status.Success;
                    }

                    public Status GetBlue(out int value)
                    {
                        value = camera.blueGain;
                        return Status.Success;
                    }

                    public Status GetDefaultRed(out int value)
                    {
                        value = 100;
                        return Status.Success;
                    }

                    public Status GetDefaultGreen(out int value)
                    {
                        value = 100;
                        return Status.Success;
                    }

                    public Status GetDefaultBlue(out int value)
                    {
                        value = 100;
                        return Status.Success;
                    }

                    public Status SetMaster(int value)
                    {
                        camera.masterGain = Math.Max(100, value);
                        return Status.Success;
                    }

                    public Status SetRed(int value)
                    {
                        camera.redGain = Math.Max(100, value);
                        return Status.Success;
                    }

                    public Status SetGreen(int value)
                    {
                        camera.greenGain = Math.Max(100, value);
                        return Status.Success;
                    }

                    public Status SetBlue(int value)
                    {
                        camera.blueGain = Math.Max(100, value);
                        return Status.Success;
                    }
                }

                /// <summary>
                /// Gains on the scale 0..100, mapped onto factors 100..ConvertAccess.MaxFactor.
                /// </summary>
                public sealed class ScaledAccess
                {
                    private readonly Camera camera;

                    internal ScaledAccess(Camera camera)
                    {
                        this.camera = camera;
                    }

                    public Status SetRed(int value)
                    {
                        camera.redGain = ConvertAccess.ToFactor(value);
                        return Status.Success;
                    }

                    public Status SetGreen(int value)
                    {
                        camera.greenGain = ConvertAccess.ToFactor(value);
                        return Status.Success;
                    }

                    public Status SetBlue(int value)
                    {
                        camera.blueGain = ConvertAccess.ToFactor(value);
                        return Status.Success;
                    }
                }

                public sealed class ConvertAccess
                {
                    internal const int MaxFactor = 400;

                    internal ConvertAccess()
                    {
                    }

                    public Status Red(int scaled, ref int factor)
                    {
                        factor = ToFactor(scaled);
                        return Status.Success;
                    }

                    internal static int ToFactor(int scaled)
                    {
                        scaled = Math.Max(0, Math.Min(100, scaled));
                        return 100 + (MaxFactor - 100) * scaled / 100;
                    }
                }

                public sealed class BoostAccess
                {
                    private readonly Camera camera;

                    internal BoostAccess(Camera camera)
                    {
                        this.camera = camera;
                    }

                    public Status GetEnable(out bool enabled)
                    {
                        enabled = camera.gainBoost;
                        return Status.Success;
                    }

                    public Status SetEnable(bool enabled)
                    {
                        camera.gainBoost = enabled;
                        return Status.Success;
                    }
                }
            }
        }

        /// <summary>
        /// The camera's own automatic functions: the simulated sensor has none running, so
        /// switching them off always succeeds and the tuning values are kept.
        /// </summary>
        public sealed class AutoFeaturesAccess
        {
            internal AutoFeaturesAccess()
            {
                Software = new SoftwareAccess();
            }

            public SoftwareAccess Software { get; private set; }

            public sealed class SoftwareAccess
            {
                private readonly Dictionary<string, object> settings = new Dictionary<string, object>();

                public Status SetEnableAutoShutter(bool enable)
                {
                    return Keep("AutoShutter", enable);
                }

                public Status SetEnableAutoGain(bool enable)
                {
                    return Keep("AutoGain", enable);
                }

                public Status SetEnableAutoFramerate(bool enable)
                {
                    return Keep("AutoFramerate", enable);
                }

                public Status SetEnableAutoWhiteBalance(bool enable)
                {
                    return Keep("AutoWhiteBalance", enable);
                }

                public Status SetEnableAutoBrightnessOnce(bool enable)
                {
                    return Keep("AutoBrightnessOnce", enable);
                }

                public Status SetEnableAutoWhitebalanceOnce(bool enable)
                {
                    return Keep("AutoWhitebalanceOnce", enable);
                }

                public Status SetAutoWhitebalanceOffset(int red, int blue)
                {
                    return Keep("AutoWhitebalanceOffset", new[] { red, blue });
                }

                public Status SetAutoWhitebalanceGainRange(int minimum, int maximum, int increment)
                {
                    return Keep("AutoWhitebalanceGainRange", new[] { minimum, maximum, increment });
                }

                public Status SetAutoWhitebalanceHysteresis(int value)
                {
                    return Keep("AutoWhitebalanceHysteresis", value);
                }

                public Status SetAutoWhitebalanceSkipframes(int value)
                {
                    return Keep("AutoWhitebalanceSkipframes", value);
                }

                public Status SetAutoWhitebalanceSpeed(int value)
                {
                    return Keep("AutoWhitebalanceSpeed", value);
                }

                /// <summary>
                /// Each value is only stored under its name and is never read back or applied to
                /// frames. The SDK's software auto functions go on to adjust exposure, gain, frame
                /// rate or white balance of the frames that follow.
                /// </summary>
                private Status Keep(string name, object value)
                {
                    settings[name] = value;
                    return Status.Success;
                }
            }
        }

        public sealed class TimingAccess
        {
            internal TimingAccess(Camera camera)
            {
                Exposure = new ExposureAccess(camera);
                Framerate = new FramerateAccess(camera);
                PixelClock = new PixelClockAccess(camera);
            }

            public ExposureAccess Exposure { get; private set; }

            public FramerateAccess Framerate { get; private set; }

            public PixelClockAccess PixelClock { get; private set; }

            /// <summary>
            /// Exposure in milliseconds, at most one frame time long.
            /// </summary>
            public sealed class ExposureAccess
            {
                private const double Increment = 0.01;
                private readonly Camera camera;

                internal ExposureAccess(Camera camera)
                {
                    this.camera = camera;
                }

                public Status Get(out double exposure)
                {
                    exposure = camera.exposure;
                    return Status.Success;
                }

                public Status Set(double exposure)
                {
                    double min, max, increment;
                    GetRange(out min, out max, out increment);
                    camera.exposure = Math.Max(min, Math.Min(max, exposure));
                    return Status.Success;
                }

                public Status GetRange(out double min, out double max, out double increment)
                {
                    min = Increment;
                    max = 1000.0 / camera.frameRate;
                    increment = Increment;
                    return Status.Success;
                }
            }

            /// <summary>
            /// Frame rate in frames per second, within the frame times that the pixel clock allows.
            /// </summary>
            public sealed class FramerateAccess
            {
                private readonly Camera camera;

                internal FramerateAccess(Camera camera)
                {
                    this.camera = camera;
                }

                public Status Get(out double frameRate)
                {
                    frameRate = camera.frameRate;
                    return Status.Success;
                }

                public Status Set(double frameRate)
                {
                    double newFrameRate;
                    return Set(frameRate, out newFrameRate);
                }

                public Status Set(double frameRate, out double newFrameRate)
                {
                    double min, max, increment;
                    GetFrameRateRange(out min, out max, out increment);
                    camera.frameRate = Math.Max(min, Math.Min(max, frameRate));
                    newFrameRate = camera.frameRate;

                    // A shorter frame cuts the exposure down to it.
                    camera.exposure = Math.Min(camera.exposure, 1000.0 / camera.frameRate);
                    return Status.Success;
                }

                public Status GetFrameTimeRange(out double min, out double max, out double increment)
                {
                    min = camera.MinFrameTime;
                    max = camera.MaxFrameTime;
                    increment = 0.0001;
                    return Status.Success;
                }

                public Status GetFrameRateRange(out double min, out double max, out double increment)
                {
                    min = 1.0 / camera.MaxFrameTime;
                    max = 1.0 / camera.MinFrameTime;
                    increment = 0.01;
                    return Status.Success;
                }

                public Status GetFrameRateRange(out Range<double> range)
                {
                    double min, max, increment;
                    Status status = GetFrameRateRange(out min, out max, out increment);
                    range = new Range<double>(min, max, increment);
                    return status;
                }
            }

            /// <summary>
            /// Pixel clock in MHz.
            /// </summary>
            public sealed class PixelClockAccess
            {
                private readonly Camera camera;

                internal PixelClockAccess(Camera camera)
                {
                    this.camera = camera;
                }

                public Status Get(out int pixelClock)
                {
                    pixelClock = camera.pixelClock;
                    return Status.Success;
                }

                public Status Set(int pixelClock)
                {
                    if (pixelClock < MinPixelClock || pixelClock > MaxPixelClock)
                    {
                        return camera.Fail(Status.InvalidParameter, "Pixel clock out of range.");
                    }

                    camera.pixelClock = pixelClock;
                    double frameRate;
                    return camera.Timing.Framerate.Set(camera.frameRate, out frameRate);
                }

                public Status GetRange(out int min, out int max, out int increment)
                {
                    min = MinPixelClock;
                    max = MaxPixelClock;
                    increment = 1;
                    return Status.Success;
                }

                public Status GetRange(out Range<int> range)
                {
                    range = new Range<int>(MinPixelClock, MaxPixelClock, 1);
                    return Status.Success;
                }
            }
        }

        public sealed class SizeAccess
        {
            internal SizeAccess(Camera camera)
            {
                Binning = new BinningAccess(camera);
                AOI = new AoiAccess(camera);
            }

            public BinningAccess Binning { get; private set; }

            public AoiAccess AOI { get; private set; }

            public sealed class BinningAccess
            {
                private readonly Camera camera;

                internal BinningAccess(Camera camera)
                {
                    this.camera = camera;
                }

                /// <summary>
                /// Sets both binning factors; the area of interest, given in binned pixels, is
                /// scaled along and clipped to the binned sensor.
                /// </summary>
                public Status Set(Defines.Binning binning)
                {
                    int x = (binning & Defines.Binning.Binning4X) != 0 ? 4 : (binning & Defines.Binning.Binning2X) != 0 ? 2 : 1;
                    int y = (binning & Defines.Binning.Binning4Y) != 0 ? 4 : (binning & Defines.Binning.Binning2Y) != 0 ? 2 : 1;
                    System.Drawing.Rectangle sensorAoi = new System.Drawing.Rectangle(camera.aoi.X * camera.binningX, camera.aoi.Y * camera.binningY, camera.aoi.Width * camera.binningX, camera.aoi.Height * camera.binningY);
                    camera.binningX = x;
                    camera.binningY = y;
                    camera.aoi = new System.Drawing.Rectangle(sensorAoi.X / x, sensorAoi.Y / y, sensorAoi.Width / x, sensorAoi.Height / y);
                    camera.ClipAoi();
                    return Status.Success;
                }

                public Status GetFactorHorizontal(out int factor)
                {
                    factor = camera.binningX;
                    return Status.Success;
                }

                public Status GetFactorVertical(out int factor)
                {
                    factor = camera.binningY;
                    return Status.Success;
                }
            }

            /// <summary>
            /// Area of interest in binned pixels.
            /// </summary>
            public sealed class AoiAccess
            {
                private readonly Camera camera;

                internal AoiAccess(Camera camera)
                {
                    this.camera = camera;
                }

                public Status Get(ref System.Drawing.Rectangle rectangle)
                {
                    rectangle = camera.aoi;
                    return Status.Success;
                }

                public Status Set(int x, int y, int width, int height)
                {
                    if (width < 1 || height < 1 || x < 0 || y < 0 || x + width > SensorWidth / camera.binningX || y + height > SensorHeight / camera.binningY)
                    {
                        return camera.Fail(Status.InvalidParameter, "Area of interest outside the sensor.");
                    }

                    camera.aoi = new System.Drawing.Rectangle(x, y, width, height);
                    return Status.Success;
                }
            }
        }

        public sealed class SaturationAccess
        {
            private readonly Camera camera;

            internal SaturationAccess(Camera camera)
            {
                this.camera = camera;
            }

            public Status Get(out int saturationU, out int saturationV)
            {
                saturationU = camera.saturationU;
                saturationV = camera.saturationV;
                return Status.Success;
            }

            public Status Set(int saturationU, int saturationV)
            {
                camera.saturationU = saturationU;
                camera.saturationV = saturationV;
                return Status.Success;
            }
        }

        public sealed class PixelFormatAccess
        {
            private readonly Camera camera;

            internal PixelFormatAccess(Camera camera)
            {
                this.camera = camera;
            }

            /// <summary>
            /// Sets the pixel format of image memory allocated from now on.
            /// </summary>
            public Status Set(ColorMode mode)
            {
                camera.colorMode = mode;
                return Status.Success;
            }

            public Status Get(out ColorMode mode)
            {
                mode = camera.colorMode;
                return Status.Success;
            }
        }

        public sealed class ColorAccess
        {
            internal ColorAccess(Camera camera)
            {
                Converter = new ConverterAccess(camera);
                Correction = new CorrectionAccess(camera);
            }

            public ConverterAccess Converter { get; private set; }

            public CorrectionAccess Correction { get; private set; }

            public sealed class ConverterAccess
            {
                private readonly Camera camera;

                internal ConverterAccess(Camera camera)
                {
                    this.camera = camera;
                }

                public ColorConvertMode ConvertMode { get; private set; }

                public Status Set(ColorMode mode, ColorConvertMode convertMode)
                {
                    camera.colorMode = mode;
                    ConvertMode = convertMode;
                    return Status.Success;
                }
            }

            public sealed class CorrectionAccess
            {
                private readonly Camera camera;

                internal CorrectionAccess(Camera camera)
                {
                    this.camera = camera;
                }

                public Status Get(ref ColorCorrectionMode mode, ref double factor)
                {
                    mode = camera.colorCorrectionMode;
                    factor = camera.colorCorrectionFactor;
                    return Status.Success;
                }

                public Status Set(ColorCorrectionMode mode, double factor)
                {
                    camera.colorCorrectionMode = mode;
                    camera.colorCorrectionFactor = factor;
                    return Status.Success;
                }
            }
        }
    }
}
