/*
 * Holds editable copies of a document's X, Y and Z calibration, each as a number plus a unit enum,
 * and writes them back as a new Scaling on Apply. The constructor reads the existing scaling once
 * through InitializeProperties, picking each axis's unit from its stored format or a suggested one
 * and expressing the distance in that unit. The unit setters rescale the number so that number ×
 * unit factor stays the same, and Apply multiplies that same pair to rebuild each
 * DistanceUnitItem. Two static switch helpers translate between the unit enum and its short
 * strings in both directions.
 */
using Zenlelio.Micro;
using System;
using Zenlelio.Micro.Document;
using Zenlelio.Micro.Metadata;
using Zenlelio.Micro.Utilities;
using Zenlelio.Micro.Data;
using Zenlelio.Micro.Analyzing.InteractiveMeasurement;

namespace CyriTix.ViewModels
{
    /// <summary>
    /// ViewModel for the scaling dialog.
    /// </summary>
    public class ScalingDialogViewModel : BindableObject
    {
        #region Fields
         /// <summary>
         /// Kept so Apply can reach the same document that was read at construction. It stays null
         /// when the constructor receives null.
         /// </summary>
         private ImageInfoViewModel infoView;
         /// <summary>
         /// Created on first read of ScaleUnitItems and reused after that.
         /// </summary>
         private MetadataListItemCollection scaleUnitItems;
         private ScalingMeasuredUnit scaleUnitX;
         private double scaleFactorX;
         private ScalingMeasuredUnit scaleUnitY;
         private double scaleFactorY;
         private ScalingMeasuredUnit scaleUnitZ;
         private double scaleFactorZ;
         /// <summary>
         /// Set only by InitializeProperties, and only for Z stacks. IsScaleZEnabled raises no
         /// change notice, so the value is fixed after construction.
         /// </summary>
         private bool isScaleZEnabled;
        #endregion // Fields

        #region Constructors
        /// <summary>
        /// With a null view nothing is read and all factors stay 0. When Data is not an
        /// ImageDocument, InitializeProperties returns at once and the same defaults remain.
        /// </summary>
        public ScalingDialogViewModel(ImageInfoViewModel infoView)
        {
            if (infoView != null)
            {
                this.infoView = infoView;
                InitializeProperties(infoView.Data as ImageDocument);             
            }
        }
        #endregion // Constructors

        #region Properties

        public MetadataListItemCollection ScaleUnitItems
        {
            get
            {
                if (scaleUnitItems == null)
                {
                    scaleUnitItems = MetadataListItemCollection.ForEnum(typeof(ScalingMeasuredUnit));
                }
                return scaleUnitItems;
            }
        }

        public double ScaleFactorX
        {
            get 
            {
                return this.scaleFactorX;
            }
            set
            {
                // AreClose is used instead of ==, so a change smaller than its tolerance is
                // neither stored nor announced.
                if (!DoubleUtility.AreClose(this.scaleFactorX, value))
                {
                    this.scaleFactorX = value;
                    OnPropertyChanged("ScaleFactorX");
                }
            }
        }

        public ScalingMeasuredUnit ScaleUnitX
        {
            get
            {
                return this.scaleUnitX;
            }
            set
            {
                if (this.scaleUnitX != value)
                {
                    // The factor is converted before the unit field changes, because
                    // ScaleUnitXString still reads the old unit here. The product factor ×
                    // GetUnitFactor(unit) stays constant, and that product is what Apply stores.
                    // For example, if the old unit's factor is 1000 times the new one's, 0.5
                    // becomes 500. Assigning through ScaleFactorX also raises its change notice.
                    ScaleFactorX = scaleFactorX *DistanceUnitItem.GetUnitFactor(ScaleUnitXString) / DistanceUnitItem.GetUnitFactor(GetScalingMeasuredUnitString(value));

                    this.scaleUnitX = value;
                    OnPropertyChanged("ScaleUnitX");
                }
            }
        }

        public string ScaleUnitXString
        {
            get
            {
                return GetScalingMeasuredUnitString(this.ScaleUnitX);
            }
        }

        public double ScaleFactorY
        {
            get
            {
                return this.scaleFactorY;
            }
            set
            {
                if (!DoubleUtility.AreClose(this.scaleFactorY, value))
                {
                    this.scaleFactorY = value;
                    OnPropertyChanged("ScaleFactorY");
                }
            }
        }

        public ScalingMeasuredUnit ScaleUnitY
        {
            get
            {
                return this.scaleUnitY;
            }
            set
            {
                if (this.scaleUnitY != value)
                {
                    // Same conversion and order as ScaleUnitX: the factor is converted while the
                    // old unit is still stored.
                    ScaleFactorY = scaleFactorY * DistanceUnitItem.GetUnitFactor(ScaleUnitYString) / DistanceUnitItem.GetUnitFactor(GetScalingMeasuredUnitString(value));
                    
                    this.scaleUnitY = value;
                    OnPropertyChanged("ScaleUnitY");
                }
            }
        }

        public string ScaleUnitYString
        {
            get
            {
                return GetScalingMeasuredUnitString(this.ScaleUnitY);
            }
        }

        /// <summary>
        /// Read-only. It is true for every Z stack, even one whose scaling has no Z entry.
        /// </summary>
        public bool IsScaleZEnabled
        {
            get
            {
                return isScaleZEnabled;
            }
        }

        public double ScaleFactorZ
        {
            get
            {
                return this.scaleFactorZ;
            }
            set
            {
                if (!DoubleUtility.AreClose(this.scaleFactorZ, value))
                {
                    this.scaleFactorZ = value;
                    OnPropertyChanged("ScaleFactorZ");
                }
            }
        }

        public ScalingMeasuredUnit ScaleUnitZ
        {
            get
            {
                return this.scaleUnitZ;
            }
            set
            {
                if (this.scaleUnitZ != value)
                {
                    // Same conversion and order as ScaleUnitX, so the physical depth stays
                    // unchanged when only the unit changes.
                    ScaleFactorZ = scaleFactorZ * DistanceUnitItem.GetUnitFactor(ScaleUnitZString) / DistanceUnitItem.GetUnitFactor(GetScalingMeasuredUnitString(value));
                    
                    this.scaleUnitZ = value;
                    OnPropertyChanged("ScaleUnitZ");
                }
            }
        }

        public string ScaleUnitZString
        {
            get
            {
                return GetScalingMeasuredUnitString(this.ScaleUnitZ);
            }
        }
        #endregion // Properties

        #region Methods
        /// <summary>
        /// Builds a new Scaling from scratch instead of editing the old one. An axis whose factor
        /// is zero, negative or NaN is therefore left out entirely, and Z is also left out when it
        /// is not enabled.
        /// </summary>
        public void Apply()
        {
            var scaling = new Scaling();
            if (scaleFactorX > 0)
            {
                // Stores factor × unit factor as the pixel length. Keeping the unit string as
                // DefaultUnitFormat lets InitializeProperties pick the same unit the next time the
                // dialog is built.
                scaling["X"] = new DistanceUnitItem(DistanceUnitItem.GetUnitFactor(ScaleUnitXString) * scaleFactorX);
                scaling["X"].DefaultUnitFormat = ScaleUnitXString;
            }

            if (scaleFactorY > 0)
            {
                scaling["Y"] = new DistanceUnitItem(DistanceUnitItem.GetUnitFactor(ScaleUnitYString) * scaleFactorY);
                scaling["Y"].DefaultUnitFormat = ScaleUnitYString;
            }

            if (isScaleZEnabled && scaleFactorZ > 0)
            {
                scaling["Z"] = new DistanceUnitItem(DistanceUnitItem.GetUnitFactor(ScaleUnitZString) *scaleFactorZ);
                scaling["Z"].DefaultUnitFormat = ScaleUnitZString;
            }

            var imageDocument = infoView.Data as ImageDocument;
            if (imageDocument != null)
            {
                // The order of these steps is: replace the scaling, announce it, flag the metadata
                // as modified, then recompute measurements with the same Scaling object.
                imageDocument.Metadata.Scaling = scaling;
                imageDocument.RaisePropertyChanged("Scaling");
                imageDocument.IsMetadataModified = true;
                FeatureMeasurer.SetMeasurementsInNewScaling(imageDocument,scaling);
            }
        }

        /// <summary>
        /// Returns the stored distance expressed in the requested unit. A null item or an unmatched
        /// enum value gives NaN, and Apply later drops that axis because NaN &gt; 0 is false.
        /// </summary>
        private static double GetScaleValueForUnit(DistanceUnitItem unitItem, ScalingMeasuredUnit scaleUnit)
        {
            if (unitItem == null)
            {
                return Double.NaN;
            }
            switch (scaleUnit)
            {
                case ScalingMeasuredUnit.Meters:
                    return unitItem.TotalMeters;
                case ScalingMeasuredUnit.Centimeters:
                    return unitItem.TotalCentimeters;
                case ScalingMeasuredUnit.Millimeters:
                    return unitItem.TotalMillimeters;
                case ScalingMeasuredUnit.Micrometers:
                    return unitItem.TotalMicrometers;
                case ScalingMeasuredUnit.Nanometers:
                    return unitItem.TotalNanometers;
                case ScalingMeasuredUnit.Inches:
                    return unitItem.TotalInches;
                case ScalingMeasuredUnit.Mils:
                    return unitItem.TotalMils;
                default:
                    return Double.NaN;
            }
        }

        /// <summary>
        /// Accepts several spellings for micrometers and inches. Any other string, including null
        /// or empty, falls back to Micrometer.
        /// </summary>
        private static ScalingMeasuredUnit GetScalingMeasuredUnit(string unit)
        {
            switch (unit)
            {

                case "m":
                    return ScalingMeasuredUnit.Meters;
                case "cm":
                    return ScalingMeasuredUnit.Centimeters;
                case "mm":
                    return ScalingMeasuredUnit.Millimeters;
                case "u":
                case "um":
                case "µ":
                case "µm":
                    return ScalingMeasuredUnit.Micrometers;
                case "nm":
                    return ScalingMeasuredUnit.Nanometers;
                case "i":
                case "in":
                case "inch":
                    return ScalingMeasuredUnit.Inches;
                case "mil":
                    return ScalingMeasuredUnit.Mils;
                default:
                    return ScalingMeasuredUnit.Micrometers;
            }
        }

        /// <summary>
        /// Gives one canonical spelling per unit. Each result maps back to the same enum in
        /// GetScalingMeasuredUnit, so a DefaultUnitFormat written by Apply round-trips. Unmatched
        /// values fall back to "um".
        /// </summary>
        private static string GetScalingMeasuredUnitString(ScalingMeasuredUnit unit)
        {
            switch (unit)
            {
                case ScalingMeasuredUnit.Meters:
                    return "m";

                case ScalingMeasuredUnit.Centimeters:
                    return "cm";
                
                case ScalingMeasuredUnit.Millimeters: return "mm";

                case ScalingMeasuredUnit.Micrometers: return "um";

                case ScalingMeasuredUnit.Nanometers: return "nm";

                case ScalingMeasuredUnit.Inches: return "inch";
                   
                case ScalingMeasuredUnit.Mils: return "mil";
                
                default:
                    return "um";

            }
        }

        /// <summary>
        /// Fills the fields from the document's current scaling for each axis stored as a
        /// DistanceUnitItem. Axes that are missing or of another type keep their defaults.
        /// </summary>
        private void InitializeProperties(ImageDocument imageDocument)
        {
            if (imageDocument == null)
            {
                return;
            }
            var scaling = imageDocument.Metadata.Scaling;
            var distanceUnitItem = scaling["X"] as DistanceUnitItem;
            if (distanceUnitItem != null)
            {
                // A stored format takes priority. Without one, the First string of the suggested
                // unit pair is used, and an unrecognised string still becomes Micrometer.
                if (string.IsNullOrEmpty(distanceUnitItem.DefaultUnitFormat))
                {
                    var pairUnits = DataSourceAccessor.GetSuggestedDistanceUnitAndFormat(distanceUnitItem);
                    // The unit field is set directly, not through ScaleUnitX, so the setter's
                    // conversion does not run on a factor that has not been read yet.
                    this.scaleUnitX = GetScalingMeasuredUnit(pairUnits.First);
                }
                else
                {
                    this.scaleUnitX = GetScalingMeasuredUnit(distanceUnitItem.DefaultUnitFormat);
                }
                // Reads the distance in the chosen unit. Assigning through the property also
                // raises the ScaleFactorX change notice.
                this.ScaleFactorX = GetScaleValueForUnit(distanceUnitItem,scaleUnitX);
            }
            distanceUnitItem = scaling["Y"] as DistanceUnitItem;
            if (distanceUnitItem != null)
            {
                if (string.IsNullOrEmpty(distanceUnitItem.DefaultUnitFormat))
                {
                    var pairUnits = DataSourceAccessor.GetSuggestedDistanceUnitAndFormat(distanceUnitItem);
                    this.scaleUnitY = GetScalingMeasuredUnit(pairUnits.First);
                }
                else
                {
                    this.scaleUnitY = GetScalingMeasuredUnit(distanceUnitItem.DefaultUnitFormat);
                }
                this.ScaleFactorY = GetScaleValueForUnit(distanceUnitItem, scaleUnitY);
            }
            // Z values are read only for stacks. Otherwise scaleUnitZ and scaleFactorZ keep their
            // defaults, and Apply ignores them because the flag stays false.
            if (imageDocument.Bounds.IsZStack)
            {
                distanceUnitItem = scaling["Z"] as DistanceUnitItem;
                if (distanceUnitItem != null)
                {
                    if (string.IsNullOrEmpty(distanceUnitItem.DefaultUnitFormat))
                    {
                        var pairUnits = DataSourceAccessor.GetSuggestedDistanceUnitAndFormat(distanceUnitItem);
                        this.scaleUnitZ = GetScalingMeasuredUnit(pairUnits.First);
                    }
                    else
                    {
                        this.scaleUnitZ = GetScalingMeasuredUnit(distanceUnitItem.DefaultUnitFormat);
                    }
                    this.ScaleFactorZ = GetScaleValueForUnit(distanceUnitItem, scaleUnitZ);
                }
                // Enabled for every stack, including one without a stored Z entry, so a positive Z
                // factor entered later is still applied.
                this.isScaleZEnabled = true;
            }
        }
        #endregion // Methods
    }
}
