/*
 * Chooses a camera binning from the optics. The smallest resolvable distance is derived from
 * wavelength and numerical aperture, scaled by objective and adapter magnification to a required
 * pixel size, and turned into the number of pixels each sensor axis needs. Each camera binning
 * item whose identifier parses as "NxM" is rated by how many binned pixels it has beyond that need
 * on each axis. FindSignalBinning and FindSpeedBinning recompute all ratings on every call before
 * picking one. All properties are derived on demand from the current settable inputs, and a
 * missing objective, adapter or device falls back to neutral values.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Windows;
using Zenlelio.Micro.Devices;
using Zenlelio.Micro.Devices.Cameras;
using Zenlelio.Micro.Devices.Mtb;
using Zenlelio.Micro.Utilities;

namespace Zenlelio.Micro.SmartSetup
{
    /// <summary>
    /// The ResolutionCalculator provides pixel size adaption infos based on the audit data of current setup.
    /// Unknown items will be defaulted to a corresponding neutral figure. The resolution calculator can be used
    /// to determine binning values and objective resolution.
    /// It is expected to calculate sizes on demand using setters to connect a setup scenario.
    /// </summary>
    public class ResolutionCalculator
    {
        /// <summary>
        /// Accepts identifiers such as "2x2" or "4x3" only; any identifier with spaces or extra
        /// text fails to match.
        /// </summary>
        private static readonly System.Text.RegularExpressions.Regex BinningRegex = new Regex(@"^(\d+)x(\d+)$");

        /// <summary>
        /// Default value for wavelengths [nm].
        /// </summary>
        private const double DefaultWavelength = 550.0;

        /// <summary>
        /// Default value for objective magnification [x].
        /// </summary>
        private const double DefaultObjectiveMagnification = 1.0;

        /// <summary>
        /// Default value for objective numerical aperture.
        /// </summary>
        private const double DefaultObjectiveNumericalAperture = 1.0;

        /// <summary>
        /// Default value for magnification adapter factor.
        /// </summary>
        private const double DefaultAdapterMagnification = 1.0;

        /// <summary>
        /// Pairs a camera binning item with its parsed super-pixel size; instances serve as
        /// dictionary keys by reference identity.
        /// </summary>
        public class Binning
        {
            public Binning() { }

            /// <summary>
            /// Binning item in camera device (reference to).
            /// </summary>
            public CameraItem CameraItem { get; set; }

            /// <summary>
            /// Number of rows and columns that construct a super pixel. Size.Width provides number of columns of camera pixels.
            /// Size.Height provides number of rows of camera pixels.
            /// </summary>
            public Size Size { get; set; }

            /// <summary>
            /// Resolution rating of a binning.
            /// </summary>
            public double Rating { get; set; }
        }

        /// <summary>
        /// Uses 550 nm and leaves objective, adapter and device null, so every derived value falls
        /// back to a neutral default.
        /// </summary>
        public ResolutionCalculator() : this(DefaultWavelength, null, null, null) { }

        public ResolutionCalculator(double wavelength, ObjectiveConfiguration objectiveConfiguration, CameraAdapterConfiguration adapterConfiguration, ImagingDevice camera)
        {
            this.Wavelength = wavelength;
            this.ObjectiveConfiguration = objectiveConfiguration;
            this.AdapterConfiguration = adapterConfiguration;
            this.ImagingDevice = camera;
            // Both collections are filled only by CalculateBinningRatings, which clears them
            // first.
            this.BinningRatings = new Dictionary<Binning, Point>();
            this.Binnings = new List<Binning>();
        }

        /// <summary>
        /// Illumination wavelength in nm.
        /// </summary>
        public double Wavelength { get; set; }

        /// <summary>
        /// Objective configuration to use, to determine magnification and numerical aperture.
        /// May be null, in which case default magnification and numerical aperture will be used.
        /// </summary>
        public ObjectiveConfiguration ObjectiveConfiguration { get; set; }

        /// <summary>
        /// Camera adapter to use, to determine the magnification factor.
        /// May be null, in which case a default magnification factor will be used.
        /// </summary>
        public CameraAdapterConfiguration AdapterConfiguration { get; set; }

        /// <summary>
        /// Imaging device including camera to ask for binning settings.
        /// May be null.
        /// </summary>
        public ImagingDevice ImagingDevice { get; set; }

        /// <summary>
        /// Binning ratings will be calculated using <see cref="CalculateBinningRatings">CalculateBinningRatings()</see>. Every binning will be categorized using a 
        /// resolution rating, where x holds the rating for across
        /// the frame width (e.g. y-axis, sensor width), and y holds the rating value for across the frame height (e. g. x-axis, sensor height).
        /// </summary>
        public Dictionary<Binning, Point> BinningRatings { get; private set; }

        /// <summary>
        /// Collection of all available camera binnings as given via configured <see cref="Camera.Binnings"/>.
        /// </summary>
        public List<Binning> Binnings { get; private set; }

        /// <summary>
        /// Magnification of objective for composed pixel size calculation. May be given to calculator by <see cref="ResolutionCalculator.ObjectiveConfiguration">ObjectiveConfiguration</see>.
        /// Current value will be DefaultObjectiveMagnification = 1.0 in case that <see cref="ResolutionCalculator.ObjectiveConfiguration">ObjectiveConfiguration</see> is not initialized.
        /// </summary>
        public double ObjectiveMagnification
        {
            get
            {
                if (this.ObjectiveConfiguration == null) { return DefaultObjectiveMagnification; }

                return this.ObjectiveConfiguration.Magnification;
            }
        }

        /// <summary>
        /// Numerical aperture of objective for resolution calculation. May be given to calculator by <see cref="ResolutionCalculator.ObjectiveConfiguration">ObjectiveConfiguration</see>.
        /// Current value will be DefaultObjectiveNumericalAperture = a 1.0 in case that <see cref="ResolutionCalculator.ObjectiveConfiguration">ObjectiveConfiguration</see> is not initialized.
        /// </summary>
        public double ObjectiveNumericalAperture
        {
            get
            {
                if (this.ObjectiveConfiguration == null) { return DefaultObjectiveNumericalAperture; }

                return this.ObjectiveConfiguration.NumericalAperture;
            }
        }

        /// <summary>
        /// Magnification of an additional camera adapter. May be given to calculator by <see cref="ResolutionCalculator.AdapterConfiguration">AdapterConfiguration</see>.
        /// Current value will be DefaultAdapterMagnification = 1.0 in case that <see cref="ResolutionCalculator.AdapterConfiguration">AdapterConfiguration</see> is not initialized.
        /// </summary>
        public double AdapterMagnification
        {
            get
            {
                if (this.AdapterConfiguration == null) { return DefaultAdapterMagnification; }

                return this.AdapterConfiguration.Magnification;
            }
        }

        /// <summary>
        /// Sensor size in um at unbinned mode. 
        /// </summary>
        public Size CameraSensorSizeInMicrometers
        {
            get
            {
                // With no device, every sensor size is 0 by 0, and so are the required sensor
                // sizes derived from it.
                if (this.ImagingDevice == null) { return new Size(); }

                // For example, 2000 by 2000 pixels of 3.45 µm give a 6900 by 6900 µm sensor.
                var widthInUm = this.CameraPixelSizeInMicrometers.Width * this.CameraSensorSizeInPixels.Width;
                var heightInUm = this.CameraPixelSizeInMicrometers.Height * this.CameraSensorSizeInPixels.Height;

                return new Size(widthInUm, heightInUm);
            }
        }

        /// <summary>
        /// Sensor size in pixel at unbinned mode.
        /// </summary>
        public Size CameraSensorSizeInPixels
        {
            get
            {
                if (this.ImagingDevice == null) { return new Size(); }

                return this.ImagingDevice.MaxFrameSize;
            }
        }

        /// <summary>
        /// Pixel size in micrometers for camera as given in <see cref="ImagingDevice"/>.
        /// </summary>
        public Size CameraPixelSizeInMicrometers
        {
            get
            {
                if (this.ImagingDevice == null) { return new Size(); }

                return this.ImagingDevice.PhysicalPixelDistances;
            }
        }

        /// <summary>
        /// Resolution of objective without additional camera adapter.
        /// </summary>
        public double ObjectiveResolutionInMicrometers
        {
            get
            {
                // Converts nm to µm and applies λ / (2 NA): 550 nm at NA 0.75 gives 0.55 / 1.5 ≈
                // 0.367 µm.
                var lambda = this.Wavelength / 1000.0;
                return lambda / (2.0 * this.ObjectiveNumericalAperture);
            }
        }

        /// <summary>
        /// Required pixel size in um at unbinned mode. 
        /// </summary>
        public double RequiredPixelSizeInMicrometers
        {
            get
            {
                // The resolution is projected onto the sensor by objective and adapter
                // magnification, then halved so that two pixels span one resolvable distance:
                // 0.367 µm × 40 × 1 / 2 ≈ 7.33 µm.
                double imageScale = this.ObjectiveMagnification * this.AdapterMagnification;
                return (this.ObjectiveResolutionInMicrometers * imageScale) / 2.0;
            }
        }

        /// <summary>
        /// Required sensor size in pixel at unbinned mode. 
        /// </summary>
        public Size RequiredSensorSizeInPixels
        {
            get
            {
                // Sensor extent divided by required pixel size: 6900 / 7.33 ≈ 941 pixels are
                // needed per axis. Because the sensor extent is pixel count times pixel size, the
                // result scales with the physical sensor size.
                var requiredWidth = this.CameraSensorSizeInMicrometers.Width / this.RequiredPixelSizeInMicrometers;
                var requiredHeight = this.CameraSensorSizeInMicrometers.Height / this.RequiredPixelSizeInMicrometers;
                return new Size(requiredWidth, requiredHeight);
            }
        }

        /// <summary>
        /// Analyzes <see cref="CameraItem.Identifier">Identifier</see> of given <see cref="CameraItem"/> and checks if it holds a potential binning setting string.
        /// </summary>
        /// <param name="item">Camera device item to be analyzed</param>
        /// <returns></returns>
        public static Size ParseBinning(CameraItem item)
        {
            // "2x2" yields Size(2, 2); a non-matching identifier yields Size.Empty, which later
            // rates as (0, 0).
            string identifier = item.Identifier;
            Match match = BinningRegex.Match(identifier);

            // Verify that we have a match:
            if (!match.Success)
            {
                return Size.Empty;
            }

            // Obtain the value corresponding to each capturing group:
            int width = PropertyConverter.GetInt32FromString(match.Groups[1].Value, 0);
            int height = PropertyConverter.GetInt32FromString(match.Groups[2].Value, 0);

            return new Size(width, height);
        }

        /// <summary>
        /// Executes <see cref="ParseBinning(CameraItem)">ParseBinning()</see> for every <see cref="CameraItem"/> as given by parameter items.
        /// </summary>
        /// <param name="items">Binning list with <see cref="CameraItem">CameraItems</see> to be computationally parsed for feasible binning container.</param>
        /// <returns>List of binnings, which holds <see cref="CameraItem">CameraItems</see> together with analysis data, e. g. parsed pixels number in x and y direction</returns>
        public static List<Binning> ParseBinningList(CameraItemCollection items)
        {
            // Every item is kept, including unparsed ones, so the result holds one entry per
            // camera item in their original order.
            List<Binning> val = new List<Binning>();

            foreach (var itemReq in items)
            {
                Size size = ParseBinning(itemReq);
                Binning binning = new Binning();

                binning.CameraItem = itemReq;
                binning.Size = size;

                val.Add(binning);
            }

            return val;
        }

        /// <summary>
        /// Tests that the unbinned resolution of an objective is still met by a digital camera
        /// when binned with the given factor.
        /// </summary>
        /// <param name="binning">Proposed binning parameter.</param>
        /// <returns>True if the required pixel size is met by the given binning.</returns>
        public bool IsRequiredPixelSizeMet(double binning)
        {
            // In the example, a binning of 2 leaves 1000 ≥ 941 pixels per axis and passes, while 3
            // leaves about 667 and fails; both axes must pass.
            Size requiredSensor_px = this.RequiredSensorSizeInPixels;
            Size sensor_px = this.CameraSensorSizeInPixels;

            bool isWidthValid = (sensor_px.Width / binning) >= requiredSensor_px.Width;
            bool isHeightValid = (sensor_px.Height / binning) >= requiredSensor_px.Height;

            if ((isWidthValid == true) && (isHeightValid == true))
            {
                // Required pixel size is met
                return true;
            }

            // Required pixel size is not met
            return false;
        }

        /// <summary>
        /// Calculates a resolution rating of given <see cref="Binning"/> and returns this information as <see cref="Point"/>.
        /// Value of x indicates that the resolution across the frame's width is better than the required resolution. Value of 
        /// y indicates that the resolution across the frame's height is better than the required resolution.
        /// </summary>
        /// <param name="binning">Given camera binning to be categorized / rated.</param>
        /// <returns>If one of the Point's values is negative, the <see cref="Binning"/> doesn't provide the required resolution across one frame dimension.
        /// If both of Point's values are positive numbers, the binning fits. The smaller those values the better.
        /// If both of the Point's values are extremely high positive values, the binning will guarantee a very high quality across both frame dimensions.
        /// In general, the quantitative value of Point's x and y values holds the information, how much pixel more or less is available for resolution calculation.</returns>
        public Point CalculateBinningRating(Binning binning)
        {
            Size size = binning.Size;

            // Size.Empty is WPF's special empty size, not 0 by 0, so only items whose identifier
            // failed to parse take this branch.
            if (size.IsEmpty)
            {
                return new Point();
            }

            var requiredSensor_px = this.RequiredSensorSizeInPixels;
            var sensor_px = this.CameraSensorSizeInPixels;

            // Binned pixels minus required pixels per axis, with X for width and Y for height: 1×1
            // gives 2000 − 941 = 1059, 2×2 gives 59, and 3×3 gives about −274.
            double rateWidth = (sensor_px.Width / size.Width) - requiredSensor_px.Width;
            double rateHeight = (sensor_px.Height / size.Height) - requiredSensor_px.Height;

            return new Point(rateWidth, rateHeight);
        }

        /// <summary>
        /// Fetches a list of available <see cref="CameraItem">CameraItems</see> from camera device. Afterwards these items will be analyzed to
        /// parse for binning relevant integer data which finally creates a <see cref="Binning"/> object for later resolution analysis. Additionally,
        /// every <see cref="Binning"/> is rated to propagate information about how much best possible resolution across its dimensions is considered to be available.
        /// </summary>
        public void CalculateBinningRatings()
        {
            // Clearing first discards earlier ratings, so the results reflect the current inputs;
            // a device that is not a Camera leaves both collections empty.
            BinningRatings.Clear();
            Binnings.Clear();

            if (this.ImagingDevice is Camera)
            {
                var itemFrame = (this.ImagingDevice as Camera).Binnings;
                List<Binning> parsedBinnings = ResolutionCalculator.ParseBinningList(itemFrame);

                Binnings.AddRange(parsedBinnings);

                foreach (var binning in Binnings)
                {
                    Point rating = this.CalculateBinningRating(binning);
                    // Each call creates new Binning objects, so keys from an earlier call no
                    // longer appear in the dictionary.
                    this.BinningRatings[binning] = rating;
                }
            }
        }

        /// <summary>
        /// Find the best binning for high SNR.
        /// </summary>
        /// <returns>Best binning for high SNR (minimum value within binning ratings points),</returns>
        public Binning FindSignalBinning()
        {
            // Ratings are rebuilt here, so callers need no prior call to CalculateBinningRatings.
            CalculateBinningRatings();

            double minRating_px2 = double.PositiveInfinity;
            Binning binningMinRating = null;

            foreach (KeyValuePair<Binning, Point> tableRow in this.BinningRatings)
            {
                Binning key = tableRow.Key;
                Point val = tableRow.Value;

                // Keeps only binnings with enough pixels on both axes and picks the one with the
                // smallest product of surpluses, the one closest to the requirement. In the
                // example, 2×2 (59 × 59) beats 1×1 (1059 × 1059), and 3×3 is excluded. Ties keep
                // the first binning enumerated because the comparison is strict, and null is
                // returned when nothing qualifies.
                if (!key.Size.IsEmpty && !(val.X < 0.0) && !(val.Y < 0.0))
                {
                    var rating_px2 = Math.Abs(val.X * val.Y);
                    if (rating_px2 < minRating_px2)
                    {
                        binningMinRating = key;
                        minRating_px2 = rating_px2;
                    }
                }
            }

            return binningMinRating;
        }

        /// <summary>
        /// Find the best binning for high speed.
        /// </summary>
        /// <returns>Best binning for high speed (minimum value within absolute binning ratings points).</returns>
        public Binning FindSpeedBinning()
        {
            // Ratings are rebuilt on every call here as well.
            CalculateBinningRatings();

            double minRating_px2 = double.PositiveInfinity;
            Binning binningMinRating = null;

            foreach (KeyValuePair<Binning, Point> tableRow in this.BinningRatings)
            {
                Binning key = tableRow.Key;
                Point val = tableRow.Value;

                // Keeps only binnings short of the requirement on both axes and picks the one with
                // the smallest product of shortfalls. In the example, 3×3 (about 274 × 274) wins
                // over 4×4 (about 441 × 441). Binnings short on just one axis are never chosen,
                // and null is returned when none qualifies.
                if (!(val.X >= 0.0) && !(val.Y >= 0.0))
                {
                    var rating_px2 = Math.Abs(val.X * val.Y);
                    if (rating_px2 < minRating_px2)
                    {
                        binningMinRating = key;
                        minRating_px2 = rating_px2;
                    }
                }
            }

            return binningMinRating;
        }
    }
}
