/*
 * Drives the pixel-size calibration dialog. It tracks the wizard's line graphics in the overlay's
 * active layer and turns the measured pixel length and the user's real length into a size per
 * pixel. It compares that size with the theoretical value and saves it as a measured scaling. The
 * overlay's PropertyChanged notifications arrive in OnOverlayPropertyChanged, which recounts the
 * lines that have Use set, builds the perpendicular in two-line mode and, when enabled, snaps line
 * ends to features found in a grey-value profile. Changes to a line's geometry feed
 * ActiveScalingPixel, whose notifications make the view reread the text and warning properties.
 * Initialize must run first because it creates the working scaling and resets Use; Closing removes
 * the wizard's lines, and SaveScaling writes the result and raises Close.
 */
using Zenlelio.Micro;
using System;
using System.ComponentModel;
using System.Globalization;
using System.Windows;
using System.Windows.Input;
using Zenlelio.Micro.Application;
using Zenlelio.Micro.ViewModels;
using Zenlelio.Micro.Document;
using Zenlelio.Micro.Graphics;
using System.Collections.Generic;

namespace CyriTix.ViewModels
{
    /// <summary>
    /// Many setters below assign a field and then raise notifications for the computed properties
    /// that depend on it. A new dependent property therefore has to be added to each setter that
    /// affects it.
    /// </summary>
    public class ScalingWizard : BindableObject
    {
        /// <summary>
        /// Offset in image pixels used for all sampling rectangles: half the side of the square
        /// around each line end, and the margin added before the start and past the end of the
        /// whole line. With 20, each end square is 40 by 40.
        /// </summary>
        private const double autoWidth = 20;
        private const double autoLength = 20;
        /// <summary>
        /// An empty string means the name is acceptable. ScalingNameHasNoError compares against
        /// string.Empty exactly, so a null value makes both error flags false.
        /// </summary>
        private string scalingNameToolTip = string.Empty;
        /// <summary>
        /// Holds the last warning text computed by the ScalingWarningText getter, which overwrites
        /// it on every read.
        /// </summary>
        private string scalingWarningText = string.Empty;
        /// <summary>
        /// True when the lines required by the current shape category are present: one line in
        /// single mode, or three in parallel mode (the two drawn lines plus the computed
        /// perpendicular).
        /// </summary>
        private bool overlayExist;
        /// <summary>
        /// Number of LineGraphics in the active layer that have Use set. It is recounted on every
        /// collection add or remove event and decides OverlayExist and the steps taken in parallel
        /// mode.
        /// </summary>
        private int lineCount;
        /// <summary>
        /// Flips on every NewGraphicElementDrawn notification. Automatic detection runs only on the
        /// notifications that find it true.
        /// </summary>
        private bool isOverlayLineDrawing;
        /// <summary>
        /// Measured line length in image pixels, taken either from a line's geometry or from the
        /// computed perpendicular.
        /// </summary>
        private double activeScalingValuePixel;
        private ScalingMeasuredUnit activeScalingValueUnit;
        /// <summary>
        /// Real length the user assigns to the measured line, in activeScalingValueUnit; Initialize
        /// sets it to 100.
        /// </summary>
        private double activeScalingValueCorrespond;
        /// <summary>
        /// Real size per pixel. It is refreshed only inside the ActiveScalingValueText getter, so
        /// SaveScaling and the warning see the value from the last time that text was read.
        /// </summary>
        private double activeScalingValue;
        private string scalingName;
        private bool overwriteScaling;
        /// <summary>
        /// Working scaling created by Clone in Initialize. SaveScaling writes its X and Y entries
        /// and passes it to ScalingManager.
        /// </summary>
        private Scaling scaling;
        private ShapeCategories shapeCategory;
        private bool isAutomaticLineDetection;
        /// <summary>
        /// Half-width, in profile samples, of the derivative filter and of the window used by
        /// Valid. It is 5 until Analyse replaces it from the measured run widths.
        /// </summary>
        private int autoWindowsize = 5;
        /// <summary>
        /// Smallest peak or valley height, in grey levels, that Valid accepts. Analyse sets it to a
        /// twelfth of the profile's range.
        /// </summary>
        private double autoThreshold = 50;
        /// <summary>
        /// Direction of the line being snapped, in radians from 0 up to 2π. DetectAutomaticLine
        /// sets it before building any sampling rectangle, and InitializeRetangle,
        /// InitializeRetangleAroundLine and FindEdgePoints all rotate by it.
        /// </summary>
        private double angleX;

        /// <summary>
        /// Single mode needs one drawn line. Parallel mode needs two drawn lines, after which
        /// CalculateParallelLineGraphics adds a third, perpendicular line.
        /// </summary>
        public enum ShapeCategories
        {
            SingleLineGraphics,
            ParallelLineGraphics
        }

        public static MetadataListItemCollection MeasuredUnits
        {
            // Builds a new list from the ScalingMeasuredUnit enum on every read.
            get { return MetadataListItemCollection.ForEnum(typeof(ScalingMeasuredUnit)); }
        }

        public string ActiveScalingValuePixel
        {
            // Rounds to whole pixels for display, so 249.6 shows as 250 px; the computations use
            // the unrounded field.
            get { return string.Format(CultureInfo.CurrentUICulture, "{0:0}", this.activeScalingValuePixel) + " px"; }
        }

        public double ActiveScalingPixel
        {
            get
            {
                return this.activeScalingValuePixel;
            }

            set
            {
                // ActiveScalingValueText is raised before ScalingWarningText. Only the text getter
                // refreshes activeScalingValue, and the warning getter reads that field.
                this.activeScalingValuePixel = value;
                this.OnPropertyChanged("ActiveScalingValueText");
                this.OnPropertyChanged("ActiveScalingValuePixel");
                this.OnPropertyChanged("ScalingWarningText");
                this.OnPropertyChanged("ScalingWarning");
            }
        }

        public ScalingMeasuredUnit ActiveScalingValueUnit
        {
            get
            {
                return this.activeScalingValueUnit;
            }

            set
            {
                // The unit changes both the step size and the text. ScalingWarning is raised
                // instead of ScalingWarningText, but its getter recomputes the warning text
                // anyway.
                this.activeScalingValueUnit = value;
                this.OnPropertyChanged("ActiveScalingValueCorrespondSmallChanged");
                this.OnPropertyChanged("ActiveScalingValue");
                this.OnPropertyChanged("ActiveScalingValueText");
                this.OnPropertyChanged("ActiveScalingValueUnit");
                this.OnPropertyChanged("ScalingWarning");
            }
        }

        public double ActiveScalingValueCorrespond
        {
            get
            {
                return this.activeScalingValueCorrespond;
            }

            set
            {
                this.activeScalingValueCorrespond = value;
                this.OnPropertyChanged("ActiveScalingValueText");
                this.OnPropertyChanged("ActiveScalingValueCorrespond");
                this.OnPropertyChanged("ScalingWarning");
            }
        }

        public double ActiveScalingValueCorrespondSmallChanged
        {
            get
            {
                // Step for the real-length value in the current unit. The default branch gives 0.1
                // for any enum value not listed.
                double smallChangedValue = 1.0;

                switch (this.ActiveScalingValueUnit)
                {
                    case ScalingMeasuredUnit.Meters:
                        smallChangedValue = 0.001;
                        break;

                    case ScalingMeasuredUnit.Micrometers:
                        smallChangedValue = 1.0;
                        break;

                    case ScalingMeasuredUnit.Millimeters:
                        smallChangedValue = 0.1;
                        break;

                    case ScalingMeasuredUnit.Centimeters:
                        smallChangedValue = 0.01;
                        break;

                    case ScalingMeasuredUnit.Nanometers:
                        smallChangedValue = 1.0;
                        break;

                    case ScalingMeasuredUnit.Inches:
                        smallChangedValue = 0.0001;
                        break;

                    case ScalingMeasuredUnit.Mils:
                        smallChangedValue = 0.001;
                        break;

                    default:
                        smallChangedValue = 0.1;
                        break;
                }

                return smallChangedValue;
            }
        }

        public string ActiveScalingValueText
        {
            get
            {
                // Divides real length by pixel length: 100 µm over 250 px gives 0.4. Because these
                // are doubles, a pixel length of 0 gives infinity, or NaN for 0/0, rather than an
                // exception.
                this.activeScalingValue = this.activeScalingValueCorrespond / this.activeScalingValuePixel;

                // {0:0.###} keeps up to three decimals in the current UI culture, so 0.4 prints as
                // 0.4 and 0.12345 as 0.123.
                return string.Format(CultureInfo.CurrentUICulture, "{0:0.###}", this.activeScalingValue) + " " + this.activeScalingValueUnit.ToLocalizedString() + "/Pixel";
            }
        }

        public double ActiveScalingValue
        {
            // Returns the cached field without recomputing it.
            get { return this.activeScalingValue; }
        }

        public string ScalingName
        {
            get { return this.scalingName; }
            // Raises no notification; Initialize raises ScalingName itself after assigning it.
            set { this.scalingName = value; }
        }

        /// <summary>
        /// Raised only at the end of SaveScaling, after the save call has returned.
        /// </summary>
        public event EventHandler Close;

        public string ScalingNameToolTip
        {
            get { return this.scalingNameToolTip; }
            set
            {
                // Both error flags are derived from the tooltip, so they are raised together with
                // it.
                this.scalingNameToolTip = value;
                this.OnPropertyChanged("ScalingNameToolTip");
                this.OnPropertyChanged("ScalingNameHasError");
                this.OnPropertyChanged("ScalingNameHasNoError");
            }
        }

        public bool OverlayExist
        {
            get
            {
                return this.overlayExist;
            }

            set
            {
                // Overlay presence feeds the enable flags, the name error flags and the warning,
                // so all of them are raised here.
                this.overlayExist = value;
                this.OnPropertyChanged("OverlayExist");
                this.OnPropertyChanged("NoScalingOverlayExist");
                this.OnPropertyChanged("ParallelLineGraphicsEnable");
                this.OnPropertyChanged("SingleLineGraphicsEnable");
                this.OnPropertyChanged("ScalingNameHasError");
                this.OnPropertyChanged("ScalingNameHasNoError");
                this.OnPropertyChanged("ScalingWarning");
            }
        }

        public int LineCount
        {
            get
            {
                return this.lineCount;
            }

            set
            {
                // Raises no notification; OnOverlayPropertyChanged writes the field directly.
                this.lineCount = value;
            }
        }

        public ShapeCategories ShapeCategory
        {
            get
            {
                return this.shapeCategory;
            }

            set
            {
                // The category is stored before the check below reads ShapeCategory. With one
                // counted line in single mode, the overlay counts as complete and the
                // SetModeSelect command is run. Every other combination, including parallel mode
                // at any count, clears OverlayExist until a collection event recounts the lines.
                this.shapeCategory = value;

                if (this.lineCount == 1 && this.ShapeCategory == ShapeCategories.SingleLineGraphics)
                {
                    this.OverlayExist = true; // set basic modus select graphics
                    // The command is looked up by name on each call and executed with this view
                    // model as its parameter.
                    RoutedCommand cmd = ApplicationCommandManager.Instance.OpenRoutedCommand("SetModeSelect");
                    cmd.Execute(this, null);
                }
                else
                {
                    this.OverlayExist = false;
                }

                this.OnPropertyChanged("ShapeCategory");
                this.OnPropertyChanged("ParallelLineGraphicsEnable");
                this.OnPropertyChanged("SingleLineGraphicsEnable");
            }
        }

        public bool NoScalingOverlayExist
        {
            get
            {
                return !this.overlayExist;
            }
        }

        public bool SingleLineGraphicsEnable
        {
            get
            {
                return !this.overlayExist;
            }
        }

        public bool ParallelLineGraphicsEnable
        {
            get
            {
                // False only when parallel mode is active and the overlay is complete. In single
                // mode it stays true even after a line is drawn, unlike SingleLineGraphicsEnable.
                bool isParallelCategorieEnable = false;

                if (this.ShapeCategory == ShapeCategories.SingleLineGraphics)
                {
                    isParallelCategorieEnable = true;
                }
                else if (!this.overlayExist)
                {
                    isParallelCategorieEnable = true;
                }

                return isParallelCategorieEnable;
            }
        }

        public bool OverwriteScaling
        {
            get
            {
                return this.overwriteScaling;
            }

            set
            {
                this.overwriteScaling = value;
            }
        }

        public bool ScalingNameHasError
        {
            get
            {
                // Both error flags are false while no overlay exists. Once one exists, a non-empty
                // tooltip means an error.
                return (this.overlayExist && !string.IsNullOrEmpty(this.ScalingNameToolTip));
            }
        }

        public bool ScalingNameHasNoError
        {
            get
            {
                // Compares with string.Empty exactly, so a null tooltip makes this flag and
                // ScalingNameHasError both false.
                return (this.overlayExist && this.ScalingNameToolTip == string.Empty);
            }
        }

        public string ScalingWarningText
        {
            get
            {
                // Computed only when the overlay is complete and the hardware needed for the
                // theoretical value is configured; otherwise the text is empty. The theoretical
                // value is written into the result of Clone, not into this.scaling, and only its X
                // entry is read.
                if (this.OverlayExist && ScalingManager.Instance.IsRequiredHardwareConfigured)
                {
                    var calculateScaling = this.scaling.Clone();
                    ScalingManager.Instance.CalculateTheoreticalScalingValue(calculateScaling);

                    double differenceInterpolatedPixelSize;
                    string theoreticalValue;

                    // Each branch reads the theoretical pixel size in the active unit and
                    // expresses the measured size as a percentage of it: 100 / theoretical ×
                    // measured. For example, a theoretical 0.5 µm/Pixel and a measured 0.4
                    // µm/Pixel give 80. Units not listed are compared in meters.
                    switch (this.activeScalingValueUnit)
                    {
                        case ScalingMeasuredUnit.Meters:
                            differenceInterpolatedPixelSize = 100 / ((DistanceUnitItem)calculateScaling[ImageDimension.X]).TotalMeters * this.activeScalingValue;
                            theoreticalValue = string.Format(CultureInfo.CurrentUICulture, "{0:0.###}", ((DistanceUnitItem)calculateScaling[ImageDimension.X]).TotalMeters) + " " + this.activeScalingValueUnit.ToLocalizedString() + "/Pixel";
                            break;
                        case ScalingMeasuredUnit.Centimeters:
                            differenceInterpolatedPixelSize = 100 / ((DistanceUnitItem)calculateScaling[ImageDimension.X]).TotalCentimeters * this.activeScalingValue;
                            theoreticalValue = string.Format(CultureInfo.CurrentUICulture, "{0:0.###}", ((DistanceUnitItem)calculateScaling[ImageDimension.X]).TotalCentimeters) + " " + this.activeScalingValueUnit.ToLocalizedString() + "/Pixel";
                            break;
                        case ScalingMeasuredUnit.Millimeters:
                            differenceInterpolatedPixelSize = 100 / ((DistanceUnitItem)calculateScaling[ImageDimension.X]).TotalMillimeters * this.activeScalingValue;
                            theoreticalValue = string.Format(CultureInfo.CurrentUICulture, "{0:0.###}", ((DistanceUnitItem)calculateScaling[ImageDimension.X]).TotalMillimeters) + " " + this.activeScalingValueUnit.ToLocalizedString() + "/Pixel";
                            break;
                        case ScalingMeasuredUnit.Micrometers:
                            differenceInterpolatedPixelSize = 100 / ((DistanceUnitItem)calculateScaling[ImageDimension.X]).TotalMicrometers * this.activeScalingValue;
                            theoreticalValue = string.Format(CultureInfo.CurrentUICulture, "{0:0.###}", ((DistanceUnitItem)calculateScaling[ImageDimension.X]).TotalMicrometers) + " " + this.activeScalingValueUnit.ToLocalizedString() + "/Pixel";
                            break;
                        case ScalingMeasuredUnit.Nanometers:
                            differenceInterpolatedPixelSize = 100 / ((DistanceUnitItem)calculateScaling[ImageDimension.X]).TotalNanometers * this.activeScalingValue;
                            theoreticalValue = string.Format(CultureInfo.CurrentUICulture, "{0:0.###}", ((DistanceUnitItem)calculateScaling[ImageDimension.X]).TotalNanometers) + " " + this.activeScalingValueUnit.ToLocalizedString() + "/Pixel";
                            break;
                        case ScalingMeasuredUnit.Inches:
                            differenceInterpolatedPixelSize = 100 / ((DistanceUnitItem)calculateScaling[ImageDimension.X]).TotalInches * this.activeScalingValue;
                            theoreticalValue = string.Format(CultureInfo.CurrentUICulture, "{0:0.###}", ((DistanceUnitItem)calculateScaling[ImageDimension.X]).TotalInches) + " " + this.activeScalingValueUnit.ToLocalizedString() + "/Pixel";
                            break;
                        case ScalingMeasuredUnit.Mils:
                            differenceInterpolatedPixelSize = 100 / ((DistanceUnitItem)calculateScaling[ImageDimension.X]).TotalMils * this.activeScalingValue;
                            theoreticalValue = string.Format(CultureInfo.CurrentUICulture, "{0:0.###}", ((DistanceUnitItem)calculateScaling[ImageDimension.X]).TotalMils) + " " + this.activeScalingValueUnit.ToLocalizedString() + "/Pixel";
                            break;
                        default:
                            differenceInterpolatedPixelSize = 100 / ((DistanceUnitItem)calculateScaling[ImageDimension.X]).TotalMeters * this.activeScalingValue;
                            theoreticalValue = string.Format(CultureInfo.CurrentUICulture, "{0:0.###}", ((DistanceUnitItem)calculateScaling[ImageDimension.X]).TotalMeters) + " " + this.activeScalingValueUnit.ToLocalizedString() + "/Pixel";
                            break;
                    }

                    // Accepts 85 to 115 inclusive. The 80 from the example lies outside this range
                    // and produces the warning, while 90 gives an empty string. Either result is
                    // stored in scalingWarningText.
                    if (differenceInterpolatedPixelSize < 85.0 || differenceInterpolatedPixelSize > 115.0)
                    {
                        this.scalingWarningText = Localizer.Instance.GetStringFormat("ScalingWizard_WarningText", "The theoretical pixel size is {0} . The difference between interactive measured and theoretical pixel size is higher than +/- 15%.", theoreticalValue);
                    }
                    else
                    {
                        this.scalingWarningText = string.Empty;
                    }
                }
                else
                {
                    this.scalingWarningText = string.Empty;
                }

                return this.scalingWarningText;
            }

            set
            {
                // The getter replaces the assigned text the next time it runs, so a value set here
                // lasts only until then.
                this.scalingWarningText = value;
                this.OnPropertyChanged("ScalingWarning");
            }
        }

        public bool ScalingWarning
        {
            get
            {
                // Reads ScalingWarningText, so every evaluation of this flag recomputes the
                // theoretical value.
                return this.OverlayExist && !string.IsNullOrEmpty(this.ScalingWarningText);
            }
        }

        public bool IsAutomaticLineDetection
        {
            get
            {
                return this.isAutomaticLineDetection;
            }

            set
            {
                // Read when a NewGraphicElementDrawn notification triggers detection; no
                // notification is raised.
                this.isAutomaticLineDetection = value;
            }
        }

        /// <summary>
        /// Creates this.scaling, which the warning getter and SaveScaling dereference, so this must
        /// run before either is used. Optics fields are filled from the image's hardware settings
        /// only where the cloned scaling leaves them null, so values already in the scaling take
        /// precedence over metadata.
        /// </summary>
        public void Initialize(Scaling scaling, object data, LayersViewModel overlay)
        {
            // must be cloned because the scaling wizard should not modify scaling property of ImageDocument
            this.scaling = scaling.Clone();
            // The working copy is marked as measured before any hardware values are added.
            this.scaling.Type = ScalingType.Measured;

            //units
            this.activeScalingValueUnit = ScalingMeasuredUnit.Micrometers;
            // The known length starts at 100 µm.
            this.activeScalingValueCorrespond = 100;

            var imageAccessor = data as ImageAccessor;
            // Without an ImageAccessor, or without image information, the hardware lookup is
            // skipped and the optics fields stay as they were cloned.
            if (imageAccessor != null && imageAccessor.Metadata.Information.HasImage)
            {
                //system Metadata
                Zenlelio.Micro.IXStorage imageMetadata = imageAccessor.Metadata.Information.Image.Storage;
 
                var systemMetadata = imageAccessor.Metadata.HardwareSettingStorage;
                // A null hardware settings storage skips all four lookups below.
                if (systemMetadata != null)
                {
                    //ObjectivChanger
                    if (this.scaling.Objective == null)
                    {
                        var objectivChanger = systemMetadata.GetElement("ObjectiveChanger");
                        if (objectivChanger != null)
                        {
                            var changerElements = objectivChanger.GetElement("ChangerElements");
                            int changerPosition = objectivChanger.GetElementValue("Position", 0);
                            if (changerElements != null && changerElements.HasElements)
                            {
                                var changingelements = changerElements.GetElements(null);
                                Zenlelio.Micro.IXStorage changingelementStorage = null;
                                // Position 0 with exactly one element selects that element. A
                                // positive Position counts from 1, so Position 3 with four
                                // elements selects index 2. Position 0 with several elements, or a
                                // Position larger than the element count, selects nothing.
                                if (changingelements.Length == 1 && changerPosition == 0)
                                {
                                    changingelementStorage = changingelements[0];
                                }
                                else if (changerPosition > 0 && changingelements.Length >= changerPosition)
                                {
                                    changingelementStorage = changingelements[changerPosition - 1];
                                }

                                if (changingelementStorage != null)
                                {
                                    // GetAttributeValue receives the current value as its default,
                                    // so a missing attribute leaves the field unchanged.
                                    this.scaling.Objective = changingelementStorage.GetAttributeValue("UniqueName", this.scaling.Objective);
                                    this.scaling.ObjectiveName = changingelementStorage.GetAttributeValue("Name", this.scaling.ObjectiveName);
                                }
                            }
                        }
                    }

                    //OptovarChanger
                    if (this.scaling.Optovar == null)
                    {
                        // A Zoom element takes precedence over an optovar changer. When present,
                        // Optovar is taken from its UniqueName element, with the literal Zoom as
                        // default, and no magnification is read.
                        var zoom = systemMetadata.GetElement("Zoom");
                        if (zoom != null)
                        {
                            this.scaling.Optovar = zoom.GetElementValue("UniqueName", "Zoom");
                        }
                        else
                        {
                            var opoovarChanger = systemMetadata.GetElement("OptovarChanger");
                            if (opoovarChanger != null)
                            {
                                // Uses the same position rule as the objective changer, and copies
                                // the magnification as well.
                                var changerElements = opoovarChanger.GetElement("ChangerElements");
                                int changerPosition = opoovarChanger.GetElementValue("Position", 0);
                                if (changerElements != null && changerElements.HasElements)
                                {
                                    var changingelements = changerElements.GetElements(null);
                                    Zenlelio.Micro.IXStorage changingelementStorage = null;
                                    if (changingelements.Length == 1 && changerPosition == 0)
                                    {
                                        changingelementStorage = changingelements[0];
                                    }
                                    else if (changerPosition > 0 && changingelements.Length >= changerPosition)
                                    {
                                        changingelementStorage = changingelements[changerPosition - 1];
                                    }

                                    if (changingelementStorage != null)
                                    {
                                        this.scaling.Optovar = changingelementStorage.GetAttributeValue("UniqueName", this.scaling.Optovar);
                                        this.scaling.OptovarMagnification = changingelementStorage.GetAttributeValue("Magnification", this.scaling.OptovarMagnification);
                                    }
                                }
                            }
                        }
                    }

                    //ReflectorChanger
                    if (this.scaling.Reflector == null)
                    {
                        var reflectorChanger = systemMetadata.GetElement("ReflectorChanger");
                        if (reflectorChanger != null)
                        {
                            // Uses the same position rule as the objective changer; the
                            // magnification and the unique name are copied.
                            var changerElements = reflectorChanger.GetElement("ChangerElements");
                            int changerPosition = reflectorChanger.GetElementValue("Position", 0);
                            if (changerElements != null && changerElements.HasElements)
                            {
                                var changingelements = changerElements.GetElements(null);
                                Zenlelio.Micro.IXStorage changingelementStorage = null;
                                if (changingelements.Length == 1 && changerPosition == 0)
                                {
                                    changingelementStorage = changingelements[0];
                                }
                                else if (changerPosition > 0 && changingelements.Length >= changerPosition)
                                {
                                    changingelementStorage = changingelements[changerPosition - 1];
                                }

                                if (changingelementStorage != null)
                                {
                                    this.scaling.ReflectorMagnification = changingelementStorage.GetAttributeValue("Magnification", this.scaling.ReflectorMagnification);
                                    this.scaling.Reflector = changingelementStorage.GetAttributeValue("UniqueName", this.scaling.Reflector);
                                }
                            }
                        }
                    }

                    // Camera Adapter
                    if (this.scaling.CameraAdapter == null)
                    {
                        // The camera adapter is a single element rather than a changer, so its
                        // attributes are read directly.
                        var cameraAdapter = systemMetadata.GetElement("CameraAdapter");

                        if (cameraAdapter != null)
                        {
                            this.scaling.CameraAdapterMagnification = cameraAdapter.GetAttributeValue("Magnification", this.scaling.CameraAdapterMagnification);
                            this.scaling.CameraAdapter = cameraAdapter.GetAttributeValue("UniqueName", this.scaling.CameraAdapter);
                        }
                    }
                }
            }

            this.ScalingName = this.GetScalingNameAndSetScalingProperties(data as ImageDocument);
            // The name is cleared right after being assigned, so the dialog starts with an empty
            // name and the prompt tooltip below. Once an overlay exists, that tooltip makes
            // ScalingNameHasError true.
            this.ScalingName = string.Empty;
            // Assigned to the field without a notification; the notifications at the end of the
            // method cover it.
            this.scalingNameToolTip = Localizer.Instance.GetStringFormat("ScalingWizard_NameToolTip", "Type a file name for the new interactive scaling");

            //Fix for #2923  "Use" Property must reset from last scaling operation
            foreach (GraphicElement graphic in overlay.ActiveLayer.Elements)
            {
                // Clearing Use on every element keeps pre-existing graphics out of the line
                // counts, which only count LineGraphics with Use set. Closing sets Use back to
                // true on whatever remains.
                graphic.Use = false;
            }

            // lineCount is reset first so the ShapeCategory setter sees zero and clears
            // OverlayExist. That setter also raises the category and enable flags.
            this.lineCount = 0;
            this.ShapeCategory = ShapeCategories.SingleLineGraphics;

            // The unit, length, step, name and error values were assigned to fields directly
            // above, so their notifications are raised here.
            this.OnPropertyChanged("ActiveScalingValueUnit");
            this.OnPropertyChanged("ActiveScalingValueCorrespond");
            this.OnPropertyChanged("ActiveScalingValueCorrespondSmallChanged");
            this.OnPropertyChanged("ScalingName");
            this.OnPropertyChanged("ScalingNameHasError");
            this.OnPropertyChanged("ScalingNameHasNoError");
        }

        /// <summary>
        /// Removes every LineGraphics still marked Use, which includes the wizard's lines and any
        /// computed perpendicular, and detaches the geometry handler from each. Candidates are
        /// collected first and removed in a second loop because the first loop indexes the live
        /// collection. Only elements whose exact type is LineGraphics match, so derived types are
        /// left in place.
        /// </summary>
        public void Closing(LayersViewModel overlay)
        {
            //clear graphicscollection by use property false
            //fix for #2769
            GraphicElementCollection useGraphics = new GraphicElementCollection();
            for (int i = 0; i < overlay.ActiveLayer.Elements.Count; i++)
            {
                if (overlay.ActiveLayer.Elements[i].GetType() == typeof(LineGraphics))
                {
                    var tempGraphic = overlay.ActiveLayer.Elements[i] as LineGraphics;
                    if (tempGraphic.Use)
                    {
                        // Unsubscribing before removal stops a removed line from updating
                        // ActiveScalingPixel.
                        tempGraphic.PropertyChanged -= this.OnLastMeasureGraphicsPropertyChanged;
                        useGraphics.Add(tempGraphic);
                    }
                }
            }

            foreach (GraphicElement graphic in useGraphics)
            {
                overlay.ActiveLayer.Elements.Remove(graphic);
            }

            //set graphics use values to true again
            foreach (GraphicElement graphic in overlay.ActiveLayer.Elements)
            {
                // Every remaining element gets Use true. This undoes Initialize, and elements that
                // had Use false before the wizard opened also end up true.
                graphic.Use = true;
            }
        }

        /// <summary>
        /// Converts the size per pixel into meters per pixel and stores the same value for X and Y,
        /// so pixels are saved as square. It uses the cached activeScalingValue, which is current
        /// only if ActiveScalingValueText was read after the last change to the length or the pixel
        /// count.
        /// </summary>
        public void SaveScaling()
        {
            // The tooltip field is cleared without a notification.
            this.scalingNameToolTip = string.Empty;

            // An alias, not a copy: the X and Y values below are written into the working scaling
            // itself.
            Scaling scaling = this.scaling;

            double distanceUnit = 0.0;
            string unitformat = "µm";
            // For example, 0.4 µm/Pixel becomes 0.4 × 1e-6 = 4e-7, and 0.001 in/Pixel becomes
            // 0.001 × 25.4 × 0.001 = 2.54e-5. A unit outside this switch leaves distanceUnit at 0
            // with the µm format.
            switch (this.ActiveScalingValueUnit)
            {
                case ScalingMeasuredUnit.Meters:
                    distanceUnit = this.activeScalingValue;
                    unitformat = "m";
                    break;

                case ScalingMeasuredUnit.Centimeters:
                    distanceUnit = this.activeScalingValue * 0.01;
                    unitformat = "µm";
                    break;

                case ScalingMeasuredUnit.Millimeters:
                    distanceUnit = this.activeScalingValue * 0.001;
                    unitformat = "mm";
                    break;
                case ScalingMeasuredUnit.Micrometers:
                    distanceUnit = this.activeScalingValue * 1e-6;
                    unitformat = "µm";
                    break;

                case ScalingMeasuredUnit.Nanometers:
                    distanceUnit = this.activeScalingValue * 1e-9;
                    unitformat = "nm";
                    break;

                case ScalingMeasuredUnit.Inches:
                    distanceUnit = this.activeScalingValue * 25.4 * 0.001;
                    unitformat = "in";
                    break;

                case ScalingMeasuredUnit.Mils:
                    distanceUnit = this.activeScalingValue * 25.4 * 0.000001;
                    unitformat = "mil";
                    break;
            }

            scaling[ImageDimension.X] = new DistanceUnitItem(distanceUnit) { DefaultUnitFormat = unitformat };
            scaling[ImageDimension.Y] = new DistanceUnitItem(distanceUnit) { DefaultUnitFormat = unitformat };

            // The overwrite flag is passed through unchanged. Close is raised only after this call
            // returns, so an exception thrown here leaves Close unraised.
            ScalingManager.Instance.SaveScaling(scaling, this.ScalingName, string.Empty, this.overwriteScaling);

            if (this.Close != null)
            {
                this.Close(this, EventArgs.Empty);
            }
        }

        public void OnOverlayPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // The cast throws for a sender of any other type; the null check covers only a null
            // sender.
            var overlay = (LayersViewModel)sender;
            if (overlay == null)
            {
                return;
            }

            switch (e.PropertyName)
            {
                case "Delete":
                    // if more then 2 graphics of the spezific type was created, delete one.
                    // #3026 delete linegraphic which has use property = false 
                    int overLayCount = 0;
                    // Counts LineGraphics with Use set and remembers the index of the last one.
                    // When exactly two exist, that last one is removed; for example, wizard lines
                    // at indices 1 and 4 cause index 4 to be removed.
                    int graphicIndex = 0; 
                    for (int i = 0; i < overlay.ActiveLayer.Elements.Count; i++)
                    {
                        if (overlay.ActiveLayer.Elements[i].GetType() == typeof(LineGraphics))
                        {
                            if (overlay.ActiveLayer.Elements[i].Use)
                            {
                                graphicIndex = i;
                                overLayCount++;
                            }
                        }
                    }

                    if (overLayCount == 2)
                    {
                        overlay.ActiveLayer.Elements.RemoveAt(graphicIndex);
                    }

                    break;

                case "NewGraphicElementDrawn":

                    // detect if the graphics are drawn with edit mode or drag & drop
                    if (this.isOverlayLineDrawing)
                    {
                        this.isOverlayLineDrawing = false;
                        if (this.IsAutomaticLineDetection)
                        {
                            this.DetectAutomaticLine(overlay.View.CurrentImageAccessor, overlay);
                        }
                    }
                    else
                    {
                        this.isOverlayLineDrawing = true;
                    }

                    break;

                case "ElementsCollectionAdd":
                    // Recounts from scratch. Each counted line gets its measurement display and
                    // rotation turned off and the geometry handler attached. Every add event
                    // attaches the handler again to each counted line, including lines already
                    // counted in earlier events.
                    this.lineCount = 0;
                    foreach (var graphic in overlay.ActiveLayer.Elements)
                    {
                        if (graphic.GetType() == typeof(LineGraphics))
                        {
                            LineGraphics linegraphics = graphic as LineGraphics;
                            if (linegraphics.Use)
                            {
                                linegraphics.IsMeasurementVisible = false;
                                linegraphics.IsRotationEnable = false;
                                linegraphics.PropertyChanged += this.OnLastMeasureGraphicsPropertyChanged;
                                this.lineCount++;
                            }
                        }
                    }

                    // Single mode is complete at exactly one line, and parallel mode at exactly
                    // three: the two drawn lines plus the perpendicular. Two lines in parallel
                    // mode still count as incomplete.
                    if (this.lineCount == 1 && this.ShapeCategory == ShapeCategories.SingleLineGraphics)
                    {
                        this.OverlayExist = true;
                    }
                    else if (this.lineCount == 3 && this.ShapeCategory == ShapeCategories.ParallelLineGraphics)
                    {
                        this.OverlayExist = true;
                    }
                    else
                    {
                        this.OverlayExist = false;
                    }

                    break;

                case "ElementsCollectionRemove":
                    // Applies the same count and completeness rule as for additions, without
                    // touching handlers or line settings.
                    this.lineCount = 0;
                    foreach (var graphic in overlay.ActiveLayer.Elements)
                    {
                        if (graphic.GetType() == typeof(LineGraphics) && graphic.Use)
                        {
                            this.lineCount++;
                        }
                    }

                    if (this.lineCount == 1 && this.ShapeCategory == ShapeCategories.SingleLineGraphics)
                    {
                        this.OverlayExist = true;
                    }
                    else if (this.lineCount == 3 && this.ShapeCategory == ShapeCategories.ParallelLineGraphics)
                    {
                        this.OverlayExist = true;
                    }
                    else
                    {
                        this.OverlayExist = false;
                    }

                    break;

                case "NextNewShapeCategory":

                    // In parallel mode, when the overlay has no next shape queued, one line causes
                    // another LineGraphics to be queued for the user to draw, and two lines cause
                    // the perpendicular to be built. Single mode ignores this notification.
                    switch (this.ShapeCategory)
                    {
                        case ShapeCategories.SingleLineGraphics:
                            break;

                        case ShapeCategories.ParallelLineGraphics:
                            if (overlay.NextNewShapeCategory == null && this.lineCount == 1)
                            {
                                overlay.NextNewShapeCategory = "LineGraphics";
                            }
                            else if (overlay.NextNewShapeCategory == null && this.lineCount == 2)
                            {
                                this.CalculateParallelLineGraphics(overlay);
                            }

                            break;
                    }

                    break;

                default:
                    break;
            }
        }

        public void OnLastMeasureGraphicsPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Recomputes the pixel length from whichever line changed its geometry; for example,
            // (0,0) to (30,40) gives 50 px. When several lines are subscribed, the most recent
            // change wins.
            if (e.PropertyName == "Geometry")
            {
                LineGraphics lastGraphics = sender as LineGraphics;
                if (lastGraphics != null)
                {
                    //interactiveMeasure Scaling in px
                    this.ActiveScalingPixel = Math.Sqrt(Math.Pow(lastGraphics.X1 - lastGraphics.X2, 2) + Math.Pow(lastGraphics.Y1 - lastGraphics.Y2, 2));
                }
            }
        }

        protected string GetScalingNameAndSetScalingProperties(ImageDocument document)
        {
            // Returns an empty string both for a null document and for any other document, because
            // name is never reassigned.
            string name = string.Empty;

            if (document == null)
            {
                return string.Empty;
            }

            return name;
        }

        private void CalculateParallelLineGraphics(LayersViewModel sender)
        {
            // Precondition: at least two LineGraphics with Use set, which the caller checks
            // through lineCount == 2. With fewer, primaryLine or secondaryLine stays null and the
            // dereferences below throw. The first two such elements in collection order become the
            // primary and secondary lines.
            LineGraphics primaryLine = null;
            LineGraphics secondaryLine = null;
            int primaryIndex = -1;
            int secondaryIndex = -1;

            //find LineGraphics
            for (int i = 0; i < sender.ActiveLayer.Elements.Count; i++)
            {
                if (sender.ActiveLayer.Elements[i].GetType() == typeof(LineGraphics) && sender.ActiveLayer.Elements[i].Use)
                {
                    if (primaryIndex < 0)
                    {
                        primaryLine = sender.ActiveLayer.Elements[i] as LineGraphics;
                        primaryIndex = i;
                    }
                    else
                    {
                        secondaryLine = sender.ActiveLayer.Elements[i] as LineGraphics;
                        secondaryIndex = i;
                        break;
                    }
                }
            }

            // line2 points are changed if required: next action the overlay must be draw from a point of line1 perpendicular through a point of line2 
            double firstDistance = secondaryLine.X1 - primaryLine.X1;
            double h1Delta = secondaryLine.Y1 - primaryLine.Y1;
            double firstDistanceSquare = (firstDistance * firstDistance) + (h1Delta * h1Delta);

            double secondDistance = secondaryLine.X2 - primaryLine.X1;
            double hxDelta = secondaryLine.Y2 - primaryLine.Y1;
            double secondDistanceSquare = (secondDistance * secondDistance) + (hxDelta * hxDelta);

            // The secondary line is reversed when its second point is nearer to the primary start
            // than its first point, so both lines start on the same side. For example, with the
            // primary starting at (0,0) and the secondary running from (50,100) to (50,0), the
            // squared distances are 12500 and 2500, so the secondary is swapped to start at
            // (50,0).
            if (secondDistanceSquare < firstDistanceSquare)
            {
                double tempX = secondaryLine.X1;
                double tempY = secondaryLine.Y1;
                secondaryLine.X1 = secondaryLine.X2;
                secondaryLine.Y1 = secondaryLine.Y2;
                secondaryLine.X2 = tempX;
                secondaryLine.Y2 = tempY;
            }

            var destinationLine = new LineGraphics();

            // F is the midpoint of the two start points, B is the primary end and C is the
            // secondary end. The new line runs from F to the foot of the perpendicular dropped
            // from F onto the straight line through B and C.
            double firstPointX = (primaryLine.X1 + secondaryLine.X1) / 2.0;
            double firstPointY = (primaryLine.Y1 + secondaryLine.Y1) / 2.0;
            double secondPointX = primaryLine.X2;
            double secondPointY = primaryLine.Y2;
            double thirdPointX = secondaryLine.X2;
            double thirdPointY = secondaryLine.Y2;

            double dx = thirdPointX - secondPointX;
            double dy = thirdPointY - secondPointY;
            double dist = (dx * dx) + (dy * dy);

            // When B equals C, that line has no direction, so the method returns without adding a
            // line or protecting the others.
            if (dist == 0.0)
            {
                // line2 nur ein punkt
                return;
            }

            // u is the direction from B to C, v is u turned by a right angle, and scalarBC is
            // therefore |u|². hc fixes the line through B along u and hs fixes the line through F
            // along v; x and y then solve both line equations by Cramer's rule.
            double ux = thirdPointX - secondPointX;
            double uy = thirdPointY - secondPointY;
            double vx = uy;
            double vy = -ux;

            double scalarBC = (vx * uy) - (vy * ux);

            double hc = (secondPointX * uy) - (secondPointY * ux);

            double hs = (firstPointX * vy) - (firstPointY * vx);

            // For example, with primary (0,0)-(0,100) and secondary (50,0)-(50,100): F = (25,0), u
            // = (50,0), v = (0,-50), scalarBC = 2500, hc = -5000 and hs = -1250. This gives x = 25
            // and y = 100, so the perpendicular is (25,0)-(25,100) and ActiveScalingPixel becomes
            // 100.
            double x = ((vx * hc) - (ux * hs)) / scalarBC;
            double y = ((vy * hc) - (uy * hs)) / scalarBC;

            // Starts from the primary line's properties and then overrides the end points, so the
            // new line is placed independently of where the primary line lies.
            destinationLine.CopyAllPropertiesFrom(primaryLine);
            destinationLine.X1 = firstPointX;
            destinationLine.Y1 = firstPointY;
            destinationLine.X2 = x;
            destinationLine.Y2 = y;
            destinationLine.IsProtected = true;
            sender.ActiveLayer.Elements.Add(destinationLine);

            // Both indices were recorded before the Add, so they still address the two drawn
            // lines.
            sender.ActiveLayer.Elements[primaryIndex].IsProtected = true;
            sender.ActiveLayer.Elements[secondaryIndex].IsProtected = true;

            //interactiveMeasure Scaling in px
            this.ActiveScalingPixel = Math.Sqrt(Math.Pow(destinationLine.X1 - destinationLine.X2, 2) + Math.Pow(destinationLine.Y1 - destinationLine.Y2, 2));
        }

        /// <summary>
        /// Snaps the end points of a line to profile features near them. Analyse must succeed first
        /// because it sets autoWindowsize and autoThreshold, which FindEdgePoints uses through
        /// GetDerivative and Valid. Any non-zero result leaves the line unchanged.
        /// </summary>
        private void DetectAutomaticLine(ImageAccessor imageAccessor, LayersViewModel sender)
        {
            if (imageAccessor == null)
            {
                return;
            }

            LineGraphics primaryLine = null;

            for (int i = 0; i < sender.ActiveLayer.Elements.Count; i++)
            {
                // There is no break, so the last LineGraphics with Use set, in collection order,
                // is the one adjusted.
                if (sender.ActiveLayer.Elements[i].GetType() == typeof(LineGraphics) && sender.ActiveLayer.Elements[i].Use)
                {
                    primaryLine = sender.ActiveLayer.Elements[i] as LineGraphics;
                }
            }

            if (primaryLine == null)
            {
                return;
            }

            var width = imageAccessor.Bounds.SizeX;
            var height = imageAccessor.Bounds.SizeY;
            // An empty image returns before any buffer is allocated.
            int pixelCount = width * height;
            if (pixelCount <= 0)
            {
                return;
            }

            var pixeltype = imageAccessor.PixelType;
            int pixelBytes = PixelHelper.GetBytesPerPixel(pixeltype);
            // Each buffer row has width × bytes-per-pixel bytes, so a row is exactly width pixels
            // long when the profile code reads it through typed pixel pointers.
            int lastDimension = width * pixelBytes;
            var pixels = new byte[lastDimension * height];
            imageAccessor.CopyPixelsToArray(imageAccessor.Bounds, System.Windows.Int32Rect.Empty, pixels, lastDimension, 0, imageAccessor.PixelType, System.Windows.Int32Rect.Empty, System.Windows.Int32Rect.Empty, null, BoundsOrigin.TopLeft);

            // angleX has to be set here, before either rectangle is built.
            this.angleX = CalculateAngle(primaryLine.X1, primaryLine.Y1, primaryLine.X2, primaryLine.Y2);
            var region = this.InitializeRetangleAroundLine(primaryLine.X1, primaryLine.Y1, primaryLine.X2, primaryLine.Y2);

            // Analyse returns 0 on success, 1 for too little contrast and 2 for no complete
            // alternating dark-bright pattern.
            var analysis = this.Analyse(pixels, pixeltype, width, height, region);
            if (analysis != 0)
            {
                return;
            }

            //first retangle
            var retangleStart = this.InitializeRetangle(primaryLine.X1, primaryLine.Y1);
            // Each end point gets its own square aligned with the line, and the candidate nearest
            // to the original end point is chosen.
            var startPoints = this.FindEdgePoints(pixels, pixeltype, width, height, retangleStart);
            var nearestStartPoint = ExtractNearest(new Point(primaryLine.X1, primaryLine.Y1), startPoints);

            //second retangle
            var retangleEnd = this.InitializeRetangle(primaryLine.X2, primaryLine.Y2);
            var edgePoints = this.FindEdgePoints(pixels, pixeltype, width, height, retangleEnd);
            var nearestEndPoint = ExtractNearest(new Point(primaryLine.X2, primaryLine.Y2), edgePoints);

            // ExtractNearest returns (0,0) when no candidate exists, so (0,0) means the point is
            // left unchanged; a real candidate at exactly (0,0) is also ignored. Each end is
            // updated independently of the other.
            if (nearestStartPoint.X != 0.0 || nearestStartPoint.Y != 0.0)
            {
                primaryLine.X1 = nearestStartPoint.X;
                primaryLine.Y1 = nearestStartPoint.Y;
            }

            if (nearestEndPoint.X != 0.0 || nearestEndPoint.Y != 0.0)
            {
                primaryLine.X2 = nearestEndPoint.X;
                primaryLine.Y2 = nearestEndPoint.Y;
            }
        }

        /// <summary>
        /// Returns three corners of a square of side 2 × autoWidth, centred on (x1, y1) and rotated
        /// by angleX. Points 0 to 1 run parallel to the line and set the profile; points 1 to 2 run
        /// across it and set the width that is averaged. With angleX 0 and centre (100,50), the
        /// corners are (80,70), (120,70) and (120,30).
        /// </summary>
        private PolylineGraphics InitializeRetangle(double x1, double y1)
        {
            double sin = Math.Sin(this.angleX);
            double cos = Math.Cos(this.angleX);

            // rechtecksanfang ermitteln
            double a11X = x1 - (cos * autoWidth);
            double a11Y = y1 - (sin * autoWidth);	// Nullpunkt

            double a01X = a11X - (sin * autoWidth);
            double a01Y = a11Y + (cos * autoWidth);   // Startpunkt

            // rechtecksende feststellen
            double a00X = a01X + (cos * autoWidth * 2);
            double a00Y = a01Y + (sin * autoWidth * 2);  // Linie entlang

            double a10X = a00X + (sin * autoWidth * 2);
            double a10Y = a00Y - (cos * autoWidth * 2); // Rechteck-Endpunkt

            var region = new PolylineGraphics();
            region.Points.Add(new Point(a01X, a01Y));
            region.Points.Add(new Point(a00X, a00Y));
            region.Points.Add(new Point(a10X, a10Y));
            return region;
        }

        /// <summary>
        /// Same construction, stretched along the line so the profile runs from autoWidth before
        /// the start to autoWidth past the end. For (0,0)-(100,0) with angleX 0, the points are
        /// (-20,20), (120,20) and (120,-20). len and angleX must describe the same line.
        /// </summary>
        private PolylineGraphics InitializeRetangleAroundLine(double x1, double y1, double x2, double y2)
        {
            double difx = x2 - x1;
            double dify = y2 - y1;
            double len = Math.Sqrt((difx * difx) + (dify * dify));

            double sin = Math.Sin(this.angleX);
            double cos = Math.Cos(this.angleX);

            // rechtecksanfang ermitteln
            double a11X = x1 - (cos * autoWidth);
            double a11Y = y1 - (sin * autoWidth);	// Nullpunkt

            double a01X = a11X - (sin * autoWidth);
            double a01Y = a11Y + (cos * autoWidth);   // Startpunkt

            // rechtecksende feststellen
            double a00X = a01X + (cos * (len + (autoWidth * 2)));
            double a00Y = a01Y + (sin * (len + (autoWidth * 2)));  // Linie entlang

            double a10X = a00X + (sin * autoWidth * 2);
            double a10Y = a00Y - (cos * autoWidth * 2); // Rechteck-Endpunkt

            var region = new PolylineGraphics();
            region.Points.Add(new Point(a01X, a01Y));
            region.Points.Add(new Point(a00X, a00Y));
            region.Points.Add(new Point(a10X, a10Y));
            return region;
        }

        /// <summary>
        /// Returns the direction in radians in the range [0, 2π). Acos gives 0 to π, and a negative
        /// y step mirrors it as 2π minus that value, so (0,0) to (0,-10) gives 3π/2. Only the sign
        /// of the y step changes the formula. A zero-length line divides 0 by 0 and yields NaN.
        /// </summary>
        private static double CalculateAngle(double x1, double y1, double x2, double y2)
        {
            double angleX;

            double difx = x2 - x1;
            double dify = y2 - y1;

            double len = Math.Sqrt((difx * difx) + (dify * dify));

            if (difx >= 0 && dify >= 0)
            {
                angleX = Math.Acos(difx / len);
            }
            else if (difx >= 0 && dify < 0)
            {
                angleX = (2 * Math.PI) - (Math.Acos(difx / len));
            }
            else if (difx < 0 && dify >= 0)
            {
                angleX = (Math.Acos(difx / len));
            }
            else
            {
                angleX = (2 * Math.PI) - (Math.Acos(difx / len));
            }

            return angleX;
        }

        /// <summary>
        /// Samples the grey profile along the whole line and derives the detection parameters from
        /// it. It returns 1 when the range is under 10 grey levels, 2 when there are too few
        /// alternating dark and bright runs, and 0 after setting autoWindowsize and autoThreshold.
        /// </summary>
        private int Analyse(byte[] pixels, PixelType pixelType, int imageWidth, int imageHight, PolylineGraphics region)
        {
            double x1 = region.Points[0].X;
            double y1 = region.Points[0].Y;
            double x2 = region.Points[1].X;
            double y2 = region.Points[1].Y;

            double dx = x2 - x1;
            double dy = y2 - y1;
            // Takes one sample per pixel of rectangle length, truncated, so 140.7 gives 140. Each
            // sample averages one reading every two pixels across the width, so a width of 40
            // gives 20 readings 2 pixels apart.
            var profdim = (int)(1 * Math.Sqrt((dx * dx) + (dy * dy)));
            double w1 = region.Points[2].X - region.Points[1].X;
            double w2 = region.Points[2].Y - region.Points[1].Y;
            double wl = Math.Sqrt((w1 * w1) + (w2 * w2));

            int paranum = (int)(wl / 2);
            if (paranum < 1)
            {
                paranum = 1;
            }

            double stepx = w1 / paranum;
            double stepy = w2 / paranum;

            //calculate gray scale value
            var function = GetInterpolatedProfil(pixels, pixelType, imageWidth, imageHight, x1, y1, x2, y2, profdim, paranum, stepx, stepy);

            // function[0] seeds the minimum, maximum and mean, so a one-sample profile uses that
            // sample for all three. With more samples, the loop rescans from the first element and
            // vSum ends as the mean.
            double vMin = function[0];
            double vMax = function[0];
            double vSum = function[0];
            double vSum2 = 0.0;

            // the maximum may be less than enough than 0.5 is the mean value of grey scale
            if (function.Length > 1)
            {
                double sum = 0;
                foreach (var itemFunc in function)
                {
                    var item = itemFunc;
                    var y = item;
                    sum += y;
                    vSum2 += (y * y);
                    if (y > vMax)
                    {
                        vMax = y;
                    }

                    if (y < vMin)
                    {
                        vMin = y;
                    }
                }

                if (function.Length >= 3)
                {
                    vSum2 = (vSum2 - ((sum * sum) / function.Length)) / (function.Length - 1);
                    if (vSum2 < 0)
                    {
                        vSum2 = -vSum2;
                    }

                    vSum2 = Math.Sqrt(vSum2);
                }

                vSum = sum / function.Length;
            }

            // Test which graylevel difference
            if (vMax - vMin < 10)
            {
                return 1;
            }

            // the peaks will be positive in a light area
            bool upPattern = vSum > ((vMin + vMax) / 2.0);

            // Thresholds for the differenciation between high and low
            var darkThreshold = vMin + ((vMax - vMin) * 0.45);
            // darkThreshold sits at 45% of the range and brightThreshold at 55%. Values between
            // them keep the previous state, so noise near the middle does not flip it. For a range
            // of 20 to 220, values below 110 count as dark and values above 130 as bright.
            var brightThreshold = vMin + ((vMax - vMin) * 0.55);

            // parameters
            // smallest, greatest extension:
            int minUp = 30000, maxUp = -1, minDown = 30000, maxDown = -1;
            // smallest, greatest distance:
            int minSize = 30000, maxSize = -1;

            // index high / low
            int indexHigh = -1, indexLow = -1;

            // edge holds the last non-zero state. A dark-to-bright change at i stores indexLow =
            // i, and a bright-to-dark change stores indexHigh = i. Once both are set, each change
            // records the run that just ended (dark runs in minDown/maxDown, bright runs in
            // minUp/maxUp) and the distance back to the previous change of the same kind in
            // minSize/maxSize.
            int edge = 0;
            for (int i = 0; i < function.Length; i++)
            {
                double val = function[i];
                int state = 0;
                if (val < darkThreshold)
                {
                    state = -1;
                }
                else if (val > brightThreshold)
                {
                    state = 1;
                }

                if ((edge < 0) && (state > 0))
                {
                    // first up flank
                    if ((indexHigh >= 0) && (indexLow >= 0))
                    {
                        int sizet = i - indexHigh;
                        if (sizet < minDown)
                        {
                            minDown = sizet;
                        }

                        if (sizet > maxDown)
                        {
                            maxDown = sizet;
                        }

                        sizet = i - indexLow;
                        if (sizet < minSize)
                        {
                            minSize = sizet;
                        }

                        if (sizet > maxSize)
                        {
                            maxSize = sizet;
                        }
                    }

                    indexLow = i;
                }

                if ((edge > 0) && (state < 0))
                {
                    // first down flank
                    if ((indexHigh >= 0) && (indexLow >= 0))
                    {
                        int sizet = i - indexLow;
                        if (sizet < minUp)
                        {
                            minUp = sizet;
                        }

                        if (sizet > maxUp)
                        {
                            maxUp = sizet;
                        }

                        sizet = i - indexHigh;
                        if (sizet < minSize)
                        {
                            minSize = sizet;
                        }

                        if (sizet > maxSize)
                        {
                            maxSize = sizet;
                        }
                    }

                    indexHigh = i;
                }

                if (state != 0)
                {
                    edge = state;
                }
            }

            // All three maxima stay -1 until a run is measured after both indices exist, which
            // takes about two changes in each direction. A profile that goes dark, bright, dark,
            // bright, dark is enough; a single bright band is not.
            if ((maxDown <= 0) || (maxUp <= 0) || (maxSize <= 0))
            {
                return 2;
            }

            // sharpest transition as average
            if (upPattern)
            {
                // The window comes from the widest dark run when the profile mean lies above the
                // midpoint, and from the widest bright run otherwise. In integer arithmetic,
                // maxDown 10 gives 1 + 13 / 4 = 4. The threshold is a twelfth of the range, so a
                // range of 200 gives about 16.7.
                this.autoWindowsize = 1 + ((maxDown + 3) / 4);
            }
            else
            {
                this.autoWindowsize = 1 + ((maxUp + 3) / 4);
            }

            // Threshold
            this.autoThreshold = (vMax - vMin) / 12;

            return 0;
        }

        /// <summary>
        /// Applies the same profile sampling to an end-point square, smooths it into a first and
        /// then a second derivative, and lets FindZero select positions. Those profile positions
        /// are mapped back to image points on the line through the square's centre.
        /// </summary>
        private PolylineGraphics FindEdgePoints(byte[] pixels, PixelType pixelType, int imageWidth, int imageHight, PolylineGraphics region)
        {
            double x1 = region.Points[0].X;
            double y1 = region.Points[0].Y;
            double x2 = region.Points[1].X;
            double y2 = region.Points[1].Y;

            double dx = x2 - x1;
            double dy = y2 - y1;
            // In an end-point square both sides are 2 × autoWidth, so profdim is 40 and paranum is
            // 20.
            var profdim = (int)(1 * Math.Sqrt((dx * dx) + (dy * dy)));
            double w1 = region.Points[2].X - region.Points[1].X;
            double w2 = region.Points[2].Y - region.Points[1].Y;
            double wl = Math.Sqrt((w1 * w1) + (w2 * w2));

            int paranum = (int)(wl / 2);
            if (paranum < 1)
            {
                paranum = 1;
            }

            double stepx = w1 / paranum;
            double stepy = w2 / paranum;

            //calculate gray scale value
            var function = GetInterpolatedProfil(pixels, pixelType, imageWidth, imageHight, x1, y1, x2, y2, profdim, paranum, stepx, stepy);
            // Both derivatives use the current autoWindowsize, which Analyse has just set.
            var firstd = this.GetDerivative(function, profdim);
            var secondd = this.GetDerivative(firstd, profdim);

            int index = 0;
            // firstd is passed in the third parameter slot and secondd in the second, so FindZero
            // scans the first derivative for sign changes and reads the second derivative at them.
            // index starts at 0 and comes back as the number of positions found, or as -1 with a
            // null array.
            var points = this.FindZero(function, secondd, firstd, profdim, ref index);
            var graphics = new PolylineGraphics();

            if (index >= 1)
            {
                for (int i = 0; i < index; i++)
                {
                    double sin = Math.Sin(this.angleX);
                    double cos = Math.Cos(this.angleX);

                    // The sin/cos offset moves from the profile's edge of the square to its centre
                    // line, and points[i] / profdim is the fraction of the way along it. For
                    // centre (100,50) and angle 0, the profile starts at (80,70) with dx 40 and
                    // profdim 40, so position 23.5 maps to (103.5, 50).
                    graphics.Points.Add(new Point(x1 + (sin * autoWidth) + ((points[i] * dx) / profdim), y1 - (cos * autoWidth) + ((points[i] * dy) / profdim)));
                }
            }

            return graphics;
        }

        /// <summary>
        /// Returns a smoothed slope of the input, scaled so that a straight ramp of slope 1 gives
        /// 1. The half-width f is autoWindowsize, clamped to at least 1 and at most (dimension - 1)
        /// / 2; for a 40-sample profile and a window of 4, it stays 4.
        /// </summary>
        private double[] GetDerivative(double[] function, int dimension)
        {
            int i;
            var deriv = new double[dimension];

            // determine filter radius
            int f = this.autoWindowsize;
            if (f < 1)
            {
                f = 1;
            }

            if (f > ((dimension - 1) / 2))
            {
                f = (dimension - 1) / 2;
            }

            // filter
            // - remove scale factors from convolution
            // - gauss linear interpolated
            // original value = sum_i=-f..f i*function[x+i]
            // => convolution with f=2: 1,2,3
            // => call linear function: x,x+1,x+2,x+3,x+4 -> 0.5,1,2.5,2,1.5: 0,2.5,6,6,3: /8 -> 0,0.3125,0.75,0.75,0.375
            double norm = 1;
            for (i = 2; i <= f; i++)
            {
                norm += i * i;
            }

            // norm becomes 0.5 divided by the sum of i² for i = 1..f. For f = 2 that is 0.5 / 5 =
            // 0.1, and input 0,1,2,3,4 centred at index 2 gives (-1 + 3 + 8) × 0.1 = 1.
            norm = 0.5 / norm;

            // insert filter
            int h;
            int filterleft = f;
            int filterright = dimension - f - 1;
            int o = filterleft;
            int poolx = 0;
            // Only indices f through dimension - f - 1 have a full window; useg starts at the
            // window's left end, i - f. The border loops then copy the nearest computed value
            // outward, so the first and last f entries are flat. With fewer than three samples, f
            // becomes 0 and every output is 0.
            for (i = filterleft; i <= filterright; i++)
            {
                int useg = poolx++;
                double value = 0;
                for (int j = -f; j <= f; j++)
                {
                    value += j * function[useg++];
                }

                value *= norm;
                deriv[o] = value;
                o++;
            }

            // correct left border
            for (h = 1; h <= f; h++)
            {
                deriv[filterleft - h] = deriv[filterleft];
            }

            // correct right border
            for (h = 1; h <= f; h++)
            {
                deriv[filterright + h] = deriv[filterright];
            }

            return deriv;
        }

        /// <summary>
        /// Builds a profile of profDim samples, starting at (startx, starty) and stepping by one
        /// profDim-th of the start-to-end vector, so the end point itself is not sampled. Each
        /// sample is the average of paraNumber bilinear readings, starting at the profile point and
        /// stepping by (paraStepx, paraStepy) across the rectangle.
        /// </summary>
        private static unsafe double[] GetInterpolatedProfil(byte[] pixels, PixelType pixelType, int imageWidth, int imageHight, double startx, double starty, double endx, double endy, int profDim, int paraNumber, double paraStepx, double paraStepy)
        {
            var pool = new double[4];
            var function = new double[profDim];

            double deltax = endx - startx;
            double deltay = endy - starty;
            double dxprofline = deltax / profDim;
            double dyprofline = deltay / profDim;
            double actx = startx;
            double acty = starty;

            // Row length in pixels, not bytes: the typed pointers below index whole pixels, and
            // for Gray8 one byte is one pixel.
            int imageDimension = imageWidth;

            fixed (byte* pointer = pixels)
            {
                // used for data transfer
                Gray16Pixel* pixelPointer16Gray = null;
                Gray32FloatPixel* pixelPointer32Float = null;
                Bgr24Pixel* pixelPointer24 = null;
                Bgr48Pixel* pixelPointer48 = null;
                Bgr96FloatPixel* pixelPointer96Float = null;
                Gray64ComplexFloatPixel* pixelPointer64Complex = null;
                Bgr192ComplexFloatPixel* pixelPointer192Bgr = null;

                // Only the pointer matching the pixel type is set; Gray8 needs none because it
                // indexes the byte array directly.
                switch (pixelType)
                {
                    case PixelType.Gray16:
                        pixelPointer16Gray = (Gray16Pixel*)pointer;
                        break;
                    case PixelType.Gray32Float:
                        pixelPointer32Float = (Gray32FloatPixel*)pointer;
                        break;
                    case PixelType.Bgr24:
                        pixelPointer24 = (Bgr24Pixel*)pointer;
                        break;
                    case PixelType.Bgr48:
                        pixelPointer48 = (Bgr48Pixel*)pointer;
                        break;
                    case PixelType.Bgr96Float:
                        pixelPointer96Float = (Bgr96FloatPixel*)pointer;
                        break;
                    case PixelType.Gray64ComplexFloat:
                        pixelPointer64Complex = (Gray64ComplexFloatPixel*)pointer;
                        break;
                    case PixelType.Bgr192ComplexFloat:
                        pixelPointer192Bgr = (Bgr192ComplexFloatPixel*)pointer;
                        break;
                    default:
                        break;
                }

                int n;
                for (n = 0; n < profDim; n++)
                {
                    double mean = 0;
                    double x = actx;
                    double y = acty;
                    for (int i = 0; i < paraNumber; i++)
                    {
                        // (int) truncates toward zero, so coordinates between -1 and 0 map to
                        // column or row 0 and pass the bounds check. The +1 neighbour is clamped
                        // to the last column or row, so at the border the reading repeats the edge
                        // pixel.
                        int xs = (int)x;
                        int xs1 = xs + 1;
                        if (xs1 >= imageWidth)
                        {
                            xs1 = xs;
                        }

                        int ys = (int)y;
                        int ys1 = ys + 1;
                        if (ys1 >= imageHight)
                        {
                            ys1 = ys;
                        }

                        // Readings outside the image count as 0, which lowers the averaged sample
                        // near the image borders.
                        if (xs < imageWidth && ys < imageHight && xs >= 0 && ys >= 0)
                        {
                            switch (pixelType)
                            {
                                case PixelType.Gray8:
                                    try
                                    {
                                        pool[0] = pixels[(ys * imageDimension) + xs];
                                        pool[1] = pixels[(ys * imageDimension) + xs1];
                                        pool[2] = pixels[(ys1 * imageDimension) + xs];
                                        pool[3] = pixels[(ys1 * imageDimension) + xs1];
                                    }
                                    catch
                                    {
                                        pool[0] = 0;
                                        pool[1] = 0;
                                        pool[2] = 0;
                                        pool[3] = 0;
                                    }

                                    break;
                                case PixelType.Gray16:
                                    try
                                    {
                                        pool[0] = pixelPointer16Gray[(ys * imageDimension) + xs].Value;
                                        pool[1] = pixelPointer16Gray[(ys * imageDimension) + xs1].Value;
                                        pool[2] = pixelPointer16Gray[(ys1 * imageDimension) + xs].Value;
                                        pool[3] = pixelPointer16Gray[(ys1 * imageDimension) + xs1].Value;
                                    }
                                    catch
                                    {
                                        pool[0] = 0;
                                        pool[1] = 0;
                                        pool[2] = 0;
                                        pool[3] = 0;
                                    }

                                    break;
                                case PixelType.Gray32Float:
                                    try
                                    {
                                        pool[0] = pixelPointer32Float[(ys * imageDimension) + xs].Value;
                                        pool[1] = pixelPointer32Float[(ys * imageDimension) + xs1].Value;
                                        pool[2] = pixelPointer32Float[(ys1 * imageDimension) + xs].Value;
                                        pool[3] = pixelPointer32Float[(ys1 * imageDimension) + xs1].Value;
                                    }
                                    catch
                                    {
                                        pool[0] = 0;
                                        pool[1] = 0;
                                        pool[2] = 0;
                                        pool[3] = 0;
                                    }

                                    break;
                                case PixelType.Bgr24:
                                    try
                                    {
                                        // Colour pixels use the plain mean of blue, green and red.
                                        pool[0] = (pixelPointer24[(ys * imageDimension) + xs].Blue + pixelPointer24[(ys * imageDimension) + xs].Green + pixelPointer24[(ys * imageDimension) + xs].Red) / 3.0;
                                        pool[1] = (pixelPointer24[(ys * imageDimension) + xs1].Blue + pixelPointer24[(ys * imageDimension) + xs1].Green + pixelPointer24[(ys * imageDimension) + xs1].Red) / 3.0;
                                        pool[2] = (pixelPointer24[(ys1 * imageDimension) + xs].Blue + pixelPointer24[(ys1 * imageDimension) + xs].Green + pixelPointer24[(ys1 * imageDimension) + xs].Red) / 3.0;
                                        pool[3] = (pixelPointer24[(ys1 * imageDimension) + xs1].Blue + pixelPointer24[(ys1 * imageDimension) + xs1].Green + pixelPointer24[(ys1 * imageDimension) + xs1].Red) / 3.0;
                                    }
                                    catch
                                    {
                                        pool[0] = 0;
                                        pool[1] = 0;
                                        pool[2] = 0;
                                        pool[3] = 0;
                                    }

                                    break;
                                case PixelType.Bgr48:
                                    try
                                    {
                                        pool[0] = (pixelPointer48[(ys * imageDimension) + xs].Blue + pixelPointer48[(ys * imageDimension) + xs].Green + pixelPointer48[(ys * imageDimension) + xs].Red) / 3.0;
                                        pool[1] = (pixelPointer48[(ys * imageDimension) + xs1].Blue + pixelPointer48[(ys * imageDimension) + xs1].Green + pixelPointer48[(ys * imageDimension) + xs1].Red) / 3.0;
                                        pool[2] = (pixelPointer48[(ys1 * imageDimension) + xs].Blue + pixelPointer48[(ys1 * imageDimension) + xs].Green + pixelPointer48[(ys1 * imageDimension) + xs].Red) / 3.0;
                                        pool[3] = (pixelPointer48[(ys1 * imageDimension) + xs1].Blue + pixelPointer48[(ys1 * imageDimension) + xs1].Green + pixelPointer48[(ys1 * imageDimension) + xs1].Red) / 3.0;
                                    }
                                    catch
                                    {
                                        pool[0] = 0;
                                        pool[1] = 0;
                                        pool[2] = 0;
                                        pool[3] = 0;
                                    }

                                    break;
                                case PixelType.Bgr96Float:
                                    try
                                    {
                                        pool[0] = (pixelPointer96Float[(ys * imageDimension) + xs].Blue + pixelPointer96Float[(ys * imageDimension) + xs].Green + pixelPointer96Float[(ys * imageDimension) + xs].Red) / 3.0;
                                        pool[1] = (pixelPointer96Float[(ys * imageDimension) + xs1].Blue + pixelPointer96Float[(ys * imageDimension) + xs1].Green + pixelPointer96Float[(ys * imageDimension) + xs1].Red) / 3.0;
                                        pool[2] = (pixelPointer96Float[(ys1 * imageDimension) + xs].Blue + pixelPointer96Float[(ys1 * imageDimension) + xs].Green + pixelPointer96Float[(ys1 * imageDimension) + xs].Red) / 3.0;
                                        pool[3] = (pixelPointer96Float[(ys1 * imageDimension) + xs1].Blue + pixelPointer96Float[(ys1 * imageDimension) + xs1].Green + pixelPointer96Float[(ys1 * imageDimension) + xs1].Red) / 3.0;
                                    }
                                    catch
                                    {
                                        pool[0] = 0;
                                        pool[1] = 0;
                                        pool[2] = 0;
                                        pool[3] = 0;
                                    }

                                    break;
                                case PixelType.Gray64ComplexFloat:
                                    try
                                    {
                                        // Complex grey pixels contribute their real part; the
                                        // complex BGR type below uses the per-channel magnitude
                                        // returned by Abs.
                                        pool[0] = pixelPointer64Complex[(ys * imageDimension) + xs].Real;
                                        pool[1] = pixelPointer64Complex[(ys * imageDimension) + xs1].Real;
                                        pool[2] = pixelPointer64Complex[(ys1 * imageDimension) + xs].Real;
                                        pool[3] = pixelPointer64Complex[(ys1 * imageDimension) + xs1].Real;
                                    }
                                    catch
                                    {
                                        pool[0] = 0;
                                        pool[1] = 0;
                                        pool[2] = 0;
                                        pool[3] = 0;
                                    }

                                    break;
                                case PixelType.Bgr192ComplexFloat:
                                    try
                                    {
                                        var tempBgr = pixelPointer192Bgr[(ys * imageDimension) + xs].Abs();
                                        pool[0] = (tempBgr.Blue + tempBgr.Green + tempBgr.Red) / 3.0;
                                        tempBgr = pixelPointer192Bgr[(ys * imageDimension) + xs1].Abs();
                                        pool[1] = (tempBgr.Blue + tempBgr.Green + tempBgr.Red) / 3.0;
                                        tempBgr = pixelPointer192Bgr[(ys1 * imageDimension) + xs].Abs();
                                        pool[2] = (tempBgr.Blue + tempBgr.Green + tempBgr.Red) / 3.0;
                                        tempBgr = pixelPointer192Bgr[(ys1 * imageDimension) + xs1].Abs();
                                        pool[3] = (tempBgr.Blue + tempBgr.Green + tempBgr.Red) / 3.0;
                                    }
                                    catch
                                    {
                                        pool[0] = 0;
                                        pool[1] = 0;
                                        pool[2] = 0;
                                        pool[3] = 0;
                                    }

                                    break;
                                default:
                                    break;
                            }
                        }
                        else
                        {
                            pool[0] = 0;
                            pool[1] = 0;
                            pool[2] = 0;
                            pool[3] = 0;
                        }

                        // Bilinear weights come from the fractional parts. For x = 10.25 and y =
                        // 5.5 with neighbours 100 and 200 on both rows, each row gives 0.75 × 100
                        // + 0.25 × 200 = 125, and the vertical mix keeps 125.
                        double intpx = x - xs;
                        double intpx1 = 1 - intpx;
                        double intpy = y - ys;
                        double intpy1 = 1 - intpy;
                        mean += intpy1 * ((pool[0] * intpx1) + (pool[1] * intpx)) + (intpy * ((pool[2] * intpx1) + (pool[3] * intpx)));
                        x += paraStepx;
                        y += paraStepy;
                    }

                    // With paraNumber 1 the single reading is used as it is; both callers clamp
                    // paranum to at least 1.
                    if (paraNumber > 1)
                    {
                        mean /= paraNumber;
                    }

                    function[n] = mean;
                    actx += dxprofline;
                    acty += dyprofline;
                }
            }

            return function;
        }

        /// <summary>
        /// Scans the third argument for sign changes between successive non-zero samples and
        /// interpolates each crossing position linearly. The second argument, read at that
        /// position, decides whether the crossing is a maximum or a minimum of the profile, and
        /// Valid keeps only those standing out from their surroundings by at least autoThreshold.
        /// foundCount returns the number of positions kept, or -1 with a null result.
        /// </summary>
        private double[] FindZero(double[] function, double[] secondDerivative, double[] firstDerivative, int dimension, ref int foundCount)
        {
            double[] found = new double[dimension];
            int i;

            // initialize
            // number of zeros
            int anzfound = 0;

            // find maximum of function
            double maxval = 0;
            double maxpos = -1;

            // last not null
            double previousSample = firstDerivative[0];
            // rplus means the next crossing expected is to a positive value, and rminus to a
            // negative one. A first sample of 0 sets both, so the first non-zero sample counts as
            // a crossing at index 0, which Valid rejects because its window would start left of 0.
            int lastindex = 0;

            // r positive
            bool rplus = previousSample <= 0;

            // r negative
            bool rminus = previousSample >= 0;

            // determine second derivative
            // find zeros for each linear section by interpolation
            for (i = 1; i < dimension; i++)
            {
                double sample = firstDerivative[i];

                // false signs but first derivative not 0
                if (sample != 0)
                {
                    // Zero samples are skipped without moving lastindex, so a run of zeros is
                    // bridged by interpolating between the non-zero values on either side.
                    if (rplus && (sample > 0))
                    {
                        rminus = true;
                        rplus = false;
                    }
                    else if (rminus && (sample < 0))
                    {
                        rminus = false;
                        rplus = true;
                    }
                    else
                    {
                        previousSample = sample;
                        lastindex = i;
                        continue;
                    }

                    // Linear zero between lastindex and i: -2 at 10 and +2 at 11 give 10 + (-2 ×
                    // -1) / 4 = 10.5. Because the signs are opposite, the position lies strictly
                    // between the two indices, so intern + 1 never passes i and stays inside the
                    // array.
                    double index = lastindex + ((previousSample * (lastindex - i)) / (sample - previousSample));
                    int intern = (int)index;
                    int intern1 = intern + 1;
                    double derivalue = secondDerivative[intern] + ((secondDerivative[intern1] - secondDerivative[intern]) * (index - intern));

                    previousSample = sample;
                    lastindex = i;

                    // at this position, the function derivative is zero
                    string type;
                    // A negative value at the crossing means a maximum of the profile and is
                    // checked as positive; any other value, including 0, is checked as negative.
                    if (derivalue < 0)
                    {
                        type = "positive";
                    }
                    else
                    {
                        type = "negative";
                    }

                    if (this.Valid(function, dimension, index, type, 0))
                    {
                        // Accepted positions are stored in scan order, from the start of the
                        // profile onward.
                        found[anzfound++] = index;

                        // store position
                        // height of the jump
                        if (0 > maxval)
                        {
                            maxval = 0;
                            maxpos = index;
                        }
                    }
                }
            }

            // set return value
            if (anzfound <= 0)
            {
                foundCount = -1;
                return null;
            }

            if (foundCount < 0)
            {
                found[0] = maxpos;
            }

            foundCount = anzfound;
            return found;
        }

        /// <summary>
        /// Compares the interpolated profile value at index with the samples lying autoWindowsize
        /// beyond the neighbouring integer positions on each side. The incoming value of strength
        /// is never read. Positions whose window would leave the profile are rejected.
        /// </summary>
        private bool Valid(double[] fun, int dim, double index, string edgetype, double strength)
        {
            int winsize = this.autoWindowsize;
            int inindex = (int)index;
            int inindex1 = inindex + 1;
            int leftout = inindex - winsize;
            int rightout = inindex1 + winsize;

            // out of bounds
            if ((rightout >= dim) || (leftout < 0))
            {
                return false;
            }

            double midval = fun[inindex] + ((fun[inindex1] - fun[inindex]) * (index - inindex));
            double minval = fun[leftout];
            double maxval = fun[rightout];

            switch (edgetype)
            {
                case "positive":

                    // A positive type requires a peak: the smaller of the two rises from the sides
                    // must reach autoThreshold. For mid 150, left 100, right 120 and threshold
                    // 16.7, min(50, 30) = 30, so the position is accepted.
                    strength = midval - minval;
                    if ((midval - maxval) < strength)
                    {
                        strength = midval - maxval;
                    }

                    // return true if strength is large
                    return strength >= this.autoThreshold;

                case "negative":

                    // A negative type is the mirror case: the smaller of the two drops toward the
                    // centre must reach autoThreshold.
                    strength = minval - midval;
                    if ((maxval - midval) < strength)
                    {
                        strength = maxval - midval;
                    }

                    // return true iff strength is large
                    return strength >= this.autoThreshold;

                default:
                    break;
            }

            // Any other type string is rejected.
            return false;
        }

        /// <summary>
        /// Picks the candidate with the smallest squared distance to p; on a tie the earlier
        /// candidate wins. An empty set returns the default Point (0,0), which DetectAutomaticLine
        /// reads as no candidate.
        /// </summary>
        private static Point ExtractNearest(Point p, PolylineGraphics graphics)
        {
            var bestIdx = 0;
            if (graphics.Points.Count > 0)
            {
                double best_dist = 1e+11;

                for (int i = 0; i < graphics.Points.Count; i++)
                {
                    double dx = p.X - graphics.Points[i].X;
                    double dy = p.Y - graphics.Points[i].Y;

                    double dist = (dx * dx) + (dy * dy);
                    if (dist < best_dist)
                    {
                        bestIdx = i;
                        best_dist = dist;
                    }
                }

                return graphics.Points[bestIdx];
            }

            return new Point();
        }
    }
}
