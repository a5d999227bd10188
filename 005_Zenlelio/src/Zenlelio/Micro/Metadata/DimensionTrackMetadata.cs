using CyriTix;

namespace Zenlelio.Micro.Metadata {

    using System.Collections.Specialized;
    using System.Collections.ObjectModel;
    using Zenlelio.Micro;

    /// <summary>
    /// Metadata of a single acquisition track.
    /// </summary>
    public class DimensionTrackMetadata : MetadataStore {
        /// <summary>
        /// Channel references are kept in load order; duplicates are not filtered, so a repeated id
        /// yields the same channel twice from GetChannels.
        /// </summary>
        private StringCollection channelRefs = new StringCollection();
        /// <summary>
        /// A new or cleared track uses "1" as its identifier, while loading from XML without an Id
        /// attribute leaves it empty instead.
        /// </summary>
        private string id = "1";

        /// <summary>
        /// Gets or sets the identifier.
        /// </summary>
        /// <value>
        /// The identifier.
        /// </value>
        public string Id {
            get {
                return this.id;
            }

            set {
                this.id = value;
            }
        }

        /// <summary>
        /// Gets a value indicating whether [contains channel references].
        /// </summary>
        /// <value>
        /// <c>true</c> if [contains channel references]; otherwise, <c>false</c>.
        /// </value>
        public bool HasChannelRefs {
            get {
                // The null check guards against the field being replaced; ClearCore always assigns
                // a new collection, so in practice only the count decides.
                return ((this.channelRefs != null) && (this.channelRefs.Count > 0));
            }
        }

        /// <summary>
        /// Gets the channel refs.
        /// </summary>
        /// <value>
        /// The channel refs.
        /// </value>
        public StringCollection ChannelRefs {
            get {
                return this.channelRefs;
            }
        }

        /// <summary>
        /// Gets the channels.
        /// </summary>
        /// <param name="dimensionsMetadata">The dimensions metadata.</param>
        /// <returns>
        /// The referenced channels.
        /// </returns>
        public Collection<DimensionChannelMetadata> GetChannels(DimensionsMetadata dimensionsMetadata) {
            Collection<DimensionChannelMetadata> result = new Collection<DimensionChannelMetadata>();
            // Returns an empty collection rather than null when there are no references, no
            // dimensions or no channels, so callers can iterate without checks.
            if (this.HasChannelRefs && (dimensionsMetadata != null) && dimensionsMetadata.HasChannels) {
                foreach (string id in this.channelRefs) {
                    // Ids with no matching channel are skipped silently, so the result can be
                    // shorter than the reference list.
                    DimensionChannelMetadata channel = dimensionsMetadata.Channels.Find(id);
                    if (channel != null) {
                        result.Add(channel);
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Gets the illumination wavelength.
        /// </summary>
        /// <param name="dimensionsMetadata">The dimensions metadata.</param>
        /// <returns>
        /// The first non-empty value of the referenced channels.
        /// </returns>
        public string GetIlluminationWavelength(DimensionsMetadata dimensionsMetadata) {
            // All getters below scan the referenced channels in reference order and return the
            // first usable value, so the order of ChannelRefs decides which channel wins.
            Collection<DimensionChannelMetadata> c = this.GetChannels(dimensionsMetadata);
            foreach (DimensionChannelMetadata ch in c) {
                // The wavelength is turned into text with the current culture, so the decimal
                // separator of the result follows the thread settings.
                string result = ch.IlluminationWavelength.ToString();
                if (!string.IsNullOrEmpty(result)) {
                    return result;
                }
            }

            return string.Empty;
        }

        /// <summary>
        /// Gets the detection wavelength.
        /// </summary>
        /// <param name="dimensionsMetadata">The dimensions metadata.</param>
        /// <returns>
        /// The first non-empty value of the referenced channels.
        /// </returns>
        public string GetDetectionWavelength(DimensionsMetadata dimensionsMetadata) {
            Collection<DimensionChannelMetadata> c = this.GetChannels(dimensionsMetadata);
            foreach (DimensionChannelMetadata ch in c) {
                string result = ch.DetectionWavelength.ToString();
                if (!string.IsNullOrEmpty(result)) {
                    return result;
                }
            }

            return string.Empty;
        }

        /// <summary>
        /// Gets the reflector.
        /// </summary>
        /// <param name="dimensionsMetadata">The dimensions metadata.</param>
        /// <returns>
        /// The first non-empty value of the referenced channels.
        /// </returns>
        public string GetReflector(DimensionsMetadata dimensionsMetadata) {
            Collection<DimensionChannelMetadata> c = this.GetChannels(dimensionsMetadata);
            foreach (DimensionChannelMetadata ch in c) {
                string result = ch.Reflector;
                if (!string.IsNullOrEmpty(result)) {
                    return result;
                }
            }

            return string.Empty;
        }

        /// <summary>
        /// Gets the beam splitters.
        /// </summary>
        /// <param name="dimensionsMetadata">The dimensions metadata.</param>
        /// <param name="instrumentMetadata">The instrument metadata.</param>
        /// <returns>
        /// The first non-empty value of the referenced channels.
        /// </returns>
        public string GetBeamSplitters(DimensionsMetadata dimensionsMetadata, InstrumentMetadata instrumentMetadata) {
            Collection<DimensionChannelMetadata> c = this.GetChannels(dimensionsMetadata);
            foreach (DimensionChannelMetadata ch in c) {
                string result = ch.GetBeamSplitters(instrumentMetadata);
                if (!string.IsNullOrEmpty(result)) {
                    return result;
                }
            }

            return string.Empty;
        }

        /// <summary>
        /// Gets the beam splitter emission wavelength.
        /// </summary>
        /// <param name="dimensionsMetadata">The dimensions metadata.</param>
        /// <param name="instrumentMetadata">The instrument metadata.</param>
        /// <returns>
        /// The first non-empty value of the referenced channels.
        /// </returns>
        public string GetBeamSplitterEmissionWavelength(DimensionsMetadata dimensionsMetadata, InstrumentMetadata instrumentMetadata) {
            Collection<DimensionChannelMetadata> c = this.GetChannels(dimensionsMetadata);
            foreach (DimensionChannelMetadata ch in c) {
                string result = ch.GetBeamSplitterEmissionWavelength(instrumentMetadata);
                if (!string.IsNullOrEmpty(result)) {
                    return result;
                }
            }

            return string.Empty;
        }

        /// <summary>
        /// Gets the beam splitter excitation wavelength.
        /// </summary>
        /// <param name="dimensionsMetadata">The dimensions metadata.</param>
        /// <param name="instrumentMetadata">The instrument metadata.</param>
        /// <returns>
        /// The first non-empty value of the referenced channels.
        /// </returns>
        public string GetBeamSplitterExcitationWavelength(DimensionsMetadata dimensionsMetadata, InstrumentMetadata instrumentMetadata) {
            Collection<DimensionChannelMetadata> c = this.GetChannels(dimensionsMetadata);
            foreach (DimensionChannelMetadata ch in c) {
                string result = ch.GetBeamSplitterExcitationWavelength(instrumentMetadata);
                if (!string.IsNullOrEmpty(result)) {
                    return result;
                }
            }

            return string.Empty;
        }

        /// <summary>
        /// Gets the contrast method.
        /// </summary>
        /// <param name="dimensionsMetadata">The dimensions metadata.</param>
        /// <returns>
        /// The first non-empty value of the referenced channels.
        /// </returns>
        public string GetContrastMethod(DimensionsMetadata dimensionsMetadata) {
            Collection<DimensionChannelMetadata> c = this.GetChannels(dimensionsMetadata);
            foreach (DimensionChannelMetadata ch in c) {
                // The flag is tested before the value is read, so channels without a contrast
                // method are passed over instead of yielding a default.
                if (ch.HasContrastMethod) {
                    string result = ch.ContrastMethod;
                    if (!string.IsNullOrEmpty(result)) {
                        return result;
                    }
                }
            }

            return string.Empty;
        }

        /// <summary>
        /// Gets the light source intensity.
        /// </summary>
        /// <param name="dimensionsMetadata">The dimensions metadata.</param>
        /// <returns>
        /// The first non-empty value of the referenced channels.
        /// </returns>
        public string GetLightSourceIntensity(DimensionsMetadata dimensionsMetadata) {
            Collection<DimensionChannelMetadata> c = this.GetChannels(dimensionsMetadata);
            foreach (DimensionChannelMetadata ch in c) {
                string result = ch.LightSourceIntensity;
                if (!string.IsNullOrEmpty(result)) {
                    return result;
                }
            }

            return string.Empty;
        }

        /// <summary>
        /// Gets the flash duration.
        /// </summary>
        /// <param name="dimensionsMetadata">The dimensions metadata.</param>
        /// <returns>
        /// The first valid value of the referenced channels.
        /// </returns>
        public double GetFlashDuration(DimensionsMetadata dimensionsMetadata) {
            Collection<DimensionChannelMetadata> c = this.GetChannels(dimensionsMetadata);
            foreach (DimensionChannelMetadata ch in c) {
                double result = ch.FlashDuration;
                // NaN marks an unset duration; a stored zero counts as valid and ends the search.
                if (!double.IsNaN(result)) {
                    return result;
                }
            }

            return double.NaN;
        }

        /// <summary>
        /// Gets the pinhole size string.
        /// </summary>
        /// <param name="dimensionsMetadata">The dimensions metadata.</param>
        /// <returns>
        /// The first non-empty value of the referenced channels.
        /// </returns>
        public string GetPinholeSizeString(DimensionsMetadata dimensionsMetadata) {
            Collection<DimensionChannelMetadata> c = this.GetChannels(dimensionsMetadata);
            foreach (DimensionChannelMetadata ch in c) {
                string result = ch.PinholeSizeString;
                if (!string.IsNullOrEmpty(result)) {
                    return result;
                }
            }

            return string.Empty;
        }

        /// <summary>
        /// Gets the laser blanking.
        /// </summary>
        /// <param name="dimensionsMetadata">The dimensions metadata.</param>
        /// <returns>
        /// The laser blanking of the first channel with laser scan info.
        /// </returns>
        public double GetLaserBlanking(DimensionsMetadata dimensionsMetadata) {
            Collection<DimensionChannelMetadata> c = this.GetChannels(dimensionsMetadata);
            foreach (DimensionChannelMetadata ch in c) {
                // Only the first channel with laser scan info is used, even when its blanking
                // value is NaN; later channels are not consulted.
                if (ch.HasLaserScanInfo) {
                    // NaN is returned when no referenced channel carries laser scan info.
                    return ch.LaserScanInfo.LaserBlanking;
                }
            }

            return double.NaN;
        }

        /// <summary>
        /// Gets the laser intensity.
        /// </summary>
        /// <param name="dimensionsMetadata">The dimensions metadata.</param>
        /// <param name="information">The information.</param>
        /// <returns>
        /// The first non-empty value of the referenced channels.
        /// </returns>
        public string GetLaserIntensity(DimensionsMetadata dimensionsMetadata, InformationMetadata information) {
            Collection<DimensionChannelMetadata> c = this.GetChannels(dimensionsMetadata);
            foreach (DimensionChannelMetadata ch in c) {
                string result = ch.GetLaserIntensity(information);
                if (!string.IsNullOrEmpty(result)) {
                    return result;
                }
            }

            return string.Empty;
        }

        /// <summary>
        /// Gets the laser bleach intensity.
        /// </summary>
        /// <param name="dimensionsMetadata">The dimensions metadata.</param>
        /// <returns>
        /// The first non-empty value of the referenced channels.
        /// </returns>
        public string GetLaserBleachIntensity(DimensionsMetadata dimensionsMetadata) {
            Collection<DimensionChannelMetadata> c = this.GetChannels(dimensionsMetadata);
            foreach (DimensionChannelMetadata ch in c) {
                string result = ch.GetLaserBleachIntensity();
                if (!string.IsNullOrEmpty(result)) {
                    return result;
                }
            }

            return string.Empty;
        }

        /// <summary>
        /// Gets the laser wavelengths.
        /// </summary>
        /// <param name="dimensionsMetadata">The dimensions metadata.</param>
        /// <param name="information">The information.</param>
        /// <returns>
        /// The first non-empty value of the referenced channels.
        /// </returns>
        public string GetLaserWavelengths(DimensionsMetadata dimensionsMetadata, InformationMetadata information) {
            Collection<DimensionChannelMetadata> c = this.GetChannels(dimensionsMetadata);
            foreach (DimensionChannelMetadata ch in c) {
                string result = ch.GetLaserWavelengths(information);
                if (!string.IsNullOrEmpty(result)) {
                    return result;
                }
            }

            return string.Empty;
        }

        /// <summary>
        /// Clones this instance.
        /// </summary>
        /// <returns>
        /// The cloned instance.
        /// </returns>
        public new DimensionTrackMetadata Clone() {
            DimensionTrackMetadata result = new DimensionTrackMetadata();
            // The base items are copied first, then the references and identifier, so the clone
            // shares no collection with this instance.
            this.AddClonedItems(result);
            return result;
        }

        /// <summary>
        /// Adds the cloned items.
        /// </summary>
        /// <param name="store">The target store.</param>
        protected override void AddClonedItems(MetadataStore store) {
            base.AddClonedItems(store);

            DimensionTrackMetadata d = store as DimensionTrackMetadata;
            if (d != null) {
                // Strings are copied one by one into the clone's own collection; adding to the
                // clone does not change this instance.
                foreach (string item in this.channelRefs) {
                    d.ChannelRefs.Add(item);
                }

                d.id = this.id;
            }
        }

        /// <summary>
        /// Loads the single element.
        /// </summary>
        /// <param name="storage">The storage.</param>
        /// <returns>
        /// <c>true</c> if the element was handled; otherwise, <c>false</c>.
        /// </returns>
        protected override bool LoadSingleElement(IXStorage storage) {
            bool result = base.LoadSingleElement(storage);
            if (!result) {
                // Only elements the base class did not handle reach this switch; unknown names
                // fall through and report false.
                switch (storage.Name) {
                case "ChannelRefs":
                    foreach (IXStorage stream in storage.GetElements("ChannelRef")) {
                        // A ChannelRef without an Id attribute is still added, as an empty string
                        // that never matches a channel.
                        this.channelRefs.Add(stream.GetAttributeValue("Id", string.Empty));
                    }

                    // True tells the caller the element was consumed so it is not handled again.
                    return true;
                default:
                    break;
                }
            }

            return result;
        }

        /// <summary>
        /// Loads from XML core.
        /// </summary>
        /// <param name="storage">The storage.</param>
        protected override void LoadFromXmlCore(IXStorage storage) {
            base.LoadFromXmlCore(storage);
            // Identifier is read from the element's own attribute after the base load, replacing
            // the default "1".
            this.id = storage.GetAttributeValue("Id", string.Empty);
        }

        /// <summary>
        /// Saves to XML core.
        /// </summary>
        /// <param name="st">The storage.</param>
        protected override void SaveToXmlCore(IXStorage st) {
            base.SaveToXmlCore(st);

            // The ChannelRefs element is written even when the list is empty, giving an empty
            // container element.
            IXStorage refs = st.OpenElement("ChannelRefs");

            foreach (string ch in this.channelRefs) {
                refs.AddElement("ChannelRef").SetAttributeValue("Id", ch);
            }

            st.SetAttributeValue("Id", this.Id);
        }

        /// <summary>
        /// Clears the core.
        /// </summary>
        protected override void ClearCore() {
            base.ClearCore();
            // A new collection is assigned rather than clearing the old one, so a collection
            // handed out earlier by ChannelRefs keeps its old contents.
            this.channelRefs = new StringCollection();
            this.id = "1";
        }

        /// <summary>
        /// Gets the schema path.
        /// </summary>
        /// <returns>
        /// The schema path.
        /// </returns>
        protected override string[] GetSchemaPath() {
            // The schema path is spelled "DimemsionTrack"; changing it would alter where this
            // store is looked up in the schema.
            return new string[] { "DimemsionTrack" };
        }
    }
}
