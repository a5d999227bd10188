/*
 * Reads and writes one uc480 camera's acquisition settings. It converts between the application's
 * units and the driver's integer hundredths, clamps values to the ranges the camera reports, and
 * snaps white balance gains to the camera's scaled gain steps. Sensor data and the gain lookup
 * table are read once in the constructor and reused afterwards. Failed driver calls go through
 * CheckResult, which throws with the caller's name, file and line. CacheCurrentState and
 * RestoreCachedState take a snapshot of the timing and geometry settings and reapply it.
 */
using System;
using System.Drawing;
using System.Windows;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using Zenlelio.Micro.LM;
using uc480.Defines;
using Size = System.Windows.Size;

namespace Zenlelio.Micro.Cameras.CydaViaEL.Cameras.CydaViaEL
{
    internal partial class ParameterBridge
    {
        // ReSharper disable InconsistentNaming
        private struct SensorDataUI358X
        {
            /// <summary>
            /// Fixed values for one sensor. Only MinFrame and FrameStepSize feed the properties
            /// below; MaxFrame and PixelSize are read from the sensor info instead.
            /// </summary>
            public static readonly Rectangle MaxFrame = new Rectangle(0, 0, 2560, 1920);
            public static readonly Size PixelSize = new Size(2.2, 2.2);
            public static readonly Rectangle MinFrame = new Rectangle(0, 0, 32, 4);
            public static readonly Size FrameStepSize = new Size(4, 2);
        }
        // ReSharper restore InconsistentNaming

        private readonly uc480.Camera camera;

        /// <summary>
        /// Read once in the constructor and not refreshed.
        /// </summary>
        private readonly uc480.Types.SensorInfo sensorInfo;
        /// <summary>
        /// Maps scaled gain index 0..100 to the camera's gain factor, so GetNearestGainFactor can
        /// turn a factor back into an index without calling the driver.
        /// </summary>
        private readonly int[] rgbGainFactors = new int[101];
        private ParameterState cachedParameterState;

        /// <summary>
        /// Factors for scaled indices 0 and 100, which are the bounds that white balance gains are
        /// clipped to.
        /// </summary>
        private int rgbGainMin, rgbGainMax;

        #region EEPROM comm

        /// <summary>
        /// Native entry point for reading the camera EEPROM; callers supply a raw pointer and a
        /// byte count.
        /// </summary>
        [DllImport("uc480_64.dll", EntryPoint = "is_ReadEEPROMEx")]
        public static unsafe extern int ReadEEPROMEx(int s32CamHandle, int s32Target, int s32Offset, void* pData, int s32Count, int s32Option);

        #endregion

        public ParameterBridge(uc480.Camera camera)
        {
            if (camera == null)
                throw new TypeInitializationException("ParameterBridge", new ArgumentNullException("camera"));

            this.camera = camera;

            // directly query constant camera parameters that are never changed from the outside and store them locally
            CheckResult(this.camera.Information.GetSensorInfo(ref this.sensorInfo));

            this.camera.Gain.Hardware.ConvertScaledToFactor.Red(0, ref this.rgbGainMin);
            this.camera.Gain.Hardware.ConvertScaledToFactor.Red(100, ref this.rgbGainMax);

            // The red channel's conversion serves as the table for all channels, because the white
            // balance setter snaps red, green and blue against it.
            for (int i = 0; i <= 100; i++)
            {
                this.camera.Gain.Hardware.ConvertScaledToFactor.Red(i, ref this.rgbGainFactors[i]);
            }
        }

        #region Constant parameters
        public bool IsColorCorrectionEnabled
        {
            get
            {
                uc480.Defines.ColorCorrectionMode mode = default(uc480.Defines.ColorCorrectionMode);
                double factor = 0;
                camera.Color.Correction.Get(ref mode, ref factor);
                return (mode != ColorCorrectionMode.Disable);
            }

            set
            {
                // Enabling uses correction factor 1.0 and disabling sends 0.0; the getter reports
                // true for any mode other than Disable.
                if (value)
                    camera.Color.Correction.Set(ColorCorrectionMode.Enable, 1.0);
                else
                    camera.Color.Correction.Set(ColorCorrectionMode.Disable, 0.0);
            }
        }

        public Rectangle MaxFrame
        {
            get 
            {
                return new Rectangle(0, 0, sensorInfo.MaxSize.Width, sensorInfo.MaxSize.Height);
            }
        }

        public Size PixelSize
        {
            get 
            { 
                uc480.Types.SensorInfo info = this.sensorInfo;
                // Pixel size is reported in hundredths, so 220 becomes 2.2 in both directions.
                return new Size((double)info.PixelSize / 100, (double)sensorInfo.PixelSize / 100);
            }
        }

        public Rectangle MinFrame
        {
            get { return SensorDataUI358X.MinFrame; }
        }

        public Size FrameStepSize
        {
            get { return SensorDataUI358X.FrameStepSize; }
        }

        public bool HasRgbMode
        {
            // True only for Bayer color sensors.
            get { return (sensorInfo.SensorColorMode == SensorColorMode.RGBBayer); }
        }

        #endregion

        #region White Balance
        public CameraWhiteBalanceValues WhiteBalanceValues
        {
            get
            {
                int r;
                camera.Gain.Hardware.Factor.GetRed(out r);
                int g;
                camera.Gain.Hardware.Factor.GetGreen(out g);
                int b;
                camera.Gain.Hardware.Factor.GetBlue(out b);

                // Reads the camera's raw gain factors, not the scaled indices that the setter
                // writes, and inverts them back into white balance values.
                IDSGainFactors factors = new IDSGainFactors(r, g, b);

                return factors.ToWhiteBalanceValues();
            }

            set
            {
                // Each channel goes through three steps. It becomes a reciprocal gain factor in
                // hundredths, is clipped to the factors of scaled 0 and 100, and is then replaced
                // by the scaled index whose factor is nearest, which is what the Scaled setters
                // take.
                IDSGainFactors factors = IDSGainFactors.FromWhiteBalanceValues(value);

                Func<int, int> Clip = factor =>
                {
                    factor = Math.Max(factor, rgbGainMin);
                    factor = Math.Min(factor, rgbGainMax);

                    return factor;
                };

                Func<int, int> Adjust = factor =>
                {
                    factor = Clip(factor);
                    return GetNearestGainFactor(factor, true);
                };

                int r = Adjust(factors.Red);
                int g = Adjust(factors.Green);
                int b = Adjust(factors.Blue);

                camera.Gain.Hardware.Scaled.SetRed(r);
                camera.Gain.Hardware.Scaled.SetGreen(g);
                camera.Gain.Hardware.Scaled.SetBlue(b);
            }
        }

        #endregion

        #region LM settings

        public string SerialNumber
        {
            get
            {
                uc480.Types.CameraInfo cameraInfo = default(uc480.Types.CameraInfo);
                // Throws if the info query fails, rather than returning an empty serial number.
                CheckResult(camera.Information.GetCameraInfo(ref cameraInfo));

                return cameraInfo.SerialNumber;
            }
        }

        public string EEPROMData
        {
            get
            {
                return ReadEEPROMIdentifyer();
            }
        }

        public double Framerate
        {
            get 
            {
                double currentFramerate;
                CheckResult(camera.Timing.Framerate.Get(out currentFramerate));
                return currentFramerate;
            }

            set
            {
                double minFramerate;
                double maxFramerate;
                double numFramerate;
                // Out-of-range rates are clamped to the camera's current range instead of being
                // rejected; the getter reads back the rate the camera actually applied.
                camera.Timing.Framerate.GetFrameRateRange(out minFramerate, out maxFramerate, out numFramerate);

                if (value < minFramerate)
                    value = minFramerate;
                else if (value > maxFramerate)
                    value = maxFramerate;

                double currentFramerate;
                CheckResult(camera.Timing.Framerate.Set(value, out currentFramerate));
            }
        }

        public int PixelClock
        {
            get 
            {
                int value;
                CheckResult(camera.Timing.PixelClock.Get(out value));
                return value;
            }

            set
            {
                const int MAX_BULK_COUNT = 100; // =100 MHz
                const int SIZE_OF_BULK = 50; // =50 MHz

                // Rounds down to a step that grows with the clock: 1 up to 50, 2 above 50 and 4
                // above 100. For example, 87 becomes 86 and 123 becomes 120.
                int adjustmentFactor = value > MAX_BULK_COUNT ? 4 : value > SIZE_OF_BULK ? 2 : 1;

                value -= value % adjustmentFactor;

                CheckResult(camera.Timing.PixelClock.Set(value));
            }
        }

        /// <summary>
        /// Queries the range on every read, so the value follows whatever the camera currently
        /// allows.
        /// </summary>
        public int MaxPixelClock
        {
            get
            {
                uc480.Types.Range<int> range;
                camera.Timing.PixelClock.GetRange(out range);

                return range.Maximum;
            }
        }

        public int MinPixelClock
        {
            get
            {
                uc480.Types.Range<int> range;
                camera.Timing.PixelClock.GetRange(out range);

                return range.Minimum;
            }
        }

        /// <summary>
        /// Only reports the step; the ExposureTime setter clamps to the range but does not round to
        /// this step.
        /// </summary>
        public double ExposureTimeInc
        {
            get
            {
                double min;
                double max;
                double increment;

                camera.Timing.Exposure.GetRange(out min, out max, out increment);

                return increment;
            }
        }

        public double ExposureTime
        {
            get 
            {
                double result;
                CheckResult(camera.Timing.Exposure.Get(out result));

                return result; 
            }

            set
            {
                double min;
                double max;
                double increment;

                // Clamped to the camera's currently reported range rather than rejected.
                camera.Timing.Exposure.GetRange(out min, out max, out increment);
                if (value < min)
                    value = min;
                else if (value > max)
                    value = max;

                CheckResult(camera.Timing.Exposure.Set(value));
            }
        }

        public Size Binning
        {
            get
            {
                int horizontal;
                camera.Size.Binning.GetFactorHorizontal(out horizontal);
                int vertical;
                camera.Size.Binning.GetFactorVertical(out vertical);

                return new Size(horizontal, vertical);
            }

            set
            {
                var x = (int)value.Width;
                var y = (int)value.Height;

                // Each axis supports only factors 2 and 4; anything else, including 1 or 3, turns
                // binning off for that axis. The two axis flags are then combined, so (2, 4) sends
                // Binning2_X together with Binning4_Y.
                switch (x)
                {
                    case 2:
                        x = (int)BinningFactor.Binning2_X;
                        break;

                    case 4:
                        x = (int)BinningFactor.Binning4_X;
                        break;

                    default:
                        x = (int)BinningFactor.Binning_Off;
                        break;
                }

                switch (y)
                {
                    case 2:
                        y = (int)BinningFactor.Binning2_Y;
                        break;

                    case 4:
                        y = (int)BinningFactor.Binning4_Y;
                        break;

                    default:
                        y = (int)BinningFactor.Binning_Off;
                        break;
                }

                uc480.Defines.Binning t = (uc480.Defines.Binning)x | (uc480.Defines.Binning)y;
                camera.Size.Binning.Set(t);
            }
        }

        public Rect ROI
        {
            get 
            {
                Rectangle rectangle = new Rectangle();
                camera.Size.AOI.Get(ref rectangle);

                return new Rect(rectangle.X, rectangle.Y, rectangle.Width, rectangle.Height); 
            }

            set
            {
                // Coordinates are truncated to integers, and the requested rectangle is added to
                // the error text if the camera rejects it.
                CheckResult(
                    camera.Size.AOI.Set((int)value.X, (int)value.Y, (int)value.Width, (int)value.Height),
                    String.Format("Attempt to set ROI of {0} in hardware.", value.ToString()));
            }
        }

        public Double Saturation
        {
            get
            {
                // The driver keeps two saturation values. Only the first is read, and the setter
                // writes the same value to both.
                int s, d;
                camera.Saturation.Get(out s, out d);
                return GetDoubleFromIDSDoubleRepresentation(s);
            }

            set
            {
                // For example, 1.5 becomes 150, truncated, because the driver works in hundredths.
                int awhite = ParameterBridge.GetIDSDoubleRepresentation(value);
                CheckResult(camera.Saturation.Set(awhite, awhite));
            }
        }
        

        public Double Gain
        {
            get
            {
                int value;
                camera.Gain.Hardware.Factor.GetMaster(out value);
                return GetDoubleFromIDSDoubleRepresentation(value);
            }
            // Master gain uses the same hundredths scale as saturation.
            set { camera.Gain.Hardware.Factor.SetMaster(GetIDSDoubleRepresentation(value)); }
        }

        public void CacheCurrentState()
        {
            // Snapshot of the settings that RestoreCachedState can reapply; white balance, gain
            // and saturation are not included.
            cachedParameterState = new ParameterState(Binning, ROI, PixelClock, Framerate, ExposureTime);
        }

        public void RestoreCachedState()
        {
            // Does nothing until CacheCurrentState has run. Only values that differ are written,
            // in this order. Each setter clamps against the camera's range at the moment it runs,
            // so later values are clamped under the settings restored before them.
            if (cachedParameterState != null)
            {
                if (!Binning.Equals(cachedParameterState.Binning))
                    Binning = cachedParameterState.Binning;

                if (!ROI.Equals(cachedParameterState.ROI))
                    ROI = cachedParameterState.ROI;

                if (!PixelClock.Equals(cachedParameterState.PixelClock))
                    PixelClock = cachedParameterState.PixelClock;

                if (!Framerate.Equals(cachedParameterState.Framerate))
                    Framerate = cachedParameterState.Framerate;

                if (!ExposureTime.Equals(cachedParameterState.ExposureTime))
                    ExposureTime = cachedParameterState.ExposureTime;
            }                
        }
        #endregion

        /// <summary>
        /// Returns null on success. On failure it adds the driver's last error code and message
        /// plus the calling member, file and line, then throws. If doesThrowException is false, it
        /// returns that text instead of throwing.
        /// </summary>
        private string CheckResult(
            uc480.Defines.Status result,
            string contextInformation = "",
            bool doesThrowException = true,
            [CallerMemberName] string memberName = "",
            [CallerFilePath] string sourceFile = "",
            [CallerLineNumber] int sourceLine = 0)
        {
            if (result != uc480.Defines.Status.Success)
            {
                int errorCode;
                string errorMessage;
                camera.Information.GetLastError(out errorCode, out errorMessage);

                string exceptionText = string.Format(
                    "CydaViaEL operation failed.\nError: {0} - {1}\nMember: {2}, File: {3}, Line: {4}\n{5}",
                    errorCode, errorMessage, memberName, sourceFile, sourceLine, contextInformation);

                if (doesThrowException)
                    throw new Exception(exceptionText);

                return exceptionText;
            }

            return null;
        }

        #region Conversion Helper

        public static Double GetDoubleFromIDSDoubleRepresentation(int val)
        {
            return (val / 100.0);
        }
        
        
        /// <summary>
        /// Searches the 101-entry table in order and returns the scaled index when getIndex is
        /// true, otherwise the factor itself. Ties keep the lower index because the comparison is
        /// strict. The search starts from a difference of rgbGainMax, so if no entry is closer than
        /// that, the default of index 0 or factor 100 is returned.
        /// </summary>
        public int GetNearestGainFactor(double gain, bool getIndex)
        {
            int result = getIndex ? 0 : 100;
            double minDiff = this.rgbGainMax;

            for(int i = 0; i <= 100; i++)
            {
                int factor = rgbGainFactors[i];
                double diff = Math.Abs(gain - factor);

                if(minDiff > diff)
                {
                    minDiff = diff;
                    result = getIndex ? i : factor;
                }
            }
            return result;
        }

        private static int GetIDSDoubleRepresentation(int val)
        {
            return val * 100;
        }

        /// <summary>
        /// Truncates, so 1.239 becomes 123, not 124.
        /// </summary>
        private static int GetIDSDoubleRepresentation(double val)
        {
            return (int)(val * 100);
        }
        #endregion

        /// <summary>
        /// Immutable snapshot that is filled only through the constructor.
        /// </summary>
        internal class ParameterState
        {
            public Rect ROI { get; private set; }
            public Size Binning { get; private set; }
            public int PixelClock { get; private set; }
            public double Framerate { get; private set; }
            public double ExposureTime { get; private set; }

            public ParameterState(Size binning, Rect roi, int pixelClock, double framerate, double exposureTime)
            {
                this.Binning = binning;
                this.ROI = roi;
                this.PixelClock = pixelClock;
                this.Framerate = framerate;
                this.ExposureTime = exposureTime;
            }
        }
    }
}
