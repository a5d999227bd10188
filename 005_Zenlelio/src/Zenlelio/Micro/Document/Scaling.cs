namespace Zenlelio.Micro.Document
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics.CodeAnalysis;
    using System.Globalization;
    using System.IO;
    using System.Xml.Serialization;
    using CyriTix;
    using Zenlelio.Micro.Diagnostics;
    using Zenlelio.Micro.Interfaces;
    using Zenlelio.Micro.Utilities;
    using Zenlelio.Micro.Win32.Storage;
    using System.Runtime.InteropServices;
    using System.Windows;

    /// <summary>
    /// Represents scaling data.
    /// </summary>
    [XReflector("Items", "items", typeof(UnitItemCollection))]
    [XReflector("AutoScaling", "type", typeof(ScalingType), Name = "Type")]
    [XReflector("AutoScaling", "objective", typeof(string), Name = "Objective")]
    [XReflector("AutoScaling", "objectiveName", typeof(string), Name = "ObjectiveName")]
    [XReflector("AutoScaling", "optovarMagnification", typeof(double), Name = "OptovarMagnification")]
    [XReflector("AutoScaling", "optovar", typeof(string), Name = "Optovar")]
    [XReflector("AutoScaling", "reflector", typeof(string), Name = "Reflector")]
    [XReflector("AutoScaling", "reflectorMagnification", typeof(double), Name = "ReflectorMagnification")]
    [XReflector("AutoScaling", "cameraName", typeof(string), Name = "CameraName")]
    [XReflector("AutoScaling", "cameraAdapterMagnification", typeof(double), Name = "CameraAdapterMagnification")]
    [XReflector("AutoScaling", "cameraAdapter", typeof(string), Name = "CameraAdapter")]
    [XReflector("AutoScaling", "cameraPixelDistance", typeof(Size), Name = "CameraPixelDistance")]
    [XReflector("AutoScaling", "creationDateTime", typeof(DateTime), Name = "CreationDateTime")]
    [XReflector("AutoScaling", "rotation", typeof(double), Name = "Rotation")]
    public class Scaling : DocumentBase, IOleSerializable, IGetPersistenceGuid, IXPersistable, IFreezeEvents, ICloneable
    {
        #region Constants

        /// <summary>
        /// A built-in scaling data file (*.czsc).
        /// </summary>
        public static readonly string Extension = ".czsc";

        /// <summary>
        /// The logger.
        /// </summary>
        private static readonly ILog2 log = Log4NetWrapper.GetLogger(typeof(Scaling));

        #endregion Constants

        #region Fields

        /// <summary>
        /// The camera adapter magnification.
        /// </summary>
        private double cameraAdapterMagnification = double.NaN;

        /// <summary>
        /// The value of <see cref="CameraName"/>.
        /// </summary>
        private string cameraName;

        /// <summary>
        /// The value of <see cref="CameraAdapter"/>.
        /// </summary>
        private string cameraAdapter;

        /// <summary>
        /// The camera pixel distance.
        /// </summary>
        private Size cameraPixelDistance = new Size();

        /// <summary>
        /// Microscope name.
        /// </summary>
        private string microscopeName;

        /// <summary>
        /// The value of <see cref="Objective"/>.
        /// </summary>
        private string objective;

        /// <summary>
        /// The value of <see cref="ObjectiveName"/>.
        /// </summary>
        private string objectiveName;

        /// <summary>
        /// The value of <see cref="Optovar"/>.
        /// </summary>
        private string optovar;

        /// <summary>
        /// The value of <see cref="OptovarMagnification"/>.
        /// </summary>
        private double optovarMagnification = double.NaN;

        /// <summary>
        /// The value of <see cref="Reflector"/>.
        /// </summary>
        private string reflector;

        /// <summary>
        /// The value of <see cref="ReflectorMagnification"/>.
        /// </summary>
        private double reflectorMagnification = double.NaN;

        /// <summary>
        /// The unit items of this scaling.
        /// </summary>
        private UnitItemCollection items = new UnitItemCollection();

        /// <summary>
        /// Indicates when the scaling object was created (in UTC).
        /// </summary>
        private DateTime creationDateTime;

        /// <summary>
        /// Rotation of the alignment pattern.
        /// </summary>
        private double rotation;

        /// <summary>
        /// The scaling type which indicates how the scaling object was created.
        /// </summary>
        private ScalingType type = ScalingType.Measured;

        /// <summary>
        /// Returned by the indexer for a missing or zero-valued axis, so every caller shares this
        /// one instance; changes to it affect all of them.
        /// </summary>
        private static PixelUnitItem pixelUnitItem = new PixelUnitItem();

        #endregion Fields

        #region Constructors & Destructors

        /// <summary>
        /// Initializes a new instance of the <see cref="Scaling"/> class.
        /// </summary>
        public Scaling()
            : base("Scaling")
        {
            // Stamped in UTC at construction; LoadFromXml keeps this value when the file has no
            // usable CreationDateTime, and Clone does not copy it, so a clone gets its own
            // creation time.
            this.creationDateTime = DateTime.UtcNow;
        }

        #endregion Constructors & Destructors

        /// <summary>
        /// Gets the collection of all unit items.
        /// </summary>
        public UnitItemCollection Items
        {
            get
            {
                return this.items;
            }
        }

        #region Public Properties

        /// <summary>
        /// Gets or sets the scaling type.
        /// </summary>
        public ScalingType Type
        {
            get
            {
                return this.type;
            }

            set
            {
                this.type = value;
            }
        }

        /// <summary>
        /// Gets or sets the name of the objective lens in which this scaling is associated.
        /// </summary>
        public string Objective
        {
            get
            {
                return this.objective;
            }

            set
            {
                // Raises the same notifications as ObjectiveName, since ObjectiveText may fall
                // back to this value.
                if (this.objective != value)
                {
                    this.objective = value;

                    this.OnPropertyChanged("Objective");
                    this.OnPropertyChanged("ObjectiveText");
                }
            }
        }

        /// <summary>
        /// Gets or sets the descriptive name of the objective lens in which this scaling is associated.
        /// </summary>
        public string ObjectiveName
        {
            get
            {
                return this.objectiveName;
            }

            set
            {
                if (this.objectiveName != value)
                {
                    this.objectiveName = value;

                    this.OnPropertyChanged("Objective");
                    this.OnPropertyChanged("ObjectiveText");
                }
            }
        }

        /// <summary>
        /// Gets the name of the objective lens in which this scaling is associated.
        /// </summary>
        [SuppressMessage("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode", Justification = "Used by binding")]
        public string ObjectiveText
        {
            get
            {
                // Falls back to the short Objective when no descriptive name is set, so an empty
                // ObjectiveName never shows as a blank.
                return string.IsNullOrEmpty(this.objectiveName) ? this.objective : this.objectiveName;
            }
        }

        /// <summary>
        /// Gets or sets the name of the optovar in which this scaling is associated.
        /// </summary>
        public string Optovar
        {
            get
            {
                return this.optovar;
            }

            set
            {
                if (this.optovar != value)
                {
                    this.optovar = value;

                    this.OnPropertyChanged("Optovar");
                }
            }
        }

        /// <summary>
        /// Gets or sets the magnification of the optovar in which this scaling is associated.
        /// </summary>
        public double OptovarMagnification
        {
            get
            {
                // NaN in the field means "not set"; readers get 1 so the value can be used as a
                // neutral factor, while the Text property and SaveToXml still see the NaN.
                if (double.IsNaN(this.optovarMagnification))
                {
                    return 1;
                }
                else
                {
                    return this.optovarMagnification;
                }
            }

            set
            {
                if (this.optovarMagnification != value)
                {
                    this.optovarMagnification = value;

                    this.OnPropertyChanged("OptovarMagnification");
                    this.OnPropertyChanged("OptovarText");
                }
            }
        }

        /// <summary>
        /// Gets the magnification of the optovar in which this scaling is associated and including a " x" unit.
        /// </summary>
        public string OptovarText
        {
            get
            {
                // Reads the field, not the property, so an unset magnification shows as empty text
                // instead of "1 x".
                return double.IsNaN(this.optovarMagnification) ? string.Empty : string.Format(CultureInfo.InvariantCulture, "{0} x", this.OptovarMagnification);
            }
        }

        /// <summary>
        /// Gets or sets the name of the reflector in which this scaling is associated.
        /// </summary>
        public string Reflector
        {
            get
            {
                return this.reflector;
            }

            set
            {
                if (this.reflector != value)
                {
                    this.reflector = value;

                    this.OnPropertyChanged("Reflector");
                }
            }
        }

        /// <summary>
        /// Gets or sets the magnification of the reflector in which this scaling is associated.
        /// </summary>
        public double ReflectorMagnification
        {
            get
            {
                // NaN means "not set"; reading it as 1 leaves a product of magnifications
                // unchanged.
                if (double.IsNaN(this.reflectorMagnification))
                {
                    return 1;
                }
                else
                {
                    return this.reflectorMagnification;
                }
            }

            set
            {
                if (this.reflectorMagnification != value)
                {
                    this.reflectorMagnification = value;

                    this.OnPropertyChanged("ReflectorMagnification");
                    this.OnPropertyChanged("ReflectorMagnificationText");
                }
            }
        }

        /// <summary>
        /// Gets the magnification of the reflector in which this scaling is associated.
        /// </summary>
        public string ReflectorMagnificationText
        {
            get
            {
                // An unset magnification gives empty text, not "1 x".
                return double.IsNaN(this.reflectorMagnification) ? string.Empty : string.Format(CultureInfo.InvariantCulture, "{0} x", this.ReflectorMagnification);
            }
        }

        /// <summary>
        /// Gets or sets the name of the camera in which this scaling is associated.
        /// </summary>
        public string CameraName
        {
            get
            {
                return this.cameraName;
            }

            set
            {
                if (this.cameraName != value)
                {
                    this.cameraName = value;
                    this.OnPropertyChanged("CameraName");
                }
            }
        }

        /// <summary>
        /// Gets or sets the camera adapter in which this scaling is associated.
        /// </summary>
        public string CameraAdapter
        {
            get
            {
                return this.cameraAdapter;
            }

            set
            {
                if (this.cameraAdapter != value)
                {
                    this.cameraAdapter = value;
                    this.OnPropertyChanged("CameraAdapter");
                }
            }
        }

        /// <summary>
        /// Gets or sets the camera adapter magnification in which this scaling is associated.
        /// </summary>
        public double CameraAdapterMagnification
        {
            get
            {
                // NaN means "not set" and reads as a neutral factor of 1.
                if (double.IsNaN(this.cameraAdapterMagnification))
                {
                    return 1;
                }

                return this.cameraAdapterMagnification;
            }

            set
            {
                if (this.cameraAdapterMagnification != value)
                {
                    this.cameraAdapterMagnification = value;

                    this.OnPropertyChanged("CameraAdapterMagnification");
                    this.OnPropertyChanged("CameraAdapterMagnificationText");
                }
            }
        }

        /// <summary>
        /// Gets the public string corresponding to the magnification of the out photo port on the scope.
        /// </summary>
        public string CameraAdapterMagnificationText
        {
            get
            {
                return double.IsNaN(this.cameraAdapterMagnification) ? string.Empty : string.Format(CultureInfo.InvariantCulture, "{0} x", this.CameraAdapterMagnification);
            }
        }

        /// <summary>
        /// Gets or sets the camera pixel distance in which this scaling is associated.
        /// </summary>
        public Size CameraPixelDistance
        {
            get
            {
                // An unset (NaN) or zero width or height gives 1 x 1 in place of the stored size,
                // so callers never divide by zero; for example a stored 6.45 x 0 reads back as 1 x
                // 1.
                if (double.IsNaN(this.cameraPixelDistance.Width) || double.IsNaN(this.cameraPixelDistance.Height) ||
                    this.cameraPixelDistance.Width == 0 || this.cameraPixelDistance.Height == 0)
                {
                    return new Size(1, 1);
                }

                return this.cameraPixelDistance;
            }

            set
            {
                if (this.cameraPixelDistance != value)
                {
                    this.cameraPixelDistance = value;

                    this.OnPropertyChanged("CameraPixelDistance");
                    this.OnPropertyChanged("CameraPixelDistanceText");
                }
            }
        }

        /// <summary>
        /// Gets a public string corresponding to the camera pixel width.
        /// </summary>
        public string CameraPixelDistanceText
        {
            get
            {
                string result = string.Empty;

                // Tests the raw field with the same rule as the getter, so the 1 x 1 fallback
                // never shows as text.
                if (!double.IsNaN(this.cameraPixelDistance.Width) && !double.IsNaN(this.cameraPixelDistance.Height) &&
                    this.cameraPixelDistance.Width != 0 && this.cameraPixelDistance.Height != 0)
                {
                    result = string.Format(CultureInfo.InvariantCulture, "{0}  µm x", this.CameraPixelDistance.Width) + string.Format(CultureInfo.InvariantCulture, " {0}  µm", this.CameraPixelDistance.Height);
                }

                return result;
            }
        }

        /// <summary>
        /// Gets or sets the microscope name.
        /// </summary>
        public string MicroscopeName
        {
            get
            {
                return this.microscopeName;
            }

            set
            {
                this.microscopeName = value;
            }
        }

        /// <summary>
        /// Gets or sets the unit item with the specified dimension.
        /// </summary>
        public UnitItem this[string index]
        {
            get
            {
                // A missing axis or one whose value is zero falls back to the shared pixel item,
                // so callers always get a non-null item.
                if (this.Items.Contains(index))
                {
                    UnitItem item = this.Items[index];
                    if (!DoubleUtility.IsZero(item.Value))
                    {
                        return item;
                    }
                }

                return pixelUnitItem;
            }

            set
            {
                // The old item is removed first so the collection never holds two items for one
                // dimension; the new item's Id is overwritten with the key.
                if (this.Items.Contains(index))
                {
                    this.Items.Remove(index);
                }

                value.Id = index;
                this.Items.Add(value);

                // Marks the document modified, which the other property setters do not do.
                this.SetModified();
            }
        }

        /// <summary>
        /// Gets or sets when the scaling object was created.
        /// </summary>
        public DateTime CreationDateTime
        {
            get
            {
                return this.creationDateTime;
            }

            set
            {
                this.creationDateTime = value;
            }
        }

        /// <summary>
        /// Gets or sets the rotation of the alignment pattern.
        /// </summary>
        public double Rotation
        {
            get
            {
                return this.rotation;
            }

            set
            {
                this.rotation = value;
            }
        }

        #endregion Public Properties

        #region Indexers

        /// <summary>
        /// Gets or sets the unit item with the specified dimension.
        /// </summary>
        public UnitItem this[ImageDimension index]
        {
            get
            {
                // The enum name is the key, so ImageDimension.X and the string "X" address the
                // same item.
                return this[index.ToString()];
            }

            set
            {
                this[index.ToString()] = value;
            }
        }

        #endregion Indexers

        /// <summary>
        /// Gets the ZVI unit item from the ZVI scaling type and value.
        /// </summary>
        /// <param name="scalingType">An Int32.</param>
        /// <param name="factor">A Double.</param>
        /// <returns>The appropriate unit item.</returns>
        public static UnitItem UnitItemFromZiScaling(Int32 scalingType, Double factor)
        {
            // Time codes such as Second, and unknown codes, fall to the default case and keep
            // factor 1 with no unit format, so they come out as a distance in meters.
            ZiplScalingType type = (ZiplScalingType)scalingType;
            Double originalFactor = factor;
            // From here "factor" is meters per unit, and the stored value is multiplied by it; for
            // example 0.5 micrometers gives 0.5 * 1e-6 = 5e-7 m.
            factor = 1;
            String metricUnit = null;

            switch (type)
            {
                case ZiplScalingType.Pixel:
                    return new PixelUnitItem();

                case ZiplScalingType.Gigameter:
                    factor = 1e9;
                    break;

                case ZiplScalingType.Megameter:
                    factor = 1e6;
                    break;

                case ZiplScalingType.Kilometer:
                    factor = 1e3;
                    break;

                case ZiplScalingType.Hectometer:
                    factor = 1e2;
                    break;

                case ZiplScalingType.Decameter:
                    factor = 1e1;
                    break;

                case ZiplScalingType.Meter:
                    factor = 1;
                    metricUnit = "m";
                    break;

                case ZiplScalingType.Decimeter:
                    factor = 1e-1;
                    break;

                case ZiplScalingType.Centimeter:
                    factor = 1e-2;
                    break;

                case ZiplScalingType.Millimeter:
                    factor = 1e-3;
                    metricUnit = "mm";
                    break;

                case ZiplScalingType.Micrometer:
                    factor = 1e-6;
                    metricUnit = "µm";
                    break;

                case ZiplScalingType.Mil:
                    // 254e-6 / 10 = 2.54e-5 m, which is 25.4 µm.
                    factor = 254e-6 / 10; // 25.4 µm per mil
                    metricUnit = "mil";
                    break;

                case ZiplScalingType.Nanometer:
                    factor = 1e-9;
                    metricUnit = "nm";
                    break;

                case ZiplScalingType.Inch:
                    factor = 0.0254;
                    metricUnit = "in";
                    break;

                default:
                    break;
            }

            // Units without a case-specific format, such as kilometers, get a null default format.
            DistanceUnitItem item = DistanceUnitItem.FromMeters(originalFactor * factor);
            item.DefaultUnitFormat = metricUnit;
            return item;
        }

        /// <summary>
        /// Returns true when this optical devices are equal to the given.
        /// </summary>
        public bool EqualsHardware(Scaling scaling)
        {
            // A difference below double.Epsilon is in effect exact equality. Unset magnifications
            // read as 1, so an unset value matches an explicit 1. Optovar is compared by
            // magnification only, not by name.
            if (this.CameraName == scaling.CameraName &&
                this.Objective == scaling.Objective &&
                Math.Abs(this.OptovarMagnification - scaling.OptovarMagnification) < double.Epsilon &&
                Math.Abs(this.ReflectorMagnification - scaling.ReflectorMagnification) < double.Epsilon &&
                Math.Abs(this.CameraAdapterMagnification - scaling.CameraAdapterMagnification) < double.Epsilon)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Creates a copy of this scaling.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0", Justification = "The parameter may never be null")]
        public Scaling Clone()
        {
            Scaling scaling = new Scaling();
            // Items always holds a collection, so this null check never fails for an instance
            // built by the constructor.
            if (this.items != null)
            {
                scaling.items = this.Items.Clone();
            }
            // The raw fields are copied, including NaN, so an unset magnification stays unset and
            // is not turned into the getter's 1.
            scaling.Objective = this.objective;
            scaling.ObjectiveName = this.objectiveName;
            scaling.Optovar = this.optovar;
            scaling.OptovarMagnification = this.optovarMagnification;
            scaling.Reflector = this.reflector;
            scaling.ReflectorMagnification = this.reflectorMagnification;
            scaling.CameraAdapter = this.cameraAdapter;
            scaling.CameraAdapterMagnification = this.cameraAdapterMagnification;
            scaling.CameraName = this.cameraName;
            // The raw pixel distance is copied so a 0 or NaN stays unset instead of becoming the
            // getter's 1 x 1.
            scaling.CameraPixelDistance = new Size(this.cameraPixelDistance.Width, this.cameraPixelDistance.Height);
            scaling.Rotation = this.rotation;
            scaling.Type = this.type;
            return scaling;
        }

        #region IGetPersistenceGuid Members

        /// <summary>
        /// Gets the GUID that is given to storages by object implementing the IPersist interface.
        /// </summary>
        /// <returns>The GUID.</returns>
        Guid IGetPersistenceGuid.GetGuid()
        {
            // The storage class id for this type; changing it breaks matching against existing
            // binary files.
            return new Guid(0xF6977571u, 0x21FF, 0x11d2, 0xbe, 0xc0, 0x00, 0x60, 0x08, 0x49, 0x3C, 0x9B);
        }

        #endregion IGetPersistenceGuid Members

        #region ICloneable Members

        /// <summary>
        /// Clones this object.
        /// </summary>
        /// <returns>A clone of this object.</returns>
        object ICloneable.Clone()
        {
            return this.Clone();
        }

        #endregion ICloneable Members

        /// <summary>
        /// These numeric codes are written to and read from binary streams, so their values must
        /// not change.
        /// </summary>
        private enum ZiplScalingType
        {
            // Numerical codes take the defined units from ZIScaling.h.

            /// <summary>
            /// Indicates pixels.
            /// </summary>
            Pixel = 0,

            /// <summary>
            /// Indicates seconds.
            /// </summary>
            Second = 136,

            /// <summary>
            /// Indicates milliseconds.
            /// </summary>
            Millisecond = 139,

            /// <summary>
            /// Indicates microseconds.
            /// </summary>
            Microsecond = 140,

            /// <summary>
            /// Indicates minutes.
            /// </summary>
            Minute = 145,

            /// <summary>
            /// Indicates hours.
            /// </summary>
            Hour = 146,

            /// <summary>
            /// Indicates gigameters (10^9).
            /// </summary>
            Gigameter = 67,

            /// <summary>
            /// Indicates megameters (10^6).
            /// </summary>
            Megameter = 68,

            /// <summary>
            /// Indicates kilometers (10^3).
            /// </summary>
            Kilometer = 69,

            /// <summary>
            /// Indicates hectometers (10^2).
            /// </summary>
            Hectometer = 70,

            /// <summary>
            /// Indicates decameters (10^1).
            /// </summary>
            Decameter = 71,

            /// <summary>
            /// Indicates meters.
            /// </summary>
            Meter = 72,

            /// <summary>
            /// Indicates decimeters (10^-1).
            /// </summary>
            Decimeter = 73,

            /// <summary>
            /// Indicates centimeters (10^-2).
            /// </summary>
            Centimeter = 74,

            /// <summary>
            /// Indicates millimeters (10^-3).
            /// </summary>
            Millimeter = 75,

            /// <summary>
            /// Indicates micrometers (10^-6).
            /// </summary>
            Micrometer = 76,

            /// <summary>
            /// Indicates nanometers (10^-9).
            /// </summary>
            Nanometer = 77,

            /// <summary>
            /// Indicates mils; 25.4 micrometers per mil.
            /// </summary>
            Mil = 84,

            /// <summary>
            /// Indicates inches; 25.4 millimeters per inch.
            /// </summary>
            Inch = 81,

            /// <summary>
            /// Indicates a mask for the unit identificator (10 bit mask).
            /// </summary>
            Mask = 1023
        }

        #region IOleSerializable Members

        /// <summary>
        /// The data is read from the given OleStream.
        /// </summary>
        /// <param name="oleStream">The OleStream to read from.</param>
        /// <param name="parentStorage">The OleStorage containing the OleStream (used to read substreams).</param>
        /// <exception cref="ArgumentNullException">When storage is null.</exception>
        /// <exception cref="ArgumentException">When storage is a read-only storage.</exception>
        public void ReadFromOleStream(OleStream oleStream, OleStorage parentStorage)
        {
            // Reading replaces all items and does not merge with them.
            this.Items.Clear();

            // Like WriteToOleStreamV2
            var version = oleStream.ReadIntegerToken();
            // The name string and the integer after the version are read and discarded; they match
            // the "Scaling1" and 0 that the writer puts there.
            oleStream.ReadStringToken();
            oleStream.ReadIntegerToken();
            // Three axis blocks always follow, in the fixed order X, Y, Z.
            for (Int32 i = 0; i < 3; i++)
            {
                // A cast failure skips the rest of that axis block and goes on with the next one;
                // the axis is then left without an item.
                try
                {
                    var scale = oleStream.ReadR8Token();
                    var opti = oleStream.ReadIntegerToken();

                    ZiplScalingType unitId = (ZiplScalingType)opti;
                    UnitItem unitItem = UnitItemFromZiScaling((Int32)unitId, scale);
                    ImageDimension dim = ImageDimension.X;
                    if (i == 1)
                    {
                        dim = ImageDimension.Y;
                    }
                    else if (i == 2)
                    {
                        dim = ImageDimension.Z;
                    }

                    unitItem.Id = dim.ToString();
                    this.Items.Add(unitItem);

                    // $ZCI_FLG$
                    oleStream.ReadStringToken();
                    oleStream.ReadR8Token();
                    oleStream.ReadR8Token();
                }
                catch (InvalidCastException)
                {
                    log.Warn("InvalidCast (Tag may be skipped)");
                }
            }

            // Sixteen doubles are read only to advance the stream; the values are never used.
            Double[] values = new Double[16];
            for (Int32 i = 0; i < 16; i++)
            {
                try
                {
                    values[i] = oleStream.ReadR8Token();
                }
                catch (InvalidCastException)
                {
                    log.Debug("InvalidCast (Tag may be skipped)");
                }
            }

            // Get additional dimensions.
            if (version >= 0x20100001)
            {
                try
                {
                    if (version >= 0x20100003)
                    {
                        // Only this exact version has a CLSID before the reciprocal flags.
                        if (version == 0x20100003)
                        {
                            oleStream.ReadCLSID();
                        }

                        bool isReciprocalX = oleStream.ReadIntegerToken() == 0 ? false : true;
                        bool isReciprocalY = oleStream.ReadIntegerToken() == 0 ? false : true;
                        bool isReciprocalZ = oleStream.ReadIntegerToken() == 0 ? false : true;

                        this.UpdateUnitItem("X", isReciprocalX);
                        this.UpdateUnitItem("Y", isReciprocalY);
                        this.UpdateUnitItem("Z", isReciprocalZ);

                        // Direction and origin are applied only to axes that were actually read.
                        if (version >= 0x20100004)
                        {
                            int dirX = oleStream.ReadIntegerToken();
                            int dirY = oleStream.ReadIntegerToken();
                            int dirZ = oleStream.ReadIntegerToken();
                            double originX = oleStream.ReadR8Token();
                            double originY = oleStream.ReadR8Token();
                            double originZ = oleStream.ReadR8Token();

                            if (this.Items.Contains("X"))
                            {
                                this.items["X"].Direction = dirX;
                                this.items["X"].Origin = originX;
                            }
                            if (this.Items.Contains("Y"))
                            {
                                this.items["Y"].Direction = dirY;
                                this.items["Y"].Origin = originY;
                            }
                            if (this.Items.Contains("Z"))
                            {
                                this.items["Z"].Direction = dirZ;
                                this.items["Z"].Origin = originZ;
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    log.ErrorFormat("Failed to read the scaling items from the OLE stream: {0}", ex);
                }
            }
        }

        /// <summary>
        /// The data gets written to the given OleStream.
        /// </summary>
        /// <param name="oleStream">The OleStream to write to.</param>
        /// <param name="parentStorage">The OleStorage containing the OleStream (used to create substreams).</param>
        /// <returns>The amount of bytes written.</returns>
        /// <exception cref="ArgumentNullException">When storage is null.</exception>
        /// <exception cref="ArgumentException">When storage is a read-only storage.</exception>
        public Int32 WriteToOleStream(OleStream oleStream, OleStorage parentStorage)
        {
            // Always writes the 0x20100002 layout, so reciprocal, direction and origin data are
            // not saved to the binary format.
            return this.WriteToOleStreamV2(oleStream, parentStorage);
        }

        #endregion IOleSerializable Members

        #region IXPersistable Members

        /// <summary>
        /// Loads this object from the given xml storage.
        /// </summary>
        /// <param name="st">The xml storage to read from.</param>
        public void LoadFromXml(IXStorage st)
        {
            // Items are cleared first so a load replaces the collection and does not add to it.
            this.items.Clear();
            st.LoadElementData("Items", this.Items);
            if (st.HasElement("AutoScaling"))
            {
                IXStorage autoScaling = st.GetElement("AutoScaling");
                // A missing or unknown Type falls back to Measured and does not keep the current
                // value.
                this.Type = PropertyConverter.GetEnumFromString<ScalingType>(autoScaling.GetElementValue("Type", string.Empty), ScalingType.Measured);
                // Each default is the current value, so a missing element leaves that property
                // unchanged.
                this.Objective = autoScaling.GetElementValue("Objective", this.objective);
                this.ObjectiveName = autoScaling.GetElementValue("ObjectiveName", this.objectiveName);
                this.OptovarMagnification = autoScaling.GetElementValue("OptovarMagnification", this.optovarMagnification);
                this.Optovar = autoScaling.GetElementValue("Optovar", this.optovar);
                this.Reflector = autoScaling.GetElementValue("Reflector", this.reflector);
                this.ReflectorMagnification = autoScaling.GetElementValue("ReflectorMagnification", this.reflectorMagnification);
                this.CameraName = autoScaling.GetElementValue("CameraName", this.CameraName);
                this.CameraAdapter = autoScaling.GetElementValue("CameraAdapter", this.cameraAdapter);
                this.CameraAdapterMagnification = autoScaling.GetElementValue("CameraAdapterMagnification", this.cameraAdapterMagnification);
                this.CameraPixelDistance = PropertyConverter.GetSizeFromString(autoScaling.GetElementValue("CameraPixelDistance", string.Empty), this.cameraPixelDistance);
                this.CreationDateTime = PropertyConverter.GetDateTimeFromRoundTripFormatString(autoScaling.GetElementValue("CreationDateTime", string.Empty), this.creationDateTime);
                this.Rotation = autoScaling.GetElementValue("Rotation", this.rotation);
            }
        }

        /// <summary>
        /// Saves this object to the given xml storage.
        /// </summary>
        /// <param name="st">The xml storage to write to.</param>
        [SuppressMessage("Microsoft.Globalization", "CA1307", Justification = "CultureInfo is not applicable")]
        [SuppressMessage("Microsoft.Performance", "CA1827:DoNotUseCountOrLengthPropertiesWhereNotNeeded", Justification = "Performance not critical")]
        public void SaveToXml(IXStorage st)
        {
            IXStorage autoScaling = st.OpenElement("AutoScaling");
            autoScaling.SetElementValue("Type", this.type.ToString());
            // Unless a full save is asked for, unset values are left out; on load a missing
            // element keeps the default, so a NaN round-trips as "not set".
            if (st.IsFullSave || !string.IsNullOrEmpty(this.objective))
            {
                autoScaling.SetElementValue("Objective", this.objective);
            }

            if (st.IsFullSave || !string.IsNullOrEmpty(this.optovar))
            {
                autoScaling.SetElementValue("Optovar", this.optovar);
            }

            if (st.IsFullSave || !string.IsNullOrEmpty(this.reflector))
            {
                autoScaling.SetElementValue("Reflector", this.reflector);
            }

            if (st.IsFullSave || !string.IsNullOrEmpty(this.cameraAdapter))
            {
                autoScaling.SetElementValue("CameraAdapter", this.cameraAdapter);
            }

            if (st.IsFullSave || !string.IsNullOrEmpty(this.objectiveName))
            {
                autoScaling.SetElementValue("ObjectiveName", this.objectiveName);
            }

            if (st.IsFullSave || !double.IsNaN(this.optovarMagnification))
            {
                autoScaling.SetElementValue("OptovarMagnification", this.optovarMagnification);
            }

            if (st.IsFullSave || !double.IsNaN(this.reflectorMagnification))
            {
                autoScaling.SetElementValue("ReflectorMagnification", this.reflectorMagnification);
            }

            if (st.IsFullSave || !string.IsNullOrEmpty(this.cameraName))
            {
                autoScaling.SetElementValue("CameraName", this.CameraName);
            }

            if (st.IsFullSave || !double.IsNaN(this.cameraAdapterMagnification))
            {
                autoScaling.SetElementValue("CameraAdapterMagnification", this.cameraAdapterMagnification);
            }

            // A pixel distance of zero is left out, but NaN passes this test and is written.
            if (st.IsFullSave || (this.cameraPixelDistance.Width != 0 && this.cameraPixelDistance.Height != 0))
            {
                autoScaling.SetElementValue("CameraPixelDistance", PropertyConverter.GetInvariantStringFromSize(this.cameraPixelDistance));
            }

            if (st.IsFullSave || this.rotation != 0)
            {
                autoScaling.SetElementValue("Rotation", this.rotation);
            }

            // The date is written with invariant culture in round-trip format, as LoadFromXml
            // parses it; an unparsable value falls back to the current value on read.
            autoScaling.SetElementValue("CreationDateTime", this.creationDateTime.ToString("o", CultureInfo.InvariantCulture));
            st.SaveElementData("Items", this.items);
        }

        #endregion IXPersistable Members

        #region IFreezeEvents Members

        /// <summary>
        /// Freezes fires of events (this can be done not only when initializing).
        /// </summary>
        /// <param name="freeze">Indicates whether to freeze or unfreeze events.</param>
        protected override void FreezeEventsCore(bool freeze)
        {
            base.FreezeEventsCore(freeze);
            // Items are frozen together with the document so that their change events are held as
            // well.
            this.items.FreezeEvents(freeze);
        }

        #endregion IFreezeEvents Members

        #region DocumentBase Members

        /// <summary>
        /// Opens the document with the specified physical file.
        /// </summary>
        /// <param name="fileName">Name of the file.</param>
        /// <param name="readOnly">if set to <c>true</c> the document will be opened in read-only mode.</param>
        /// <param name="loadOnDemand">if set to <c>true</c> the document will be loaded on demand.</param>
        /// <exception cref="ArgumentNullException">Then fileName is null.</exception>
        /// <exception cref="ArgumentException">Then fileName is empty.</exception>
        protected override void OpenCore(string fileName, bool readOnly, bool loadOnDemand)
        {
            // Files with any other extension are silently ignored and leave the document as it is.
            if (fileName.EndsWith(Extension, StringComparison.OrdinalIgnoreCase))
            {
                XPersistableExtensions.LoadFromXmlFile(this, fileName);
            }
        }

        /// <summary>
        /// Stores the document at the specified physical file.
        /// </summary>
        /// <param name="fileName">The file name.</param>
        /// <param name="saveCopy">If <see langword="true"/> the file is not associated with the document.
        /// Otherwise the document gets associated and the original file name will be overwritten.</param>
        /// <exception cref="ArgumentNullException">If fileName is null.</exception>
        /// <exception cref="ArgumentException">If fileName is empty.</exception>
        protected override void SaveCore(string fileName, bool saveCopy)
        {
            XPersistableExtensions.SaveToXmlFile(this, "Scaling", fileName);
        }

        /// <summary>
        /// Updates the unit item if needed.
        /// </summary>
        private void UpdateUnitItem(string dimension, bool isReciprocal)
        {
            if (this.Items.Contains(dimension))
            {
                // Only a reciprocal flag causes a change; a non-reciprocal flag leaves the item as
                // it was read.
                if (isReciprocal)
                {
                    UnitItem newItem = null;

                    // Only distance items can be made reciprocal; other kinds are left unchanged.
                    if (this.Items[dimension] is DistanceUnitItem)
                    {
                        DistanceUnitItem unitItem = this.Items[dimension] as DistanceUnitItem;
                        // A new item is built from the total picometers, so Direction and Origin
                        // are not carried over; the version 4 read sets them afterwards.
                        unitItem = new DistanceUnitItem(unitItem.TotalPicometers, isReciprocal);
                        newItem = unitItem;
                    }
                    else
                    {
                        return;
                    }

                    newItem.Id = dimension;
                    this.items.Remove(dimension);
                    this.items.Add(newItem);
                }
            }
        }

        #endregion DocumentBase Members

        /// <summary>
        /// Writes information to the OLE stream.
        /// </summary>
        /// <param name="oleStream">Stream to write to.</param>
        /// <param name="parentStorage">Parent storage object.</param>
        /// <returns>The number of bytes written to the stream.</returns>
        private Int32 WriteToOleStreamV2(OleStream oleStream, OleStorage parentStorage)
        {
            // The version token must come first; ReadFromOleStream branches on it to decide which
            // trailing fields exist.
            int itemsWritten = oleStream.WriteIntegerToken(0x20100002);
            itemsWritten += this.WriteToOleStreamV2Data(oleStream);
            return itemsWritten;
        }

        /// <summary>
        /// Writes information to the stream.
        /// </summary>
        /// <param name="oleStream">Stream to write to.</param>
        /// <returns>The number of bytes written to the stream.</returns>
        [SuppressMessage("Microsoft.Performance", "CA1502:AvoidExcessiveComplexity", Justification = "Reviewed. Suppression is OK here.")]
        private Int32 WriteToOleStreamV2Data(OleStream oleStream)
        {
            int itemsWritten = oleStream.WriteStringToken("Scaling1");
            itemsWritten += oleStream.WriteIntegerToken(0);
            for (Int32 i = 0; i < 3; i++)
            {
                string name = "";
                switch (i)
                {
                    case 0: name = "X"; break;
                    case 1: name = "Y"; break;
                    case 2: name = "Z"; break;
                }

                // A missing axis is still written, as a pixel with factor 1, so that readers
                // always find exactly three axis blocks.
                var unitItem = Items.Contains(name) ? Items[name] : null;

                if (unitItem is DistanceUnitItem)
                {
                    DistanceUnitItem unitItemX = unitItem as DistanceUnitItem;

                    // All distance items are internally converted so that they encode micrometers.
                    itemsWritten += oleStream.WriteDoubleToken(unitItemX.TotalMicrometers);
                    // A distance is always stored as micrometers whatever its display unit; for
                    // example 2.5 µm is written as 2.5 with the Micrometer code.
                    itemsWritten += oleStream.WriteIntegerToken((int)ZiplScalingType.Micrometer);
                }
                else if (unitItem is TimeSpanUnitItem)
                {
                    // All time span items are internally converted so that they encode seconds.
                    TimeSpanUnitItem unitItemX = unitItem as TimeSpanUnitItem;
                    itemsWritten += oleStream.WriteDoubleToken(unitItemX.TotalSeconds);
                    // A time span is stored as seconds with the Second code. On read that code has
                    // no case of its own in UnitItemFromZiScaling.
                    itemsWritten += oleStream.WriteIntegerToken((int)ZiplScalingType.Second);
                }
                else if (unitItem is PixelUnitItem)
                {
                    itemsWritten += oleStream.WriteDoubleToken(1.0);
                    itemsWritten += oleStream.WriteIntegerToken((int)ZiplScalingType.Pixel);
                }
                else
                {
                    itemsWritten += oleStream.WriteDoubleToken(1.0);
                    itemsWritten += oleStream.WriteIntegerToken((int)ZiplScalingType.Pixel);
                }

                // These three filler tokens keep the axis block the length the reader skips.
                itemsWritten += oleStream.WriteEmptyToken();
                itemsWritten += oleStream.WriteDoubleToken(0.0);
                itemsWritten += oleStream.WriteDoubleToken(1.0);
            }

            // Sixteen placeholder doubles match the sixteen that the reader consumes.
            for (Int32 i = 0; i < 16; i++)
            {
                itemsWritten += oleStream.WriteDoubleToken(0.0);
            }

            return itemsWritten;
        }

        /// <summary>
        /// Writes information about 3 new unit items to the stream.
        /// </summary>
        /// <param name="oleStream">Stream to write to.</param>
        /// <returns>The number of bytes written to the stream.</returns>
        [SuppressMessage("Microsoft.Performance", "CA1502:AvoidExcessiveComplexity", Justification = "Reviewed. Suppression is OK here.")]
        private Int32 WriteToOleStreamV4Data(OleStream oleStream)
        {
            // The extra fields are written after the version 2 body; ReadFromOleStream reads them
            // in the same order: three flags, three directions, three origins.
            int itemsWritten = this.WriteToOleStreamV2Data(oleStream);

            int[] isReciprocal = new Int32[3];
            int[] direction = new Int32[3];
            double[] origin = new Double[3];

            for (Int32 i = 0; i < 3; i++)
            {
                string name = "";
                switch (i)
                {
                    case 0: name = "X"; break;
                    case 1: name = "Y"; break;
                    case 2: name = "Z"; break;
                }

                var unitItem = Items.Contains(name) ? Items[name] : null;
                
                if (unitItem is DistanceUnitItem)
                {
                    DistanceUnitItem unitItemX = unitItem as DistanceUnitItem;
                    isReciprocal[i] = unitItemX.IsReciprocal ? 1 : 0;
                    direction[i] = unitItemX.Direction;
                    origin[i] = unitItemX.Origin;
                }
                else if (unitItem is TimeSpanUnitItem)
                {
                    TimeSpanUnitItem unitItemX = unitItem as TimeSpanUnitItem;
                    isReciprocal[i] = unitItemX.IsReciprocal ? 1 : 0;
                    direction[i] = unitItemX.Direction;
                    origin[i] = unitItemX.Origin;
                }
                else if (unitItem is PixelUnitItem)
                {
                    PixelUnitItem unitItemX = unitItem as PixelUnitItem;
                    isReciprocal[i] = unitItemX.IsReciprocal ? 1 : 0;
                    direction[i] = unitItemX.Direction;
                    origin[i] = unitItemX.Origin;
                }
            }

            itemsWritten += oleStream.WriteIntegerToken(isReciprocal[0]);
            itemsWritten += oleStream.WriteIntegerToken(isReciprocal[1]);
            itemsWritten += oleStream.WriteIntegerToken(isReciprocal[2]);
            itemsWritten += oleStream.WriteIntegerToken(direction[0]);
            itemsWritten += oleStream.WriteIntegerToken(direction[1]);
            itemsWritten += oleStream.WriteIntegerToken(direction[2]);
            itemsWritten += oleStream.WriteDoubleToken(origin[0]);
            itemsWritten += oleStream.WriteDoubleToken(origin[1]);
            itemsWritten += oleStream.WriteDoubleToken(origin[2]);

            return itemsWritten;
        }
    }
}
