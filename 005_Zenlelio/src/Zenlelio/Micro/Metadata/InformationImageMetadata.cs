/*
 * Describes one image: its dimension sizes, pixel format, compression, acquisition time and
 * attached child nodes for dimensions, objective settings, specimen, a microscope reference,
 * microscope settings and tube lens references. Scalar values live in the base store by key
 * through GetValue and SetValue, and each read falls back to a fixed default when its key is
 * absent. Child nodes are fields that getters create on first read. SynchronizeFrom rebuilds the
 * Size values and Dimensions from an image container's bounds. The clone, clear, load and save
 * overrides call the base first and then handle the child fields.
 */
using CyriTix;

namespace Zenlelio.Micro.Metadata
{
    public class InformationImageMetadata : MetadataStore
    {
        /// <summary>
        /// Child nodes; each stays null until its getter or a load creates it, and the matching Has
        /// property tests the field without creating it.
        /// </summary>
        private DimensionsMetadata dimensions;
        private InstrumentObjectiveSettingsMetadata objectiveSettings;
        /// <summary>
        /// Its Id is resolved by GetMicroscope against the microscopes of an InstrumentMetadata.
        /// </summary>
        private ObjectReference microscopeRef;
        private ImageMicroscopeSettingsMetadata microscopeSettings;
        private InformationImageTubeLensMetadataCollection tubeLensReferences;
        private ImageSpecimenInfoMetadata specimen;

        public bool HasMicroscopeRef
        {
            get{ return (microscopeRef != null); }
        }

        public ObjectReference MicroscopeRef
        {
            get
            {
                if (microscopeRef == null)
                {
                    microscopeRef = new ObjectReference();
                }
                return microscopeRef;
            }
            // Assigning null clears the reference, so HasMicroscopeRef becomes false and the next
            // read of the getter creates a new empty one.
            set
            {
                microscopeRef = value;
            }
        }

        public bool HasMicroscopeSettings
        {
            get { return (microscopeSettings != null); }
        }

        public ImageMicroscopeSettingsMetadata MicroscopeSettings
        {
            get
            {
                if (microscopeSettings == null)
                {
                    microscopeSettings = new ImageMicroscopeSettingsMetadata();
                }
                return microscopeSettings;
            }
        }

        public bool HasTubeLensReferences
        {
            get
            {
                // Unlike the other Has properties of this class, an existing but empty collection
                // counts as absent here.
                return ((tubeLensReferences != null) && (tubeLensReferences.Count > 0));
            }
        }

        public InformationImageTubeLensMetadataCollection TubeLensReferences
        {
            get
            {
                if (tubeLensReferences == null)
                {
                    tubeLensReferences = new InformationImageTubeLensMetadataCollection();
                }
                return tubeLensReferences;
            }
        }

        #region Information Image
        /// <summary>
        /// Dimension size: X, number of samples per line
        /// </summary>
        public int SizeX
        {
            get
            {
                // Every Size property falls back to 1 when its key is absent, so an unset
                // dimension reads as one element rather than zero; SetSize and ClearSizeProperties
                // write through these setters.
                return GetValue("SizeX", 1);
            }
            set
            {
                SetValue("SizeX", value);
            }
        }

        /// <summary>
        /// Dimension Y number of lines
        /// </summary>
        public int SizeY
        {
            get
            {
                return GetValue("SizeY", 1);
            }
            set
            {
                SetValue("SizeY", value);
            }
        }

        /// <summary>
        // Dimension size: Z, number of z sections
        /// </summary>
        public int SizeZ
        {
            get
            {
                return GetValue("SizeZ", 1);
            }
            set
            {
                SetValue("SizeZ", value);
            }
        }

        /// <summary>
        // Dimension size: T, number of time points
        /// </summary>
        public int SizeT
        {
            get
            {
                return GetValue("SizeT", 1);
            }
            set
            {
                SetValue("SizeT", value);
            }
        }

        /// <summary>
        // Dimension size: C, number of channels
        /// </summary>
        public int SizeC
        {
            get
            {
                return GetValue("SizeC", 1);
            }
            set
            {
                SetValue("SizeC", value);
            }
        }

        /// <summary>
        // Dimension size: R, number of scan regions
        /// </summary>
        public int SizeR
        {
            get
            {
                return GetValue("SizeR", 1);
            }
            set
            {
                SetValue("SizeR", value);
            }
        }

        /// <summary>
        // Dimension size: S, number of time series
        /// </summary>
        public int SizeS
        {
            get
            {
                return GetValue("SizeS", 1);
            }
            set
            {
                SetValue("SizeS", value);
            }
        }

        /// <summary>
        // Dimension size: I, number of tiles
        /// </summary>
        public int SizeI
        {
            get
            {
                return GetValue("SizeI", 1);
            }
            set
            {
                SetValue("SizeI", value);
            }
        }

        /// <summary>
        // Dimension size: B, number of mosaics
        /// </summary>
        public int SizeB
        {
            get
            {
                return GetValue("SizeB", 1);
            }
            set
            {
                SetValue("SizeB", value);
            }
        }

        /// <summary>
        ///  Dimension size: V, number of spot series
        /// </summary>
        public int SizeV
        {
            get
            {
                return GetValue("SizeV", 1);
            }
            set
            {
                SetValue("SizeV", value);
            }
        }

        /// <summary>
        //  Dimension size: H, inspection fields for Material Science
        /// </summary>
        public int SizeH
        {
            get
            {
                return GetValue("SizeH", 1);
            }
            set
            {
                SetValue("SizeH", value);
            }
        }

        /// <summary>
        ///  Dimension size: M, number of Image dimension
        /// </summary>
        public int SizeM
        {
            get
            {
                return GetValue("SizeM", 1);
            }
            set
            {
                SetValue("SizeM", value);
            }
        }

        /// <summary>
        /// Original image compression method: uncompressed, jpg, lzw, deflate, 
        /// jpg2000...
        /// </summary>
        public string OriginalCompressionMethod
        {
            get
            {
                return GetValue("OriginalCompressionMethod", string.Empty);
            }
            set
            {
                SetValue("OriginalCompressionMethod", value);
            }
        }

        /// <summary>
        /// Image encoding quality in 0..100, 100 is lossless encoding
        /// </summary>
        public int OriginalEncodingQuality
        {
            get
            {
                // Falls back to 100, so an image without this key reads as losslessly encoded.
                return GetValue("OriginalEncodingQuality", 100);
            }
            set
            {
                SetValue("OriginalEncodingQuality", value);
            }
        }

        /// <summary>
        /// PixelType indicates the format of image data
        /// </summary>
        public PixelType PixelType
        {
            get
            {
                // The setter stores the enum name. Gray8 is returned when the key is absent; a
                // stored string that does not parse leaves result at default(PixelType), the
                // enum's zero value, because Enum.TryParse resets its out argument on failure.
                PixelType result = PixelType.Gray8;
                System.Enum.TryParse(GetValue("PixelType", result.ToString()), out result);
                return result;
            }

            set
            {
                SetValue("PixelType", value.ToString());
            }
        }

        public bool HasPixelType
        {
            // Lets callers tell an absent key from a stored Gray8, since the getter returns Gray8
            // for an absent key.
            get { return (HasValue("PixelType")); }
        }

        /// <summary>
        /// To allow special scalings of 16-Bit in terms of  data size
        /// </summary>
        public int ComponentBitCount
        {
            get
            {
                // HasComponentBitCount separates a stored 0 from an absent key, which both read as
                // 0.
                return GetValue("ComponentBitCount", 0);    // 0 means equal to PixelType
            }
            set
            {
                SetValue("ComponentBitCount", value);
            }
        }

        public bool HasComponentBitCount
        {
            get { return (HasValue("ComponentBitCount")); }
        }

        public double ComponentHighValue
        {
            get
            {
                // Depends only on PixelType through PixelHelper.GetMaxValue; it has no stored key
                // and no setter.
                return PixelHelper.GetMaxValue(PixelType);
            }
        }

        /// <summary>
        /// true if it has been scanned, false if it has been generated
        /// </summary>
        public bool OriginalScanData
        {
            get
            {
                // Falls back to false, so an image without this key reads as generated.
                return GetValue("OriginalScanData", false);
            }
            set
            {
                SetValue("OriginalScanData", value);
            }
        }

        /// <summary>
        /// Image type relevant for quality assessment.
        /// valid values ("MEASUREMENT") is currently supported by RELYENCE
        /// </summary>
        public string ImageType
        {
            get
            {
                return GetValue("ImageType", string.Empty);
            }
            set
            {
                SetValue("ImageType", value);
            }
        }

        public bool HasAcquisitionDateAndTime
        {
            get { return (HasValue("AcquisitionDateAndTime")); }
        }

        public System.DateTime AcquisitionDateAndTime
        {
            get
            {
                // DateTime.MinValue is returned when nothing is stored; test
                // HasAcquisitionDateAndTime instead of comparing against it.
                return GetValue("AcquisitionDateAndTime", System.DateTime.MinValue);
            }
            set
            {
                SetValue("AcquisitionDateAndTime", value);
            }
        }

        /// <summary>
        /// Time in seconds needed for the actual image acquisition, needed to estimate
        /// the progress bar
        /// </summary>
        public double AcquisitionDuration
        {
            get
            {
                // NaN when nothing is stored; NaN compares unequal to every value, itself
                // included, so test it with double.IsNaN.
                return GetValue("AcquisitionDuration", double.NaN);
            }
            set
            {
                SetValue("AcquisitionDuration", value);
            }
        }
        #endregion

        #region Attached Metadata Nodes

        public bool HasDimensions
        {
            get { return (dimensions != null); }
        }

        public DimensionsMetadata Dimensions
        {
            get
            {
                if (dimensions == null)
                {
                    dimensions = new DimensionsMetadata();
                }
                return dimensions;
            }
        }

        public bool HasObjectiveSettings
        {
            get { return (objectiveSettings != null); }
        }

        public InstrumentObjectiveSettingsMetadata ObjectiveSettings
        {
            get
            {
                if (objectiveSettings == null)
                {
                    objectiveSettings = new InstrumentObjectiveSettingsMetadata();
                }
                return objectiveSettings;
            }
        }

        public bool HasSpecimen
        {
            get { return (specimen != null); }
        }

        public ImageSpecimenInfoMetadata Specimen
        {
            get
            {
                if (specimen == null)
                {
                    specimen = new ImageSpecimenInfoMetadata();
                }
                return specimen;
            }
        }
        #endregion

        #region Tag Access
        public InstrumentMicroscopeMetadata GetMicroscope(InstrumentMetadata instrumentMetadata)
        {
            // Returns null when there is no microscope reference, when instrumentMetadata is null
            // or when it has no microscopes; otherwise the lookup by the reference's Id decides
            // the result.
            if (microscopeRef != null)
            {
                string id = microscopeRef.Id;
                if ((instrumentMetadata != null) && instrumentMetadata.HasMicroscopes)
                {
                    return instrumentMetadata.Microscopes.Find(id);
                }
            }
            return null;
        }
        #endregion

        #region Size helper functions
        public void SetSize(ImageDimension dimension, int size)
        {
            // Maps each of the twelve ImageDimension cases to its Size property; any other value
            // is ignored without error. For example SetSize(ImageDimension.Z, 25) stores 25 under
            // "SizeZ".
            switch (dimension)
            {
                case ImageDimension.X:
                    this.SizeX = size;
                    break;
                case ImageDimension.Y:
                    this.SizeY = size;
                    break;
                case ImageDimension.Z:
                    this.SizeZ = size;
                    break;
                case ImageDimension.T:
                    this.SizeT = size;
                    break;
                case ImageDimension.C:
                    this.SizeC = size;
                    break;
                case ImageDimension.R:
                    this.SizeR = size;
                    break;
                case ImageDimension.S:
                    this.SizeS = size;
                    break;
                case ImageDimension.I:
                    this.SizeI = size;
                    break;
                case ImageDimension.B:
                    this.SizeB = size;
                    break;
                case ImageDimension.V:
                    this.SizeV = size;
                    break;
                case ImageDimension.H:
                    this.SizeH = size;
                    break;
                case ImageDimension.M:
                    this.SizeM = size;
                    break;
            }
        }

        public void ClearSizeProperties()
        {
            // Resets to 1 only the sizes whose key already exists, writing 1 rather than removing
            // the key; a key that was never set stays absent and also reads as 1.
            if (Storage.HasElement("SizeX"))
            {
                this.SizeX = 1;
            }
            if (Storage.HasElement("SizeY"))
            {
                this.SizeY = 1;
            }
            if (Storage.HasElement("SizeZ"))
            {
                this.SizeZ = 1;
            }
            if (Storage.HasElement("SizeT"))
            {
                this.SizeT = 1;
            }
            if (Storage.HasElement("SizeC"))
            {
                this.SizeC = 1;
            }
            if (Storage.HasElement("SizeR"))
            {
                this.SizeR = 1;
            }
            if (Storage.HasElement("SizeS"))
            {
                this.SizeS = 1;
            }
            if (Storage.HasElement("SizeI"))
            {
                this.SizeI = 1;
            }
            if (Storage.HasElement("SizeB"))
            {
                this.SizeB = 1;
            }
            if (Storage.HasElement("SizeV"))
            {
                this.SizeV = 1;
            }
            if (Storage.HasElement("SizeH"))
            {
                this.SizeH = 1;
            }
            if (Storage.HasElement("SizeM"))
            {
                this.SizeM = 1;
            }
        }
        #endregion

        public InformationImageMetadata Clone()
        {
            InformationImageMetadata result = new InformationImageMetadata();
            AddClonedItems(result);
            return result;
        }        

        public void SynchronizeFrom(IImageContainer imageContainer, SubsetBounds bounds)
        {
            // A null bounds falls back to the container's full bounds, so callers must pass at
            // least one of the two.
            if ((bounds == null) && (imageContainer != null))
            {
                bounds = imageContainer.Bounds;
            }

            // Clearing first makes a dimension missing from the new bounds read 1 instead of
            // keeping its old size: with SizeZ at 10 and bounds covering only X, Y and C, SizeZ
            // ends at 1 while X, Y and C take their range sizes.
            ClearSizeProperties();

            // Each range sets the size of its own dimension; if a dimension appears in two ranges,
            // the later one wins.
            foreach (ImageDimensionRange r in bounds)
            {
                SetSize(r.Dimension, r.Size);
            }

            // The Dimensions getter creates the node if absent, so HasDimensions is true after a
            // sync.
            Dimensions.SynchronizeFrom(imageContainer, bounds);
        }

        protected override void ClearCore()
        {
            base.ClearCore();

            // After the base clear, the child fields are dropped so the Has properties read false
            // and the getters start over with empty nodes.
            dimensions = null;
            objectiveSettings = null;
            specimen = null;
            microscopeRef = null;
            microscopeSettings = null;
            tubeLensReferences = null;
        }

        protected override void AddClonedItems(MetadataStore store)
        {
            base.AddClonedItems(store);

            InformationImageMetadata cloned = store as InformationImageMetadata;

            if (cloned != null)
            {
                // A child is copied whenever it exists, even when empty, except the tube lens
                // references, which are copied only when the collection holds items.
                if (dimensions != null)
                {
                    cloned.dimensions = dimensions.Clone();
                }
                if (objectiveSettings != null)
                {
                    cloned.objectiveSettings = objectiveSettings.Clone();
                }
                if (specimen != null)
                {
                    cloned.specimen = specimen.Clone();
                }
                if (microscopeRef != null)
                {
                    cloned.microscopeRef = microscopeRef.Clone();
                }
                if (microscopeSettings != null)
                {
                    cloned.microscopeSettings = microscopeSettings.Clone();
                }
                if ((tubeLensReferences != null) && (tubeLensReferences.Count > 0))
                {
                    cloned.tubeLensReferences = tubeLensReferences.Clone();
                }
            }
        }

        protected override bool LoadSingleElement(Zenlelio.Micro.IXStorage st1)
        {
            // Elements the base claims stop here, so the names below are matched only when the
            // base did not handle them.
            if (base.LoadSingleElement(st1))
            {
                return true;
            }

            bool handled = true;

            switch(st1.Name)
            {
                case "Dimensions":
                    st1.LoadElementData(this.Dimensions);
                    break;
                case "ObjectiveSettings":
                    st1.LoadElementData(this.ObjectiveSettings);
                    break;
                case "Specimen":
                    st1.LoadElementData(this.Specimen);
                    break;
                case "MicroscopeRef":
                    st1.LoadElementData(this.MicroscopeRef);
                    break;
                case "MicroscopeSettings":
                    st1.LoadElementData(this.MicroscopeSettings);
                    break;
                // The element name "TubeLenses" differs from the property name and must stay the
                // same as the name written in SaveToXmlCore.
                case "TubeLenses":
                    st1.LoadElementData(this.TubeLensReferences);
                    break;
                default:
                    handled = false;
                    break;
            }
            return handled;
        }

        protected override void SaveToXmlCore(Zenlelio.Micro.IXStorage st)
        {
            base.SaveToXmlCore(st);

            // Passes the fields, not the getters, so saving does not create empty children.
            st.SaveElementDataOrRemoveElement("Dimensions", this.dimensions);
            st.SaveElementDataOrRemoveElement("ObjectiveSettings", this.objectiveSettings);
            st.SaveElementDataOrRemoveElement("Specimen", this.specimen);
            st.SaveElementDataOrRemoveElement("MicroscopeRef", this.microscopeRef);
            st.SaveElementDataOrRemoveElement("MicroscopeSettings", this.microscopeSettings);
            st.SaveElementDataOrRemoveElement("TubeLenses", this.tubeLensReferences);
        }

        protected override string[] GetSchemaPath()
        {
            // Returns a new array on each call, unlike the stores that keep theirs in a static
            // field.
            return new string[] { "Image" };
        }
    }
}
