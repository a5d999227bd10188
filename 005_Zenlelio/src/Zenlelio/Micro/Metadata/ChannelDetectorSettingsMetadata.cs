/*
 * Holds the detector settings of one channel as a metadata store. Most values are read and written
 * by element name through the base GetValue and SetValue calls, each with its own default. The
 * reference to an instrument detector is kept in a separate field instead. That reference is
 * loaded from and saved to a "Detector" child element through the overridden load and save hooks,
 * and is deep-copied by AddClonedItems during Clone. GetDetector resolves it against an
 * InstrumentMetadata object.
 */
namespace Zenlelio.Micro.Metadata
{
    public class ChannelDetectorSettingsMetadata : MetadataStore
    {
        /// <summary>
        /// Stays null until it is first read through DetectorRef or loaded from XML, so
        /// HasDetectorRef and GetDetector can tell an absent reference from an existing one.
        /// </summary>
        private ObjectReference detectorRef;

        public ObjectReference DetectorRef
        {
            // An empty reference is created on first read so callers can set its Id directly and
            // loading can fill it in place; merely reading this property makes detectorRef
            // non-null.
            get
            {
                if (this.detectorRef == null)
                {
                    this.detectorRef = new ObjectReference();
                }

                return this.detectorRef;
            }

            set
            {
                this.detectorRef = value;
            }
        }

        /// <summary>
        /// True only when a reference exists and carries a non-empty Id, so an empty reference
        /// created by the DetectorRef getter still counts as absent.
        /// </summary>
        public bool HasDetectorRef
        {
            get { return this.detectorRef != null && string.IsNullOrEmpty(this.detectorRef.Id) == false; }
        }

        public string BinningString
        {
            get
            {
                // Kept as text, with the empty string returned when no Binning element is stored.
                return this.GetValue("Binning", string.Empty);
            }

            set
            {
                this.SetValue("Binning", value);
            }
        }

        public double Gain
        {
            get
            {
                // NaN is the default for each numeric setting from Gain to PixelMaximum, so
                // callers test a missing value with double.IsNaN rather than by comparing with
                // zero.
                return this.GetValue("Gain", double.NaN);
            }

            set
            {
                this.SetValue("Gain", value);
            }
        }

        public double DigitalGain
        {
            get
            {
                return this.GetValue("DigitalGain", double.NaN);
            }

            set
            {
                this.SetValue("DigitalGain", value);
            }
        }

        public double Offset
        {
            get
            {
                return this.GetValue("Offset", double.NaN);
            }

            set
            {
                this.SetValue("Offset", value);
            }
        }

        public double EMGain
        {
            get
            {
                return this.GetValue("EMGain", double.NaN);
            }

            set
            {
                this.SetValue("EMGain", value);
            }
        }

        public double Voltage
        {
            get
            {
                return this.GetValue("Voltage", double.NaN);
            }

            set
            {
                this.SetValue("Voltage", value);
            }
        }

        public double ReadOutRate
        {
            get
            {
                return this.GetValue("ReadOutRate", double.NaN);
            }

            set
            {
                this.SetValue("ReadOutRate", value);
            }
        }

        public double PixelMaximum
        {
            get
            {
                return this.GetValue("PixelMaximum", double.NaN);
            }

            set
            {
                this.SetValue("PixelMaximum", value);
            }
        }

        public bool HasCameraProcessingMode
        {
            get
            {
                // Lets callers tell a stored value apart from the "None" fallback that
                // CameraProcessingMode returns when nothing is stored.
                return this.HasValue("CameraProcessingMode");
            }
        }

        public string CameraProcessingMode
        {
            get
            {
                return this.GetValue("CameraProcessingMode", "None");
            }


            set
            {
                this.SetValue("CameraProcessingMode", value);
            }
        }

        public bool HasPixelAccuracy
        {
            get
            {
               return this.HasValue("PixelAccuracy");
            }
        }

        public double PixelAccuracy
        {
            get
            {
               // Unlike the settings above, PixelAccuracy and PixelScaleFactor fall back to 0.0
               // rather than NaN, so HasPixelAccuracy and HasPixelScaleFactor are the way to
               // detect a missing value.
               return this.GetValue("PixelAccuracy", 0.0);
            }
            set
            {
               this.SetValue("PixelAccuracy", value);
            }
        }

        public bool HasPixelScaleFactor
        {
            get
            {
                return this.HasValue("PixelScaleFactor");
            }
        }

        public double PixelScaleFactor
        {
            get
            {
                return this.GetValue("PixelScaleFactor", 0.0);
            }
            set
            {
                this.SetValue("PixelScaleFactor", value);
            }
        }

        /// <summary>
        /// Returns null when there is no reference with an Id, no instrument metadata, or an
        /// instrument without detectors; otherwise the lookup by Id is handed to the instrument's
        /// detector collection.
        /// </summary>
        public InstrumentDetectorMetadata GetDetector(InstrumentMetadata instrumentMetadata)
        {
            if (this.HasDetectorRef && instrumentMetadata != null && instrumentMetadata.HasDetectors)
            {
                return instrumentMetadata.Detectors.Find(this.detectorRef.Id);
            }

            return null;
        }

        /// <summary>
        /// Hides the base Clone to return the concrete type; the fresh instance is filled by the
        /// virtual AddClonedItems chain, which copies the base items first.
        /// </summary>
        public new ChannelDetectorSettingsMetadata Clone()
        {
            ChannelDetectorSettingsMetadata clone = new ChannelDetectorSettingsMetadata();
            this.AddClonedItems(clone);
            return clone;
        }

        protected override void AddClonedItems(MetadataStore store)
        {
            base.AddClonedItems(store);
            ChannelDetectorSettingsMetadata clone = store as ChannelDetectorSettingsMetadata;
            // Without a reference the clone's field keeps its null default, so an absent reference
            // stays absent instead of becoming an empty one.
            if (clone != null && this.detectorRef != null)
            {
                clone.detectorRef = this.detectorRef.Clone();
            }
        }

        protected override bool LoadSingleElement(IXStorage st1)
        {
            // Elements that the base store recognises are consumed here first; only the remaining
            // ones reach the switch below.
            if (base.LoadSingleElement(st1))
            {
                return true;
            }

            bool result = true;
            switch (st1.Name)
            {
                case "Detector":
                    // Goes through the DetectorRef getter so that a missing reference object is
                    // created before its data is loaded into it.
                    st1.LoadElementData(this.DetectorRef);
                    break;

                default:
                    // Returning false reports the element as not handled by this class.
                    result = false;
                    break;
            }

            return result;
        }

        protected override void SaveToXmlCore(IXStorage st)
        {
            base.SaveToXmlCore(st);
            // Passes the raw field rather than DetectorRef, because the getter would create an
            // empty reference merely by saving.
            st.SaveElementDataOrRemoveElement("Detector", this.detectorRef);
        }

        protected override string[] GetSchemaPath()
        {
            return new[] { "ChannelDetectorSettings" };
        }
    }
}
