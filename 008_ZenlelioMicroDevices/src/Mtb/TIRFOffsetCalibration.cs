/*
 * Holds a TIRF offset calibration and stores it as XML: the measured angle and gray value points,
 * the pupil borders, the offset, the laser wavelength, the filter set and the manual flag.
 * Visibility flags and CurrentAngle are only view state and are never written. The constructor
 * builds the list of dependencies from the static laser bench flag, so SetUseLaserBenchModule must
 * be called before the calibrations it should affect are created. Property setters go through
 * SetValue. LoadFromXml assigns the fields directly, which bypasses those change notifications,
 * and then clears IsModified.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using System.Windows;

namespace Zenlelio.Micro.Devices.Mtb
{
    /// <summary>
    /// The TIRF offset calibration of a filter set (and laser line): the mean gray values measured
    /// along the TIRF angle (calibration points), the angles where the objective's pupil begins and
    /// ends, and the angle offset derived from them. It depends on the reflector position and, with
    /// a laser bench, on the TIRF laser port.
    /// </summary>
    [Zenlelio.Micro.Reflection.CalibrationDocumentAttribute("TIRFOffsetCalibration", "TIRF Offset Calibrations", "xml")]
    public class TIRFOffsetCalibration : CalibrationBase
    {
        /// <summary>
        /// This flag is static and shared by every instance. It is read only in the constructor, so
        /// changing it later leaves the dependency lists of calibrations that already exist as they
        /// were.
        /// </summary>
        private static bool useLaserBenchModule;

        /// <summary>
        /// The collection instance never changes. Loading clears it and refills it, so bindings to
        /// CalibrationPoints stay attached and receive collection changes instead of losing their
        /// source.
        /// </summary>
        private readonly ObservableCollection<Point> calibrationPoints = new ObservableCollection<Point>();
        private double offset;
        private double lowerPupilBorder;
        private double upperPupilBorder;
        private string filterset;
        private double laserWavelength;
        private bool isModified;
        private bool isManuallyCalibrated;
        private bool arePupilBordersVisible;
        private bool isGradientVisible;
        private double currentAngle;

        public TIRFOffsetCalibration()
            : base("TIRFOffsetCalibration")
        {
            // Reflector position always comes first. The TIRF laser port position is added only
            // when the laser bench flag was set before this call.
            this.Initialize(GetComponentIdAndProperties(), ComponentIds.TIRFSlider.Id, ComponentIds.TIRFSlider.Id);
        }

        /// <summary>
        /// The measured points: TIRF angle (X) against mean gray value (Y).
        /// </summary>
        public ObservableCollection<Point> CalibrationPoints
        {
            get { return this.calibrationPoints; }
        }

        public double Offset
        {
            get { return this.offset; }
            set { this.SetValue(ref this.offset, value, "Offset"); }
        }

        public double LowerPupilBorder
        {
            get { return this.lowerPupilBorder; }
            set { this.SetValue(ref this.lowerPupilBorder, value, "LowerPupilBorder"); }
        }

        public double UpperPupilBorder
        {
            get { return this.upperPupilBorder; }
            set { this.SetValue(ref this.upperPupilBorder, value, "UpperPupilBorder"); }
        }

        /// <summary>
        /// The name of the filter set (reflector) the calibration was made with.
        /// </summary>
        public string Filterset
        {
            get { return this.filterset; }
            set { this.SetValue(ref this.filterset, value, "Filterset"); }
        }

        public double LaserWavelength
        {
            get { return this.laserWavelength; }
            set { this.SetValue(ref this.laserWavelength, value, "LaserWavelength"); }
        }

        /// <summary>
        /// True while the calibration holds changes not yet stored.
        /// </summary>
        public bool IsModified
        {
            get { return this.isModified; }
            set { this.SetValue(ref this.isModified, value, "IsModified"); }
        }

        public bool IsManuallyCalibrated
        {
            get { return this.isManuallyCalibrated; }
            set { this.SetValue(ref this.isManuallyCalibrated, value, "IsManuallyCalibrated"); }
        }

        public bool ArePupilBordersVisible
        {
            get { return this.arePupilBordersVisible; }
            set { this.SetValue(ref this.arePupilBordersVisible, value, "ArePupilBordersVisible"); }
        }

        public bool IsGradientVisible
        {
            get { return this.isGradientVisible; }
            set { this.SetValue(ref this.isGradientVisible, value, "IsGradientVisible"); }
        }

        /// <summary>
        /// The slider's actual TIRF angle while the calibration is shown (not stored).
        /// </summary>
        public double CurrentAngle
        {
            get { return this.currentAngle; }
            set { this.SetValue(ref this.currentAngle, value, "CurrentAngle"); }
        }

        /// <summary>
        /// With a laser bench, TIRF calibrations made from now on also depend on the TIRF laser port.
        /// </summary>
        public static void SetUseLaserBenchModule(bool use)
        {
            useLaserBenchModule = use;
        }

        protected override void LoadFromXml(IXStorage storage)
        {
            base.LoadFromXml(storage);
            // A missing element or a number that will not parse loads as 0.0 through ParseDouble,
            // so a stored file without an Offset element loads without error.
            this.offset = ParseDouble(storage.GetElementValue("Offset", null));
            this.lowerPupilBorder = ParseDouble(storage.GetElementValue("LowerPupilBorder", null));
            this.upperPupilBorder = ParseDouble(storage.GetElementValue("UpperPupilBorder", null));
            this.laserWavelength = ParseDouble(storage.GetElementValue("LaserWavelength", null));
            this.filterset = storage.GetElementValue("Filterset", null);
            // Only the exact text "true" sets the flag. "True", "1" or a missing element all load
            // as false.
            this.isManuallyCalibrated = storage.GetElementValue("IsManuallyCalibrated", "false") == "true";
            // Clearing first means a second load replaces the points instead of appending to them.
            this.calibrationPoints.Clear();
            // Each CalibrationPoint element gives one point from its X and Y attributes. A missing
            // attribute yields 0, so a point without X lands at angle 0.
            foreach (IXStorage point in storage.GetElements("CalibrationPoint"))
            {
                this.calibrationPoints.Add(new Point(ParseDouble(point.GetAttributeValue("X", null)), ParseDouble(point.GetAttributeValue("Y", null))));
            }

            // Right after a load, the calibration matches what is stored. This flag is set on the
            // field directly, so no change is raised for it.
            this.isModified = false;
        }

        protected override void SaveToXml(IXStorage storage)
        {
            base.SaveToXml(storage);
            // The "R" format with invariant culture writes each double so that ParseDouble reads
            // back the same value, whatever the user's culture is.
            storage.SetElementValue("Offset", this.offset.ToString("R", CultureInfo.InvariantCulture));
            storage.SetElementValue("LowerPupilBorder", this.lowerPupilBorder.ToString("R", CultureInfo.InvariantCulture));
            storage.SetElementValue("UpperPupilBorder", this.upperPupilBorder.ToString("R", CultureInfo.InvariantCulture));
            storage.SetElementValue("LaserWavelength", this.laserWavelength.ToString("R", CultureInfo.InvariantCulture));
            // A null filter set writes no element. A later load then receives the default that is
            // passed to GetElementValue.
            if (this.filterset != null)
            {
                storage.SetElementValue("Filterset", this.filterset);
            }

            storage.SetElementValue("IsManuallyCalibrated", this.isManuallyCalibrated ? "true" : "false");
            // The points are written in collection order, one element each, matching the load
            // loop. That loop preserves this order.
            foreach (Point point in this.calibrationPoints)
            {
                IXStorage entry = storage.AddElement("CalibrationPoint");
                entry.SetAttributeValue("X", point.X.ToString("R", CultureInfo.InvariantCulture));
                entry.SetAttributeValue("Y", point.Y.ToString("R", CultureInfo.InvariantCulture));
            }
        }

        private static IList<string> GetComponentIdAndProperties()
        {
            var list = new List<string> { ComponentIds.ReflectorChanger.Id + ":Position" };
            // Example: without a laser bench the list is just the reflector position. With one, a
            // calibration for the same reflector but another laser port counts as a different
            // dependency set.
            if (useLaserBenchModule)
            {
                list.Add(ComponentIds.TIRFLaserPort.Id + ":Position");
            }

            return list;
        }

        private static double ParseDouble(string text)
        {
            double value;
            // NumberStyles.Float allows no thousands separator. So "1.5" gives 1.5, while "1,5"
            // and null both give 0.0.
            return double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out value) ? value : 0.0;
        }

        private void SetValue<T>(ref T field, T value, string propertyName)
        {
            // The default comparer handles null strings for Filterset. It also treats NaN as equal
            // to NaN, so setting the same value again raises no PropertyChanged.
            if (!EqualityComparer<T>.Default.Equals(field, value))
            {
                field = value;
                this.OnPropertyChanged(propertyName);
            }
        }
    }
}
