using CyriTix;
using System;

namespace Zenlelio.Micro.Metadata {

    /// <summary>
    /// Metadata of the image dimensions.
    /// </summary>
    public class DimensionsMetadata : MetadataStore {
        /// <summary>
        /// Each part stays null until its getter is first read, so the Has properties report
        /// whether a part has been created or loaded, not whether it holds data.
        /// </summary>
        private DimensionChannelMetadataCollection channels;
        private DimensionTrackMetadataCollection tracks;
        private DimensionsTMetadata dimensionT;
        private DimensionsZMetadata dimensionZ;
        private DimensionsSMetadata dimensionS;
        private DimensionsHMetadata dimensionH;
        private DimensionsIMetadata dimensionI;
        private DimensionsRMetadata dimensionR;
        private DimensionsVMetadata dimensionV;

        /// <summary>
        /// Gets a value indicating whether [contains channels].
        /// </summary>
        /// <value>
        /// <c>true</c> if [contains channels]; otherwise, <c>false</c>.
        /// </value>
        public bool HasChannels {
            get {
                return ((this.channels != null) && (this.channels.Count > 0));
            }
        }

        /// <summary>
        /// Gets the channels.
        /// </summary>
        /// <value>
        /// The channels.
        /// </value>
        public DimensionChannelMetadataCollection Channels {
            get {
                // Reading Channels creates an empty collection, which makes HasChannels stay false
                // until an item is added.
                if (this.channels == null) {
                    this.channels = new DimensionChannelMetadataCollection();
                }

                return this.channels;
            }
        }

        /// <summary>
        /// Gets a value indicating whether this instance has tracks.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance has tracks; otherwise, <c>false</c>.
        /// </value>
        public bool HasTracks {
            get {
                return ((this.tracks != null) && (this.tracks.Count > 0));
            }
        }

        /// <summary>
        /// Gets the tracks.
        /// </summary>
        /// <value>
        /// The tracks.
        /// </value>
        public DimensionTrackMetadataCollection Tracks {
            get {
                if (this.tracks == null) {
                    this.tracks = new DimensionTrackMetadataCollection();
                }

                return this.tracks;
            }
        }

        /// <summary>
        /// Gets a value indicating whether this instance has T.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance has T; otherwise, <c>false</c>.
        /// </value>
        public bool HasT {
            get {
                return (this.dimensionT != null);
            }
        }

        /// <summary>
        /// Gets the T.
        /// </summary>
        /// <value>
        /// The T.
        /// </value>
        public DimensionsTMetadata T {
            get {
                // Reading T creates the part, so afterwards HasT is true even if nothing was set;
                // test HasT first to avoid this.
                if (this.dimensionT == null) {
                    this.dimensionT = new DimensionsTMetadata();
                }

                return this.dimensionT;
            }
        }

        /// <summary>
        /// Gets a value indicating whether this instance has Z.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance has Z; otherwise, <c>false</c>.
        /// </value>
        public bool HasZ {
            get {
                return (this.dimensionZ != null);
            }
        }

        /// <summary>
        /// Gets the Z.
        /// </summary>
        /// <value>
        /// The Z.
        /// </value>
        public DimensionsZMetadata Z {
            get {
                if (this.dimensionZ == null) {
                    this.dimensionZ = new DimensionsZMetadata();
                }

                return this.dimensionZ;
            }
        }

        /// <summary>
        /// Gets a value indicating whether this instance has S.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance has S; otherwise, <c>false</c>.
        /// </value>
        public bool HasS {
            get {
                return (this.dimensionS != null);
            }
        }

        /// <summary>
        /// Gets the S.
        /// </summary>
        /// <value>
        /// The S.
        /// </value>
        public DimensionsSMetadata S {
            get {
                if (this.dimensionS == null) {
                    this.dimensionS = new DimensionsSMetadata();
                }

                return this.dimensionS;
            }
        }

        /// <summary>
        /// Gets a value indicating whether this instance has H.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance has H; otherwise, <c>false</c>.
        /// </value>
        public bool HasH {
            get {
                return (this.dimensionH != null);
            }
        }

        /// <summary>
        /// Gets the H.
        /// </summary>
        /// <value>
        /// The H.
        /// </value>
        public DimensionsHMetadata H {
            get {
                if (this.dimensionH == null) {
                    this.dimensionH = new DimensionsHMetadata();
                }

                return this.dimensionH;
            }
        }

        /// <summary>
        /// Gets a value indicating whether this instance has I.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance has I; otherwise, <c>false</c>.
        /// </value>
        public bool HasI {
            get {
                return (this.dimensionI != null);
            }
        }

        /// <summary>
        /// Gets the I.
        /// </summary>
        /// <value>
        /// The I.
        /// </value>
        public DimensionsIMetadata I {
            get {
                if (this.dimensionI == null) {
                    this.dimensionI = new DimensionsIMetadata();
                }

                return this.dimensionI;
            }
        }

        /// <summary>
        /// Gets a value indicating whether this instance has R.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance has R; otherwise, <c>false</c>.
        /// </value>
        public bool HasR {
            get {
                return (this.dimensionR != null);
            }
        }

        /// <summary>
        /// Gets the R.
        /// </summary>
        /// <value>
        /// The R.
        /// </value>
        public DimensionsRMetadata R {
            get {
                if (this.dimensionR == null) {
                    this.dimensionR = new DimensionsRMetadata();
                }

                return this.dimensionR;
            }
        }

        /// <summary>
        /// Gets a value indicating whether this instance has V.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance has V; otherwise, <c>false</c>.
        /// </value>
        public bool HasV {
            get {
                return (this.dimensionV != null);
            }
        }

        /// <summary>
        /// Gets the V.
        /// </summary>
        /// <value>
        /// The V.
        /// </value>
        public DimensionsVMetadata V {
            get {
                if (this.dimensionV == null) {
                    this.dimensionV = new DimensionsVMetadata();
                }

                return this.dimensionV;
            }
        }

        /// <summary>
        /// Clears dimension r.
        /// </summary>
        public void ClearR() {
            this.dimensionR = null;
        }

        /// <summary>
        /// Clears dimension h.
        /// </summary>
        public void ClearH() {
            this.dimensionH = null;
        }

        /// <summary>
        /// Clears dimension v.
        /// </summary>
        public void ClearV() {
            this.dimensionV = null;
        }

        /// <summary>
        /// Clones this instance.
        /// </summary>
        /// <returns>
        /// The cloned instance.
        /// </returns>
        public new DimensionsMetadata Clone() {
            DimensionsMetadata result = new DimensionsMetadata();
            this.AddClonedItems(result);
            return result;
        }

        /// <summary>
        /// Synchronizes from.
        /// </summary>
        /// <param name="imageContainer">The image container.</param>
        /// <param name="bounds">The bounds.</param>
        public void SynchronizeFrom(IImageContainer imageContainer, SubsetBounds bounds) {
            // Channels are always synchronized, which creates the collection if it did not exist
            // yet.
            this.Channels.SynchronizeFrom(imageContainer, bounds);

            // Only a part already present is synchronized from the container here; the later steps
            // may still create it.
            if (this.HasT) {
                this.T.SynchronizeFrom(imageContainer);
            }

            // With at least one time point and no valid data, a "TimeStamps" attachment, when
            // present, is taken as the time positions. Reading T here creates the part.
            if ((imageContainer.Bounds.SizeT > 0) && !this.T.HasValidData && (imageContainer.Attachments.Count > 0)) {
                BinaryData b = imageContainer.Attachments.Find("TimeStamps");
                if (b != null) {
                    this.T.Positions.BinaryList.Data = b;
                }
            }

            // Fallback for two or more time points: the step is derived from the acquisition times
            // of the first and last planes.
            if ((imageContainer.Bounds.SizeT > 1) && !this.T.HasValidData) {
                int scount = imageContainer.SubBlocks.Count;
                if (scount > 0) {
                    SubsetBounds sb = new SubsetBounds();
                    sb.StartT = imageContainer.Bounds.StartT;

                    SubsetBounds eb = new SubsetBounds();
                    // The last plane lies at StartT + SizeT - 1; e.g. StartT 0 and SizeT 10 gives
                    // index 9.
                    eb.StartT = (imageContainer.Bounds.StartT + imageContainer.Bounds.SizeT) - 1;

                    ImageAccessor sa = imageContainer.CreateAccessor(sb);
                    ImageAccessor ea = imageContainer.CreateAccessor(eb);
                    DateTime st = sa.AcquisitionTime;
                    DateTime et = ea.AcquisitionTime;

                    TimeSpan df = et - st;
                    // A zero or negative span, e.g. equal or reversed times, leaves start time and
                    // increment unset.
                    if (df.TotalMilliseconds > 0) {
                        double d = 0.0d;
                        if (imageContainer.Bounds.SizeT > 1) {
                            // The span is divided into SizeT - 1 gaps; e.g. 9000 ms across 10
                            // points gives 1000 ms per step. The else branch is not reached
                            // because SizeT > 1 was already checked.
                            d = df.TotalMilliseconds / (imageContainer.Bounds.SizeT - 1);
                        } else {
                            d = df.TotalMilliseconds;
                        }

                        this.T.StartTime = st;
                        // Increment is stored in seconds, hence the division of the millisecond
                        // value by 1000; 1000 ms becomes 1.0.
                        this.T.Positions.Interval.Increment = d / 1000.0d;
                    }
                }
            }

            if (this.HasZ) {
                this.Z.SynchronizeFrom(imageContainer);
            }

            // Same derivation for focus: needs two or more planes and no valid Z data.
            if ((imageContainer.Bounds.SizeZ > 1) && !this.Z.HasValidData) {
                int scount = imageContainer.SubBlocks.Count;
                if (scount > 0) {
                    SubsetBounds sb = new SubsetBounds();
                    sb.StartZ = imageContainer.Bounds.StartZ;

                    SubsetBounds eb = new SubsetBounds();
                    eb.StartZ = (imageContainer.Bounds.StartZ + imageContainer.Bounds.SizeZ) - 1;

                    ImageAccessor sa = imageContainer.CreateAccessor(sb);
                    ImageAccessor ea = imageContainer.CreateAccessor(eb);
                    double st = sa.FocusPosition;
                    double et = ea.FocusPosition;

                    // If either plane has no focus position (NaN), no step is derived.
                    if (!double.IsNaN(st) && !double.IsNaN(et)) {
                        double d = 0.0d;
                        if (imageContainer.Bounds.SizeZ > 1) {
                            // E.g. positions 10 and 28 over 10 planes give a step of 2 per plane.
                            d = (et - st) / (imageContainer.Bounds.SizeZ - 1);
                        } else {
                            d = et - st;
                        }

                        // Only a positive step is stored, so a stack recorded from top to bottom,
                        // or with equal positions, leaves Z unchanged.
                        if (d > 0) {
                            this.Z.StartPosition = st;
                            this.Z.Positions.Interval.Increment = d;
                        }
                    }
                }
            }

            if (this.HasR) {
                this.R.SynchronizeFrom(imageContainer);
            }

            if (this.HasI) {
                this.I.SynchronizeFrom(imageContainer);
            }
        }

        /// <summary>
        /// Adds the cloned items.
        /// </summary>
        /// <param name="store">The target store.</param>
        protected override void AddClonedItems(MetadataStore store) {
            // Each part present is cloned into the target; parts that are null stay null, so the
            // clone keeps the same Has results.
            base.AddClonedItems(store);

            DimensionsMetadata d = store as DimensionsMetadata;
            if (d != null) {
                if (this.channels != null) {
                    d.channels = this.channels.Clone();
                }

                if (this.tracks != null) {
                    d.tracks = this.tracks.Clone();
                }

                if (this.dimensionZ != null) {
                    d.dimensionZ = this.dimensionZ.Clone();
                }

                if (this.dimensionT != null) {
                    d.dimensionT = this.dimensionT.Clone();
                }

                if (this.dimensionS != null) {
                    d.dimensionS = this.dimensionS.Clone();
                }

                if (this.dimensionH != null) {
                    d.dimensionH = this.dimensionH.Clone();
                }

                if (this.dimensionI != null) {
                    d.dimensionI = this.dimensionI.Clone();
                }

                if (this.dimensionR != null) {
                    d.dimensionR = this.dimensionR.Clone();
                }

                if (this.dimensionV != null) {
                    d.dimensionV = this.dimensionV.Clone();
                }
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
            // The base class gets the first chance; its elements are never handled again here.
            if (base.LoadSingleElement(storage)) {
                return true;
            }

            bool r = true;
            switch (storage.Name) {
            case "Channels":
                // The getters create the part before loading, so a loaded element always makes its
                // Has property true.
                storage.LoadElementData(this.Channels);
                break;
            case "Tracks":
                storage.LoadElementData(this.Tracks);
                break;
            case "T":
                storage.LoadElementData(this.T);
                break;
            case "Z":
                storage.LoadElementData(this.Z);
                break;
            case "S":
                storage.LoadElementData(this.S);
                break;
            case "H":
                storage.LoadElementData(this.H);
                break;
            case "I":
                storage.LoadElementData(this.I);
                break;
            case "R":
                storage.LoadElementData(this.R);
                break;
            case "V":
                storage.LoadElementData(this.V);
                break;
            default:
                r = false;
                break;
            }

            return r;
        }

        /// <summary>
        /// Saves to XML core.
        /// </summary>
        /// <param name="st">The storage.</param>
        protected override void SaveToXmlCore(IXStorage st) {
            base.SaveToXmlCore(st);

            // Channels and tracks are written only when they hold items; otherwise any existing
            // element is removed.
            st.SaveElementDataOrRemoveElement("Channels", this.channels, this.HasChannels);
            st.SaveElementDataOrRemoveElement("Tracks", this.tracks, this.HasTracks);
            // The dimension parts are written when present and removed when null, without checking
            // their contents.
            st.SaveElementDataOrRemoveElement("T", this.dimensionT);
            st.SaveElementDataOrRemoveElement("Z", this.dimensionZ);
            st.SaveElementDataOrRemoveElement("S", this.dimensionS);
            st.SaveElementDataOrRemoveElement("H", this.dimensionH);
            st.SaveElementDataOrRemoveElement("I", this.dimensionI);
            st.SaveElementDataOrRemoveElement("R", this.dimensionR);
            st.SaveElementDataOrRemoveElement("V", this.dimensionV);
        }

        /// <summary>
        /// Clears the core.
        /// </summary>
        protected override void ClearCore() {
            base.ClearCore();

            // Everything is set to null instead of being emptied, so after clearing every Has
            // property is false.
            this.channels = null;
            this.tracks = null;
            this.dimensionT = null;
            this.dimensionZ = null;
            this.dimensionS = null;
            this.dimensionH = null;
            this.dimensionI = null;
            this.dimensionR = null;
            this.dimensionV = null;
        }

        /// <summary>
        /// Gets the schema path.
        /// </summary>
        /// <returns>
        /// The schema path.
        /// </returns>
        protected override string[] GetSchemaPath() {
            // This name places the store in the schema; renaming it changes where it is looked up.
            return new string[] { "Dimensions" };
        }
    }
}
