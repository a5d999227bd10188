/*
 * Sharpens 8- and 16-bit gray and three-channel images by unsharp masking and can afterwards
 * restore their contrast. Execute blurs a copy of the input with a reusable Gaussian smoother,
 * measures the input range, and then computes each output pixel from the input and blurred values,
 * with thresholds on their difference deciding how much gain applies. In luminance mode the work
 * runs on an intensity-space copy, and Output is converted back at the end. Order matters because
 * state is shared. PrepareForContrastAdjustment sets stretchOffset and the input statistics before
 * sharpening, the threshold table is built once per image before any pixel is computed, and the
 * contrast pass compares the output with the stored input statistics. Settings are clamped by
 * their setters and round-trip through an XML State string.
 */
using System;
using System.Text;
using Zenlelio.Micro.Diagnostics;
using CyriTix;
using CyriTix.Primitives;

namespace Zenlelio.Micro.Processing.Primitives
{
    /// <summary>
    /// Applies a user defined unsharp mask to the input picture display
    /// and writes the result to the output picture display.
    /// </summary>
    public partial class UnsharpMask2d : ImageProcessingPrimitive2d1In1Out
    {
        #region imagestatistics

        // ImageStatistics

        /// <summary>
        /// The ImageStatistics struct is used for local record of image statistics. 
        /// The image can be single channel or three channel. In general, the statistics are kept 
        /// on a per-channel basis.
        /// </summary>
        internal struct ImageStatistics
        {
            /// <summary>
            /// Min value for red or single channel.
            /// </summary>
            public ushort RedMin;
            /// <summary>
            /// Max value for red or single channel.
            /// </summary>
            public ushort RedMax;
            /// <summary>
            /// Min value for green channel.
            /// </summary>
            public ushort GreenMin;
            /// <summary>
            /// Max value for green channel.
            /// </summary>
            public ushort GreenMax;
            /// <summary>
            /// Min value for blue channel.
            /// </summary>
            public ushort BlueMin;
            /// <summary>
            /// Max value for blue channel.
            /// </summary>
            public ushort BlueMax;

            /// <summary>
            /// Produces one line such as [red(12..240) green(8..251) blue(3..198)], used by the
            /// debug log of image statistics.
            /// </summary>
            public override string ToString()
            {
                StringBuilder sb = new StringBuilder();
                sb.AppendFormat("[red({0}..{1}) green({2}..{3}) blue({4}..{5})]", RedMin, RedMax, GreenMin, GreenMax, BlueMin, BlueMax);
                return sb.ToString();
            }
        }
        #endregion

        /// <summary>
        /// Log4Net
        /// </summary>
        private static ILog2 log = Log4NetWrapper.GetLogger(typeof(UnsharpMask2d));

        /// <summary>
        /// The maximum value of the strength property.
        /// </summary>
        public static readonly double MaxStrength = 5.0;
        /// <summary>
        /// The maximum value of the radius property.
        /// </summary>
        public static readonly UInt16 MaxRadius = 51;
        /// <summary>
        /// The maximum tolerance value for calculating min and max values 
        /// subject to stretching.
        /// </summary>
        public const double MaxStretchTolerance = 20.0;
        /// <summary>
        /// These are the largest 16-bit and 8-bit sample values. They bound the stretch floor and
        /// clamp each computed output pixel, for word and byte images respectively.
        /// </summary>
        private const double WordMax = 65535.0;
        private const double ByteMax = 255.0;

        /// <summary>
        /// Defaults to luminance, so a new instance sharpens in intensity space. Restoring State
        /// without a ColorMode element yields Rgb instead.
        /// </summary>
        private UnsharpMaskColorMode colorMode = UnsharpMaskColorMode.Luminance;
        private UnsharpMaskStretchMode autoContrastMode;
        private UnsharpMaskThresholdMode thresholdMode = UnsharpMaskThresholdMode.Binary;
        /// <summary>
        /// Both thresholds are percentages, clamped to 0..100 by their setters and stored and
        /// restored through State.
        /// </summary>
        private double lowThreshold;
        private double highThreshold = 100.0;
        private double autoContrastTolerance = 1.0;
        private bool clipToValidBits = true;
        /// <summary>
        /// Passed through without any checks. CalculatePixelMax is the code shown that interprets
        /// the value, and it falls back to the pixel type's depth when the value is out of range.
        /// </summary>
        private int validBits;
        private bool performInPlace = false;
        /// <summary>
        /// Added to every computed pixel. PrepareForContrastAdjustment recomputes it for each
        /// image, and it stays 0 when the stretch mode is None.
        /// </summary>
        private ushort stretchOffset;
        /// <summary>
        /// The edge gain and the weight on the input pixel in the sharpening formula, read by every
        /// CalculateSharpPixelValue call. The contrast pass uses its own local gain instead.
        /// </summary>
        private double gain;
        private double gainPlus;
        private double strength = 1.0;
        private int radius = 2;
        /// <summary>
        /// Difference limits in pixel units, plus the ramp fraction used by
        /// CalculateThresholdFactors. CalculateSharpImage calls CalculateThresholdLimits right
        /// before the table is built, so these values are read only after that call.
        /// </summary>
        private ushort minThreshold;
        private ushort maxThreshold;
        private double thresholdPercent;
        /// <summary>
        /// Holds the input minimum and maximum per channel. PrepareForContrastAdjustment captures
        /// them before sharpening, and PerformContrastAdjustment compares them with the output
        /// afterwards, so the two calls must run in that order on the same instance.
        /// </summary>
        private ImageStatistics imageInStats;
        /// <summary>
        /// One factor per possible 16-bit difference, 0..65535, so any ushort difference is a valid
        /// index. Byte differences reach only the first 256 entries.
        /// </summary>
        private double[] thresholdFactor = new double[65536];
        /// <summary>
        /// Reused across Execute calls. Its color mode and radius are overwritten before each blur.
        /// </summary>
        private GaussianSmooth2d smooth2d = new GaussianSmooth2d();


        public int ValidBits
        {
            get { return validBits; }
            set { validBits = value; }
        }

        /// <summary>
        /// In-place mode turns off the border in GetBorder2d, and Execute then neither initializes
        /// Output nor begins or ends access on it.
        /// </summary>
        public bool PerformInPlace
        {
            get { return performInPlace; }
            set { performInPlace = value; }
        }

        /// <summary>
        /// The state string, in XML format.
        /// </summary>
        public string State
        {
            // Writes ten settings as elements of an XML storage named UnsharpMask. ValidBits is
            // not among them.
            get
            {
                IXStorage xsto = new XStorage("UnsharpMask");

                // Enums are stored as their integer values, so renumbering an enum changes what a
                // stored state means.
                xsto.SetElementValue("ColorMode", (int)colorMode);
                xsto.SetElementValue("AutoContrastMode", (int)autoContrastMode);
                xsto.SetElementValue("ThresholdMode", (int)thresholdMode);
                xsto.SetElementValue("Strength", strength);
                xsto.SetElementValue("Radius", radius);
                xsto.SetElementValue("LowThreshold", lowThreshold);
                xsto.SetElementValue("HighThreshold", highThreshold);
                xsto.SetElementValue("AutoContrastTolerance", autoContrastTolerance);
                xsto.SetElementValue("ClipToValidBits", clipToValidBits);
                xsto.SetElementValue("PerformInPlace", performInPlace);

                return xsto.ToString();
            }
            set
            {
                // A string that is null, empty or shorter than four characters is ignored, and the
                // current settings stay as they are.
                if (String.IsNullOrEmpty(value) || value.Length < 4)
                    return;

                IXStorage xsto = XStorage.Parse(value);

                // Values go through the property setters, so out-of-range numbers are clamped: a
                // stored Strength of 9 becomes 5.0 and a Radius of 0 becomes 1. Missing elements
                // take the given defaults, which is Rgb for the color mode.
                ColorMode = (UnsharpMaskColorMode)xsto.GetElementValue("ColorMode", (int)UnsharpMaskColorMode.Rgb);
                AutoContrastMode = (UnsharpMaskStretchMode)xsto.GetElementValue("AutoContrastMode", (int)UnsharpMaskStretchMode.None);
                ThresholdMode = (UnsharpMaskThresholdMode)xsto.GetElementValue("ThresholdMode", (int)UnsharpMaskThresholdMode.Binary);
                Strength = xsto.GetElementValue("Strength", 1.0);
                Radius = xsto.GetElementValue("Radius", 2);
                LowThreshold = xsto.GetElementValue("LowThreshold", 0.0);
                HighThreshold = xsto.GetElementValue("HighThreshold", 100.0);
                AutoContrastTolerance = xsto.GetElementValue("AutoContrastTolerance", 1.0);
                ClipToValidBits = xsto.GetElementValue("ClipToValidBits", true);
                PerformInPlace = xsto.GetElementValue("PerformInPlace", false);
            }
        }

        /// <summary>
        /// Specifies how to process multi-channel images.
        /// </summary>
        public UnsharpMaskColorMode ColorMode
        {
            get { return colorMode; }
            set
            {
                // The value is clamped by its integer value to the Rgb..Luminance range, so an
                // undefined number from a stored state maps to the nearer end.
                if ((int)value < (int)UnsharpMaskColorMode.Rgb)
                    value = UnsharpMaskColorMode.Rgb;
                if ((int)value > (int)UnsharpMaskColorMode.Luminance)
                    value = UnsharpMaskColorMode.Luminance;
                colorMode = value;
            }
        }
        /// <summary>
        /// Specifies the auto contrast mode to use.
        /// </summary>
        public UnsharpMaskStretchMode AutoContrastMode
        {
            get { return autoContrastMode; }
            set
            {
                // Clamped by integer value to the None..MinMax range.
                if ((int)value < (int)UnsharpMaskStretchMode.None)
                    value = UnsharpMaskStretchMode.None;
                if ((int)value > (int)UnsharpMaskStretchMode.MinMax)
                    value = UnsharpMaskStretchMode.MinMax;
                autoContrastMode = value;
            }
        }
        /// <summary>
        /// Specifies the threshold mode to use.
        /// </summary>
        public UnsharpMaskThresholdMode ThresholdMode
        {
            get { return thresholdMode; }
            set
            {
                // Clamped by integer value to the None..Linear range.
                if ((int)value < (int)UnsharpMaskThresholdMode.None)
                    value = UnsharpMaskThresholdMode.None;
                if ((int)value > (int)UnsharpMaskThresholdMode.Linear)
                    value = UnsharpMaskThresholdMode.Linear;
                thresholdMode = value;
            }
        }
        /// <summary>
        /// Gets or sets the low threshold for threshold calculations.
        /// The actual values are a percentage. The initial value with which
        /// UnsharpMask2d is constructed is 0.0.
        /// </summary>
        public double LowThreshold
        {
            get { return lowThreshold; }
            set
            {
                // Clamped to the 0..100 percent range, so -5 becomes 0 and 120 becomes 100.
                if (value < 0.0)
                    lowThreshold = 0.0;
                else if (value > 100.0)
                    lowThreshold = 100.0;
                else
                    lowThreshold = value;
            }
        }
        /// <summary>
        /// Gets or sets the high threshold for threshold calculations.
        /// The actual values are a percentage. The initial value with which
        /// UnsharpMask2d is constructed is 100.0.
        /// </summary>
        public double HighThreshold
        {
            get { return highThreshold; }
            set
            {
                // Uses the same 0..100 clamp as LowThreshold. The two values are clamped
                // independently of each other.
                if (value < 0.0)
                    highThreshold = 0.0;
                else if (value > 100.0)
                    highThreshold = 100.0;
                else
                    highThreshold = value;
            }
        }
        /// <summary>
        /// Specifies the auto contrast tolerance to use. Input image minimum and maximum values
        /// are smoothed and ignored, if occasional out-of-range pixels are present.
        /// </summary>
        public double AutoContrastTolerance
        {
            get { return autoContrastTolerance; }
            set
            {
                // Clamped to 0..MaxStretchTolerance, which is 20.0.
                if (value < 0.0)
                    autoContrastTolerance = 0.0;
                else if (value > MaxStretchTolerance)
                    autoContrastTolerance = MaxStretchTolerance;
                else
                    autoContrastTolerance = value;
            }
        }
        /// <summary>
        /// Specifies whether to clip output image to valid bits.
        /// </summary>
        public bool ClipToValidBits
        {
            get { return clipToValidBits; }
            set { clipToValidBits = value; }
        }

        /// <summary>
        /// Specifies the strength of the unsharp process.
        /// </summary>
        public double Strength
        {
            get { return strength; }
            set
            {
                // Clamped to 0..MaxStrength, so zero is accepted.
                if (value < 0.0)
                    strength = 0.0;
                else if (value > MaxStrength)
                    strength = MaxStrength;
                else
                    strength = value;
            }
        }
        /// <summary>
        /// Specifies the radius used for the unsharp mask.
        /// </summary>
        public int Radius
        {
            get { return radius; }
            set
            {
                // Clamped to 1..MaxRadius, which is 51. The border returned by GetBorder2d grows
                // with this value.
                if (value < 1)
                    radius = 1;
                else if (value > MaxRadius)
                    radius = MaxRadius;
                else
                    radius = value;
            }
        }

        /// <summary>
        /// Calculates required fringe around image pixels for correct unsharp masking.
        /// </summary>
        /// <returns>The border information that is required in 2d space.</returns>
        public override Image2dBorder GetBorder2d()
        {
            // In-place processing works on the image as supplied, so no fringe is requested.
            if (performInPlace)
                return Image2dBorder.Empty;
            // The fringe is three times the radius and is filled by reflection: radius 2 needs 6
            // pixels, and the largest radius, 51, needs 153.
            return new Image2dBorder(radius * 3, BorderMode.Reflect);
        }

        /// <summary>
        /// Checks whether pixel type is supported for input.
        /// </summary>
        /// <param name="pixelType">The pixel type to check for.</param>
        /// <returns>True, if supported.</returns>
        public override bool SupportsInputPixelType(PixelType pixelType)
        {
            // Accepts the same four types as the check at the start of Execute, which throws for
            // any other type. Gray32Float is rejected explicitly.
            switch (pixelType)
            {
                case PixelType.Gray8:
                    return true;
                case PixelType.Gray16:
                    return true;
                case PixelType.Gray32Float:
                    return false;
                case PixelType.Bgr24:
                    return true;
                case PixelType.Bgr48:
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Executes unsharp masking.
        /// </summary>
        public override void Execute()
        {
            // Each stage logs stopTime - startTime and then moves startTime forward, so each debug
            // line reports only its own stage. The final message reports the total.
            StopwatchTracer stopWatch = new StopwatchTracer();
            double stopTime;
            double startTime;

            stopWatch.Start();
            startTime = 0.0;

            /* check whether to be able to handle the supplied data type */
            switch (Input.PixelType)
            {
                case PixelType.Gray8:
                case PixelType.Gray16:
                case PixelType.Bgr24:
                case PixelType.Bgr48:
                    break;
                default:
                    // This check runs before BeginAccess and outside the try, so the
                    // ArgumentException reaches the caller as it is, without the
                    // ImageProcessingException wrapper.
                    throw new ArgumentException("UnsharpMask2d - unsupported input image data type");
            }

            // Access to Input is ended in the outer finally, whatever happens inside.
            Input.BeginAccess();
            try
            {
                try
                {
                    CheckLines(Input);
                    // Input is grown by the fringe from GetBorder2d. The same value is taken off
                    // again after sharpening.
                    if (!performInPlace)
                        Input.InflateSize(GetBorder2d());
                    // The blurred copy lives until the finally below disposes it.
                    Image2d imageBlur = new Image2d();
                    try
                    {
                        // First step: run blurring operator over image.
                        smooth2d.ColorMode = (GaussianSmoothColorMode)colorMode;
                        // The GaussianSmoothColorMode cast on the line above maps by integer
                        // value, so the two enums must keep matching numbers.
                        smooth2d.Radius = radius;
                        // The copy takes everything from Input, including the inflated fringe, and
                        // is then smoothed in place.
                        imageBlur.InitializeFrom(Input, Image2dInitializeModes.All);
                        imageBlur.BeginAccess();
                        try
                        {
                            CheckLines(imageBlur);
                            smooth2d.SmoothImage(imageBlur);

                            stopTime = stopWatch.GetElapsedMilliseconds();
                            if (log.IsDebugEnabled)
                                log.DebugFormat("UnsharpMask2d - blur calculated in {0:F2} ms", stopTime - startTime);
                            startTime = stopTime;

                            // In luminance mode the work runs on an intensity-space copy of the
                            // input, and Output is converted back afterwards. Otherwise Input is
                            // measured and sharpened directly.
                            if (colorMode == UnsharpMaskColorMode.Luminance)
                            {
                                Image2d imageIn = new Image2d();
                                // The using block disposes the intensity copy once sharpening and
                                // contrast correction are done. Its access is ended in the inner
                                // finally.
                                using (imageIn)
                                {
                                    imageIn.InitializeFrom(Input, Image2dInitializeModes.All);
                                    imageIn.BeginAccess();
                                    try
                                    {
                                        stopTime = stopWatch.GetElapsedMilliseconds();
                                        if (log.IsDebugEnabled)
                                            log.DebugFormat("UnsharpMask2d - input copied in {0:F2} ms", stopTime - startTime);
                                        startTime = stopTime;

                                        CheckLines(imageIn);
                                        ColorProcessing.ConvertToIntensitySpace(imageIn);

                                        stopTime = stopWatch.GetElapsedMilliseconds();
                                        if (log.IsDebugEnabled)
                                            log.DebugFormat("UnsharpMask2d - input converted in {0:F2} ms", stopTime - startTime);
                                        startTime = stopTime;

                                        // Second step: measure Image statistics.
                                        CheckLines(imageIn);
                                        // Must run before CalculateSharpImage, because it sets
                                        // stretchOffset, which every output pixel includes. It
                                        // also stores the input statistics that the contrast pass
                                        // compares against.
                                        PrepareForContrastAdjustment(imageIn);

                                        // Third step: calculate sharpened image.
                                        CheckLines(imageIn);
                                        CheckLines(imageBlur);
                                        // Output takes Input's extent only when not working in
                                        // place. The matching EndAccess is issued after clipping.
                                        if (!performInPlace)
                                        {
                                            Output.InitializeFrom(Input, Image2dInitializeModes.Extent);
                                            Output.BeginAccess();
                                        }
                                        CheckLines(Output);
                                        CalculateSharpImage(imageIn, imageBlur, Output);

                                        // Fourth step: run contrast correction.
                                        CheckLines(Output);
                                        // Measures the output's own range after sharpening and
                                        // maps it back toward the stored input range.
                                        PerformContrastAdjustment(Output);

                                        stopTime = stopWatch.GetElapsedMilliseconds();
                                        if (log.IsDebugEnabled)
                                            log.DebugFormat("UnsharpMask2d - sharpen calculated in {0:F2} ms", stopTime - startTime);
                                        startTime = stopTime;
                                    }
                                    finally
                                    {
                                        imageIn.EndAccess();
                                    }
                                }

                                CheckLines(Output);
                                // Runs after the intensity copy has been released and works on
                                // Output alone.
                                ColorProcessing.ConvertFromIntensitySpace(Output);

                                stopTime = stopWatch.GetElapsedMilliseconds();
                                if (log.IsDebugEnabled)
                                    log.DebugFormat("UnsharpMask2d - output converted in {0:F2} ms", stopTime - startTime);
                                startTime = stopTime;
                            }
                            else
                            {
                                // Second step: measure Image statistics.
                                CheckLines(Input);
                                PrepareForContrastAdjustment(Input);

                                // Third step: calculate sharpened image.
                                CheckLines(Input);
                                CheckLines(imageBlur);
                                if (!performInPlace)
                                {
                                    Output.InitializeFrom(Input, Image2dInitializeModes.Extent);
                                    Output.BeginAccess();
                                }
                                CheckLines(Output);
                                CalculateSharpImage(Input, imageBlur, Output);

                                // Fourth step: run contrast correction.
                                CheckLines(Output);
                                PerformContrastAdjustment(Output);

                                stopTime = stopWatch.GetElapsedMilliseconds();
                                if (log.IsDebugEnabled)
                                    log.DebugFormat("UnsharpMask2d - sharpen calculated in {0:F2} ms", stopTime - startTime);
                                startTime = stopTime;
                            }
                        }
                        finally
                        {
                            imageBlur.EndAccess();
                        }

                        /* take care of valid bits */
                        if (clipToValidBits)
                        {
                            // Clipping comes after the blur access has ended and is the last
                            // change made to the pixel values.
                            CheckLines(Output);
                            DoClipToValidBits(Output);
                        }

                        if (!performInPlace)
                        {
                            // The fringe is removed from both images using the same GetBorder2d
                            // value that inflated Input. This holds as long as radius and
                            // performInPlace do not change during Execute.
                            Input.DeflateSize(GetBorder2d());
                            Output.DeflateSize(GetBorder2d());
                            Output.EndAccess();
                        }
                    }
                    finally
                    {
                        if (imageBlur != null)
                            imageBlur.Dispose();
                    }
                }
                catch (Exception ex)
                {
                    // A failure in any stage inside the try is rethrown as an
                    // ImageProcessingException, with a localized message and the original
                    // exception as the inner exception.
                    throw new ImageProcessingException(GetType().Name, Localizer.Instance.GetString("ImageProcessingException_InternalException", "Internal Exception."), ex);
                }
            }
            finally
            {
                Input.EndAccess();
            }
            if (log.IsDebugEnabled)
                log.Debug(stopWatch.StopMessage("UnsharpMask2d - total time "));
        }


        #region helper methods

        /// <summary>
        /// For debug...
        /// </summary>
        /// <param name="info"></param>
        private static void ShowImageStatistics(ImageStatistics info, string id)
        {
            // Called only under debug logging, from the offset branch of the contrast pass.
            log.DebugFormat("UnsharpMask2d - {0} image statistics {1}", id, info.ToString());
        }

        private static long CheckLines(Image2d image)
        {
            return 0;
        }

        /// <summary>
        /// Absolute difference without underflow: (10, 250) and (250, 10) both give 240.
        /// </summary>
        private static ushort UnsignedDiff(ushort val1, ushort val2)
        {
            if (val1 > val2)
                return (ushort)(val1 - val2);
            return (ushort)(val2 - val1);
        }

        /// <summary>
        /// The byte counterpart gives the same result for 8-bit samples.
        /// </summary>
        private static byte UnsignedDiff(byte val1, byte val2)
        {
            if (val1 > val2)
                return (byte)(val1 - val2);
            return (byte)(val2 - val1);
        }


        private static long CalculatePixelMax(int validBits, PixelType pixelType)
        {
            // A count above 16 is taken as the total over three channels, so 48 gives 16 and 36
            // gives 12.
            if (validBits > 16)
                validBits /= 3;
            if (validBits < 8 || validBits > 16)
            {
                // Counts still outside 8..16 fall back to 8 for Gray8 and Bgr24 and to 16 for
                // every other type.
                switch (pixelType)
                {
                    case PixelType.Gray8:
                    case PixelType.Bgr24:
                        validBits = 8;
                        break;
                    default:
                    case PixelType.Bgr48:
                        validBits = 16;
                        break;
                }
            }

            // Returns the largest value for that bit count, so 12 bits give 4095 and 16 bits give
            // 65535.
            return (1 << validBits) - 1;
        }

        /// <summary>
        /// Returns whether to do intensity based image processing.
        /// </summary>
        private bool IntensityOnly()
        {
            // True in luminance mode. In that mode only the red (first) statistics are used, even
            // for color images.
            return (colorMode == UnsharpMaskColorMode.Luminance);
        }


        /// <summary>
        /// First step of Image Processing. Prepare for running actual work. Measure
        /// image statistics and calculate offset for stretching methods.
        /// </summary>
        /// <param name="imageIn"></param>
        private void PrepareForContrastAdjustment(Image2d imageIn)
        {
            // Reset first, so that with stretch mode None every pixel gets no offset.
            stretchOffset = 0;

            if (autoContrastMode == UnsharpMaskStretchMode.None)
                return;

            this.imageInStats = new ImageStatistics();
            // Offset mode measures with GetImageStatistics and MinMax mode with
            // GetTolerantImageStatistics. PerformContrastAdjustment uses the same pairing again.
            if (autoContrastMode == UnsharpMaskStretchMode.Offset)
            {
                UnsharpMask2d.GetImageStatistics(imageIn, ref this.imageInStats);
            }
            else
            {
                UnsharpMask2d.GetTolerantImageStatistics(imageIn, ref this.imageInStats);
            }

            // Find out min and max of input image. Find out actual maximum of pixel type.
            ushort min = 0, max = 0;
            ushort floor = 0;
            switch (imageIn.PixelType)
            {
                case PixelType.Gray16:
                    min = this.imageInStats.RedMin;
                    max = this.imageInStats.RedMax;
                    // The floor centres the used range inside the type's range. For Gray16 with
                    // min 1000 and max 60000 it is (65535 - 60000 + 1000) / 2 = 3267. The ushort
                    // operands are promoted to int, so the subtraction cannot wrap.
                    floor = (ushort)(((int)WordMax - max + min) / 2);
                    break;
                case PixelType.Bgr48:
                    if (IntensityOnly())
                    {
                        min = this.imageInStats.RedMin;
                        max = this.imageInStats.RedMax;
                    }
                    else
                    {
                        // For color images measured per channel, the lowest minimum and the
                        // highest maximum over the three channels are used.
                        min = Math.Min(this.imageInStats.RedMin, Math.Min(this.imageInStats.GreenMin, this.imageInStats.BlueMin));
                        max = Math.Max(this.imageInStats.RedMax, Math.Max(this.imageInStats.GreenMax, this.imageInStats.BlueMax));
                    }
                    floor = (ushort)(((int)WordMax - max + min) / 2);
                    break;
                case PixelType.Gray8:
                    min = this.imageInStats.RedMin;
                    max = this.imageInStats.RedMax;
                    // For Gray8 with min 40 and max 200, the floor is (255 - 200 + 40) / 2 = 47.
                    floor = (ushort)(((int)ByteMax - max + min) / 2);
                    break;
                case PixelType.Bgr24:
                    if (IntensityOnly())
                    {
                        min = this.imageInStats.RedMin;
                        max = this.imageInStats.RedMax;
                    }
                    else
                    {
                        min = Math.Min(this.imageInStats.RedMin, Math.Min(this.imageInStats.GreenMin, this.imageInStats.BlueMin));
                        max = Math.Max(this.imageInStats.RedMax, Math.Max(this.imageInStats.GreenMax, this.imageInStats.BlueMax));
                    }
                    floor = (ushort)(((int)ByteMax - max + min) / 2);
                    break;
            }

            // Only a positive shift is stored. With min 40 and floor 47 the offset is 7, moving
            // the range to 47..207. If the floor is at or below min, the offset stays 0.
            if (floor > min)
                this.stretchOffset = (ushort)(floor - min);
            if (log.IsDebugEnabled)
                log.DebugFormat("UnsharpMask2d - stretch offset is {0}", this.stretchOffset);
        }

        /// <summary>
        /// Execute according to contrast processing algorithm.
        /// </summary>
        /// <param name="imageIn"></param>
        private void PerformContrastAdjustment(Image2d imageIn)
        {
            // Local values, independent of the fields of the same name. gain stays 1.0 when the
            // output range is flat.
            int offset = 0;
            double gain = 1.0;

            switch (autoContrastMode)
            {
                case UnsharpMaskStretchMode.None:
                    return;

                case UnsharpMaskStretchMode.Offset:
                    UnsharpMask2d.ImageStatistics imageOutStat1 = new UnsharpMask2d.ImageStatistics();
                    UnsharpMask2d.GetImageStatistics(imageIn, ref imageOutStat1);
                    if (log.IsDebugEnabled)
                        ShowImageStatistics(imageOutStat1, "perform");
                    switch (imageIn.PixelType)
                    {
                        case PixelType.Gray8:
                        case PixelType.Gray16:
                            // Shifts the output so its minimum matches the input's. An input
                            // minimum of 40 and an output minimum of 25 give an offset of 15.
                            offset = this.imageInStats.RedMin - imageOutStat1.RedMin;
                            break;
                        case PixelType.Bgr24:
                        case PixelType.Bgr48:
                            if (IntensityOnly())
                            {
                                offset = this.imageInStats.RedMin - imageOutStat1.RedMin;
                            }
                            else
                            {
                                ushort ivMin = Math.Min(this.imageInStats.RedMin, Math.Min(this.imageInStats.GreenMin, this.imageInStats.BlueMin));
                                ushort ovMin = Math.Min(imageOutStat1.RedMin, Math.Min(imageOutStat1.GreenMin, imageOutStat1.BlueMin));
                                offset = ivMin - ovMin;
                            }
                            break;
                    }
                    // lose out of valid range pixel values after adding constant.
                    UnsharpMask2d.AddConstant(imageIn, offset);
                    break;

                case UnsharpMaskStretchMode.MinMax:
                    UnsharpMask2d.ImageStatistics imageOutStat2 = new UnsharpMask2d.ImageStatistics();
                    UnsharpMask2d.GetTolerantImageStatistics(imageIn, ref imageOutStat2);
                    double diff;

                    switch (imageIn.PixelType)
                    {
                        case PixelType.Gray8:
                        case PixelType.Gray16:
                            // Gain is the input span divided by the output span. For input 40..200
                            // and output 20..220, gain is 160 / 200 = 0.8 and offset is 40 -
                            // (int)(16 + 0.5) = 24, so 20 maps to 40 and 220 maps to 200.
                            diff = (double)imageOutStat2.RedMax - imageOutStat2.RedMin;
                            if (diff > 0.0)
                            {
                                gain = ((double)this.imageInStats.RedMax - this.imageInStats.RedMin) / diff;
                            }
                            offset = this.imageInStats.RedMin - (int)((gain * imageOutStat2.RedMin) + 0.5);
                            break;
                        case PixelType.Bgr24:
                        case PixelType.Bgr48:
                            if (IntensityOnly())
                            {
                                diff = (double)imageOutStat2.RedMax - imageOutStat2.RedMin;
                                if (diff > 0.0)
                                {
                                    gain = ((double)this.imageInStats.RedMax - this.imageInStats.RedMin) / diff;
                                }
                                offset = this.imageInStats.RedMin - (int)((gain * imageOutStat2.RedMin) + 0.5);
                            }
                            else
                            {
                                ushort ivMin = Math.Min(this.imageInStats.RedMin, Math.Min(this.imageInStats.GreenMin, this.imageInStats.BlueMin));
                                ushort ivMax = Math.Max(this.imageInStats.RedMax, Math.Max(this.imageInStats.GreenMax, this.imageInStats.BlueMax));
                                ushort ovMin = Math.Min(imageOutStat2.RedMin, Math.Min(imageOutStat2.GreenMin, imageOutStat2.BlueMin));
                                ushort ovMax = Math.Max(imageOutStat2.RedMax, Math.Max(imageOutStat2.GreenMax, imageOutStat2.BlueMax));

                                diff = (double)ovMax - ovMin;
                                if (diff > 0.0)
                                {
                                    gain = ((double)ivMax - ivMin) / diff;
                                }
                                offset = ivMin - (int)((gain * ovMin) + 0.5);
                            }
                            break;
                    }
                    // Scaling must come before the offset, because the offset was derived for the
                    // already scaled minimum.
                    UnsharpMask2d.MulConstant(imageIn, gain);
                    UnsharpMask2d.AddConstant(imageIn, offset);
                    break;
            }
        }

        private void CalculateThresholdFactors()
        {
            // The table is built only for Linear mode. The None and Binary branches of the pixel
            // methods never read it.
            if (thresholdMode != UnsharpMaskThresholdMode.Linear)
                return;
            // count is the ramp width, (2 * radius + 1) * thresholdPercent rounded: radius 2 and
            // 0.4 give 5 * 0.4 + 0.5 = 2.5, truncated to 2.
            int count = (int)(((radius * 2 + 1) * thresholdPercent) + 0.5);
            int i = 0;
            int num;
            // With count 2, minThreshold 10 and maxThreshold 30, the table is 0 for 0..7, then 0.5
            // and 0 at 8 and 9, then 1 for 10..30, then 0.5 and 0 at 31 and 32, and 0 from 33 on.
            num = this.minThreshold - count;
            if (num > 0)
            {
                for (int j = 0; j < num; j++)
                {
                    thresholdFactor[j] = 0.0;
                }
                i += num;
            }
            // Fills the count entries just below minThreshold, or all entries below it when
            // minThreshold is smaller than count. With count 0 this ramp and the upper one are
            // empty, so the division is never reached.
            num = this.minThreshold - i;
            if (num > 0)
            {
                for (int j = 0; j < num; j++)
                {
                    thresholdFactor[i + j] = (double)(count - j - 1) / count;
                }
                i += num;
            }
            // The band between the limits gets full weight. Nothing is written here when
            // maxThreshold is below minThreshold.
            num = this.maxThreshold - this.minThreshold + 1;
            if (num > 0)
            {
                for (int j = 0; j < num; j++)
                {
                    thresholdFactor[i + j] = 1.0;
                }
                i += num;
            }
            // The upper ramp is cut at the end of the table, so it never writes past index 65535.
            num = Math.Min(65536 - i, count);
            if (num > 0)
            {
                for (int j = 0; j < num; j++)
                {
                    thresholdFactor[i + j] = (double)(count - j - 1) / count;
                }
                i += num;
            }
            // Every remaining entry up to 65535 is set to zero.
            num = 65536 - i;
            if (num > 0)
            {
                for (int j = 0; j < num; j++)
                {
                    thresholdFactor[i + j] = 0.0;
                }
                i += num;
            }
        }

        /// <summary>
        /// Calculate new value of output pixel. Based on neutralisation and tolerance.
        /// </summary>
        private void CalculateSharpPixelValue(byte inPixel, byte blurPixel, ref byte outPixel)
        {
            byte difference;
            double newValue = 0.0;

            switch (thresholdMode)
            {
                case UnsharpMaskThresholdMode.None:
                    // Unthresholded sharpening: the input weighted by gainPlus, minus the blur
                    // weighted by gain, plus the stretch offset.
                    newValue = stretchOffset + (((inPixel) * gainPlus) - (((blurPixel)) * gain));
                    break;
                case UnsharpMaskThresholdMode.Binary:
                    difference = UnsharpMask2d.UnsignedDiff(inPixel, blurPixel);
                    // Below minThreshold the pixel is copied unchanged, shifted only by
                    // stretchOffset.
                    if (difference < minThreshold)
                    {
                        newValue = (stretchOffset + inPixel);
                    }
                    else if (difference > maxThreshold)
                    {
                        // Above maxThreshold the gain is scaled by maxThreshold / difference,
                        // which caps the added edge at gain * maxThreshold. With gain 2,
                        // maxThreshold 20, input 150 and blur 100, myGainB is 0.8, giving 150 *
                        // 1.8 - 100 * 0.8 = 190, so 40 is added.
                        double myGainB = (gain * maxThreshold / difference);
                        newValue = stretchOffset + ((inPixel) * (myGainB + 1.0) - ((blurPixel) * myGainB));
                    }
                    else
                    {
                        newValue = stretchOffset + (((inPixel) * gainPlus) - (((blurPixel)) * gain));
                    }
                    break;
                case UnsharpMaskThresholdMode.Linear:
                    difference = UnsharpMask2d.UnsignedDiff(inPixel, blurPixel);
                    if (difference < minThreshold)
                    {
                        // Below minThreshold the gain is weighted by the table entry for this
                        // difference, so a factor of 0.5 halves it.
                        double myGainB = (gain * thresholdFactor[difference]);
                        newValue = stretchOffset + ((inPixel) * (myGainB + 1.0) - ((blurPixel) * myGainB));
                    }
                    else if (difference > maxThreshold)
                    {
                        double myGainB = (gain * maxThreshold / difference);
                        // Blends the capped gain toward the full gain by the table factor. A
                        // factor of 0 keeps the capped gain and a factor of 1 gives the full gain.
                        double myGainC = myGainB + (gain - myGainB) * thresholdFactor[difference];
                        newValue = stretchOffset + ((inPixel) * (myGainC + 1.0) - ((blurPixel) * myGainC));
                    }
                    else
                    {
                        newValue = stretchOffset + (((inPixel) * gainPlus) - (((blurPixel)) * gain));
                    }
                    break;
            }
            // Negative results become 0 and results above 255 become 255. The rest are truncated
            // toward zero, so 254.7 becomes 254.
            if (newValue < 0.0)
                newValue = 0.0;
            if (newValue > ByteMax)
                outPixel = (byte)ByteMax;
            else
                outPixel = (byte)newValue;
        }

        /// <summary>
        /// Calculate new value of output pixel. Based on neutralisation and tolerance.
        /// </summary>
        private void CalculateSharpPixelValue(ushort inPixel, ushort blurPixel, ref ushort outPixel)
        {
            ushort difference;
            double newValue = 0.0;

            // Uses the same formulas as the byte version, with 16-bit differences. A difference
            // can reach 65535, which the 65536-entry table still covers.
            switch (thresholdMode)
            {
                case UnsharpMaskThresholdMode.None:
                    newValue = stretchOffset + (((inPixel) * gainPlus) - (((blurPixel)) * gain));
                    break;
                case UnsharpMaskThresholdMode.Binary:
                    difference = UnsharpMask2d.UnsignedDiff(inPixel, blurPixel);
                    if (difference < minThreshold)
                    {
                        newValue = (stretchOffset + inPixel);
                    }
                    else if (difference > maxThreshold)
                    {
                        double myGainB = (gain * maxThreshold / difference);
                        newValue = stretchOffset + ((inPixel) * (myGainB + 1.0) - ((blurPixel) * myGainB));
                    }
                    else
                    {
                        newValue = stretchOffset + (((inPixel) * gainPlus) - (((blurPixel)) * gain));
                    }
                    break;
                case UnsharpMaskThresholdMode.Linear:
                    difference = UnsharpMask2d.UnsignedDiff(inPixel, blurPixel);
                    if (difference < minThreshold)
                    {
                        double myGainB = (gain * thresholdFactor[difference]);
                        newValue = stretchOffset + ((inPixel) * (myGainB + 1.0) - ((blurPixel) * myGainB));
                    }
                    else if (difference > maxThreshold)
                    {
                        double myGainB = (gain * maxThreshold / difference);
                        double myGainC = myGainB + (gain - myGainB) * thresholdFactor[difference];
                        newValue = stretchOffset + ((inPixel) * (myGainC + 1.0) - ((blurPixel) * myGainC));
                    }
                    else
                    {
                        newValue = stretchOffset + (((inPixel) * gainPlus) - (((blurPixel)) * gain));
                    }
                    break;
            }
            // Negative results become 0 and results above 65535 become 65535. The rest are
            // truncated toward zero.
            if (newValue < 0.0)
                newValue = 0.0;
            if (newValue > WordMax)
                outPixel = (ushort)WordMax;
            else
                outPixel = (ushort)newValue;
        }

        private void CalculateSharpImage(Image2d imageIn, Image2d imageBlur, Image2d imageOut)
        {
            // One time calculation.
            this.CalculateThresholdLimits(imageIn, imageBlur);
            // The limits and the factor table are computed once per image, before any pixel,
            // because every pixel call reads them.
            this.CalculateThresholdFactors();

            // Types other than these four produce no output here. Execute rejects them before this
            // point.
            switch (imageIn.PixelType)
            {
                case PixelType.Gray16:
                case PixelType.Bgr48:
                    CalculateSharpWordImage(imageIn, imageBlur, imageOut);
                    break;
                case PixelType.Gray8:
                case PixelType.Bgr24:
                    CalculateSharpByteImage(imageIn, imageBlur, imageOut);
                    break;
            }

        }
        #endregion
    }
}
