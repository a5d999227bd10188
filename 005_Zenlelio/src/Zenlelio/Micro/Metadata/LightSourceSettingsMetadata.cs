/*
 * Holds the settings of one light source as used by a channel. Wavelength, attenuation, intensity
 * text, flash duration and the TIRF values sit in the base metadata store by element name. The
 * reference to the instrument's light source is a separate, lazily created field, persisted as a
 * "LightSource" element, deep-copied on Clone and resolved through GetLightSource. The Get*Info
 * methods turn the TIRF values into localized display text and return an empty string when the
 * needed value is missing.
 */
namespace Zenlelio.Micro.Metadata
{
    using System.Globalization;
    using Utilities;

    public class LightSourceSettingsMetadata : MetadataStore
    {
        /// <summary>
        /// Null until it is read through LightSourceRef or loaded; HasLightSourceRef, cloning and
        /// saving all use the field directly, so none of them creates the reference.
        /// </summary>
        private ObjectReference lightSourceRef;

        public bool HasLightSourceRef
        {
            // True only for a reference whose Id is non-empty.
            get { return this.lightSourceRef != null && string.IsNullOrEmpty(this.lightSourceRef.Id) == false; }
        }

        public ObjectReference LightSourceRef
        {
            get
            {
                if (this.lightSourceRef == null)
                {
                    this.lightSourceRef = new ObjectReference();
                }

                return this.lightSourceRef;
            }

            set
            {
                this.lightSourceRef = value;
            }
        }

        public double Wavelength
        {
            get
            {
                // NaN is returned for each numeric value of this store whose element is absent.
                return this.GetValue("Wavelength", double.NaN);
            }

            set
            {
                this.SetValue("Wavelength", value);
            }
        }

        public double Attenuation
        {
            get
            {
                return this.GetValue("Attenuation", double.NaN);
            }

            set
            {
                this.SetValue("Attenuation", value);
            }
        }

        public string Intensity
        {
            get
            {
                // The empty string is returned when no Intensity element exists.
                return this.GetValue("Intensity", string.Empty);
            }

            set
            {
                this.SetValue("Intensity", value);
            }
        }

        public double FlashDuration
        {
            get
            {
                return this.GetValue("FlashDuration", double.NaN);
            }

            set
            {
                this.SetValue("FlashDuration", value);
            }
        }
        
        public bool HasTIRFAngle
        {
            get
            {
                // The TIRF values fall back to NaN or false, so these Has* checks are what tell a
                // stored value from its default.
                return this.HasValue("TIRFAngle");
            }
        }

        public double TIRFAngle
        {
            get
            {
                return this.GetValue("TIRFAngle", double.NaN);
            }
            set
            {
                this.SetValue("TIRFAngle", value);
            }
        }
        
        public bool HasTIRFDepthOfPenetration
        {
            get
            {
                return this.HasValue("TIRFDepthOfPenetration");
            }
        }

        public double TIRFDepthOfPenetration
        {
            get
            {
                return this.GetValue("TIRFDepthOfPenetration", double.NaN);
            }
            set
            {
                this.SetValue("TIRFDepthOfPenetration", value);
            }
        }
        
        public bool HasIsTIRFCalibrated
        {
            get
            {
                return this.HasValue("IsTIRFCalibrated");
            }
        }

        public bool IsTIRFCalibrated
        {
            get
            {
                return this.GetValue("IsTIRFCalibrated", false);
            }
            set
            {
                this.SetValue("IsTIRFCalibrated", value);
            }
        }
        
        /// <summary>
        /// Returns null without a reference that has an Id, without instrument metadata, or when
        /// the instrument has no light sources; the Id lookup itself is handed to the instrument's
        /// collection.
        /// </summary>
        public InstrumentLightSourceMetadata GetLightSource(InstrumentMetadata instrumentMetadata)
        {
            if (this.HasLightSourceRef && instrumentMetadata != null && instrumentMetadata.HasLightSources)
            {
                return instrumentMetadata.LightSources.Find(this.lightSourceRef.Id);
            }

            return null;
        }

        public new LightSourceSettingsMetadata Clone()
        {
            LightSourceSettingsMetadata clone = new LightSourceSettingsMetadata();
            this.AddClonedItems(clone);
            return clone;
        }

        /// <summary>
        /// Formats the angle with two decimals in the current culture and appends the localized
        /// degree sign, so 12.5 gives "12.50°" where a period is the decimal separator. A missing
        /// angle reads as NaN and gives the empty string.
        /// </summary>
        public string GetTIRFAngleInfo()
        {
            double angle = this.TIRFAngle;
            if (!double.IsNaN(angle)) {
                return angle.ToString("N2", CultureInfo.CurrentCulture) + Localizer.Instance.GetString("LightSourceSettingsMetadata_DegreeSign", "°");
            }

            return string.Empty;
        }

        /// <summary>
        /// Angles at or below -45 map to Left, at or above 45 to Right, and anything in between to
        /// Epi: -60 gives Left, 10 gives Epi and exactly 45 gives Right. A missing angle reads as
        /// NaN and gives the empty string.
        /// </summary>
        public string GetTIRFIlluminationDirection()
        {
            double angle = this.TIRFAngle;
            if (!double.IsNaN(angle)) {
                if (angle <= -45.0) {
                    return Localizer.Instance.GetString("LightSourceSettingsMetadata_TIRFDirectionLeft", "Left");
                } 
                if (angle >= 45.0) {
                    return Localizer.Instance.GetString("LightSourceSettingsMetadata_TIRFDirectionRight", "Right");
                } 
                // After the two checks above, this condition holds for every non-NaN angle.
                if (angle > -45.0 && angle < 45.0) {
                    return Localizer.Instance.GetString("LightSourceSettingsMetadata_TIRFDirectionEpi", "Epi");
                }
            }

            return string.Empty;
        }

        /// <summary>
        /// Requires a stored value. A depth close to 99999, compared through
        /// DoubleUtility.AreClose, shows as the localized Infinity text; any other number shows
        /// with two decimals, so 150 gives "150.00". A stored NaN gives the empty string.
        /// </summary>
        public string GetTIRFDepthOfPenetrationInfo()
        {
            if (this.HasTIRFDepthOfPenetration)
            {
                double dop = this.TIRFDepthOfPenetration;
                // Checked before the number is formatted, so this value never appears as digits.
                if (DoubleUtility.AreClose(dop, 99999))
                {
                    return Localizer.Instance.GetString("LightSourceSettingsMetadata_Infinity", "Infinity");
                }
                if (!double.IsNaN(dop))
                {
                    return dop.ToString("N2", CultureInfo.CurrentCulture);
                }
            }
            return string.Empty;
        }

        public string GetTIRFCalibrationStateInfo()
        {
            // Three outcomes: no stored flag gives empty text, true gives the localized Calibrated
            // text, and false the localized Not Calibrated text.
            if (this.HasIsTIRFCalibrated)
            {
                if (this.IsTIRFCalibrated)
                {
                    return Localizer.Instance.GetString("LightSourceSettingsMetadata_Calibrated", "Calibrated");
                }
                return Localizer.Instance.GetString("LightSourceSettingsMetadata_NotCalibrated", "Not Calibrated");
            }
            return string.Empty;
        }

        protected override void AddClonedItems(MetadataStore store)
        {
            base.AddClonedItems(store);
            LightSourceSettingsMetadata clone = store as LightSourceSettingsMetadata;
            // Without a reference the clone keeps null, so an absent reference does not become an
            // empty one.
            if (clone != null && this.lightSourceRef != null)
            {
                clone.lightSourceRef = this.lightSourceRef.Clone();
            }
        }

        protected override bool LoadSingleElement(IXStorage st1)
        {
            if (base.LoadSingleElement(st1))
            {
                return true;
            }

            bool result = true;
            switch (st1.Name)
            {
                case "LightSource":
                    // Goes through the getter so that the reference exists before its data is
                    // loaded into it.
                    st1.LoadElementData(this.LightSourceRef);
                    break;

                default:
                    result = false;
                    break;
            }

            return result;
        }

        protected override void SaveToXmlCore(IXStorage st)
        {
            base.SaveToXmlCore(st);
            // Passes the field, so saving never creates an empty reference.
            st.SaveElementDataOrRemoveElement("LightSource", this.lightSourceRef);
        }

        protected override string[] GetSchemaPath()
        {
            return new[] { "LightSourceSettings" };
        }
    }
}
