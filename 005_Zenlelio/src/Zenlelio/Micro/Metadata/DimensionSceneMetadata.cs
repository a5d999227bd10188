/*
 * Describes one scene: an index, a name, an optional region id, a scan mode, an optional stage
 * centre and contour size, and an optional category, sample-holder shape and position list. All of
 * these live in private fields rather than in the base store. Each field must therefore be handled
 * in AddClonedItems, the load hooks, SaveToXmlCore and ClearCore, which together keep copies, XML
 * and resets in step. Index and Name travel as attributes; everything else is a child element,
 * read one at a time through LoadSingleElement after the base store has first claim.
 */
namespace Zenlelio.Micro.Metadata
{
    using System.Diagnostics;
    using System.Globalization;
    using System.Windows;
    
    [DebuggerDisplay("DimensionSceneMetadata Name={Name}")]
    public class DimensionSceneMetadata : MetadataStore
    {
        /// <summary>
        /// The collection's Find returns the first scene with a matching value, so a duplicate
        /// index leaves later scenes unreachable through Find and Open.
        /// </summary>
        private int index;

        private string name;

        /// <summary>
        /// Null means no region id; the value is written to XML only when it is set.
        /// </summary>
        private long? regionId;

        /// <summary>
        /// Comb is the initial value, the load fallback and the value ClearCore restores.
        /// </summary>
        private TilesScanMode scanMode = TilesScanMode.Comb;

        /// <summary>
        /// Nullable so that an absent position can be told apart from (0, 0); centre and contour
        /// size are saved only when set.
        /// </summary>
        private Point? centerPosition = null;

        private Size? contourSize = null;

        private TileRegionCategoryMetadata category;

        private SampleHolderShapeMetadata shape;

        private ScenePositionDefinitionCollection positions;

        public DimensionSceneMetadata()
        {
        }

        /// <summary>
        /// Used by the collection's Open to create a scene for an index that is not present yet.
        /// </summary>
        public DimensionSceneMetadata(int indexS)
        {
            this.index = indexS;
        }

        /// <summary>
        /// Scene index.This unique value can be used to open a TileRegion within this scene: TileRegionMetadataCollection::Open(int index)
        /// </summary>
        public int Index
        {
            get { return this.index; }
            set { this.index = value; }
        }

        /// <summary>
        /// User-definable name of this scene.
        /// Value can be null when imported from WideField Projects and
        /// will be an empty string when created in ZEN software.
        /// </summary>
        public string Name
        {
            get { return this.name; }
            set { this.name = value; }
        }

        /// <summary>
        /// Individual ID that is assigned once. Value can be null. This value can be used to open a TileRegion within this scene: TileRegionMetadataCollection::Open(long id)
        /// </summary>
        public long? RegionId
        {
            get { return this.regionId; }
            set { this.regionId = value; }
        }

        /// <summary>
        /// Specifies the scan mode for this scene.
        /// </summary>
        public TilesScanMode ScanMode
        {
            get { return this.scanMode; }
            set { this.scanMode = value; }
        }

        /// <summary>
        /// Center position of a 2D stage on a sample holder. Value can be null.
        /// Given in [mm].
        /// </summary>
        public Point? CenterPosition
        {
            get { return this.centerPosition; }
            set { this.centerPosition = value; }
        }

        /// <summary>
        /// Nullable Size to allow the calling logic to check whether or not this container was previously created with
        /// wrong metadata information.
        /// </summary>
        public Size? ContourSize
        {
            get { return this.contourSize; }
            set { this.contourSize = value; }
        }

        /// <summary>
        /// Can be null if this scene has no category.
        /// </summary>
        public TileRegionCategoryMetadata Category
        {
            get { return this.category; }
            set { this.category = value; }
        }

        public bool HasShape
        {
            get { return !(this.shape == null); }
        }

        /// <summary>
        /// Shape of the whole sample holder. Null if not used.
        /// </summary>
        public SampleHolderShapeMetadata Shape
        {
            get { return this.shape; }
            set { this.shape = value; }
        }

        public bool HasPositions
        {
            // False for both a missing and an empty collection, so an empty one created by the
            // Positions getter still counts as none.
            get { return this.positions != null && this.positions.Count > 0; }
        }

        public ScenePositionDefinitionCollection Positions
        {
            get
            {
                // Created on first read so that loading can fill it in place; after that read the
                // field is non-null even if nothing was added.
                if (this.positions == null)
                {
                    this.positions = new ScenePositionDefinitionCollection();
                }

                return this.positions;
            }
        }

        public new DimensionSceneMetadata Clone()
        {
            // The parameterless constructor leaves index at 0, and AddClonedItems then overwrites
            // it with this scene's index.
            DimensionSceneMetadata clone = new DimensionSceneMetadata();
            this.AddClonedItems(clone);
            return clone;
        }

        public override string ToString()
        {
            // Uses the installed UI culture and writes "null" for each absent optional part. A
            // null RegionId formats as empty text; for example, index 2 with name "A1" starts
            // "Scene 2 'A1 ()'".
            return string.Format(CultureInfo.InstalledUICulture,
                "Scene {0} '{1} ({2})', ScanMode={3}, Category={4}, CenterPosition={5}, ContourSize={6}, Shape={7}", this.index, this.name, this.regionId,
                this.scanMode, this.category != null ? this.category.Name : "null",
                this.centerPosition.HasValue ? this.centerPosition.Value.ToString() : "null",
                this.contourSize.HasValue ? this.contourSize.Value.ToString() : "null",
                this.shape != null ? this.shape.Name : "null");
        }

        protected override void AddClonedItems(MetadataStore store)
        {
            base.AddClonedItems(store);
            DimensionSceneMetadata clone = store as DimensionSceneMetadata;
            if (clone != null)
            {
                // Scalar and nullable struct fields are copied by assignment, which already gives
                // the clone independent values.
                clone.index = this.index;
                clone.name = this.name;
                clone.regionId = this.regionId;
                clone.scanMode = this.scanMode;
                clone.centerPosition = this.centerPosition;
                clone.contourSize = this.contourSize;

                // Reference members are cloned only when present; otherwise the clone keeps its
                // null default, so absent parts stay absent.
                if (this.category != null)
                {
                    clone.category = this.category.Clone();
                }

                if (this.shape != null)
                {
                    clone.shape = this.shape.Clone();
                }

                if (this.positions != null)
                {
                    clone.positions = this.positions.Clone();
                }
            }
        }

        protected override void LoadFromXmlCore(IXStorage st)
        {
            base.LoadFromXmlCore(st);

            // Index and Name come from attributes of the scene element, with 0 and the empty
            // string used when they are missing.
            this.index = st.GetAttributeValue("Index", 0);
            this.name = st.GetAttributeValue("Name", string.Empty);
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
                case "RegionId":
                    // Any RegionId element makes regionId non-null, with 0 passed as the default
                    // value.
                    this.regionId = st1.GetValue<long>(0);
                    break;
                case "ScanMode":
                    this.scanMode = st1.GetConvertedValue<TilesScanMode>(TilesScanMode.Comb);
                    break;
                case "CenterPosition":
                    // default(Point) is only the fallback passed in; once the element is seen the
                    // nullable field has a value, so presence of the element is what sets it.
                    // ContourSize below works the same way.
                    this.centerPosition = st1.GetConvertedValue(default(Point));
                    break;
                case "ContourSize":
                    this.contourSize = st1.GetConvertedValue(default(Size));
                    break;
                case "Category":
                    // An existing category is reused and loaded into in place, otherwise a new one
                    // is created first; Shape below follows the same pattern.
                    if (this.category == null)
                    {
                        this.category = new TileRegionCategoryMetadata();
                    }

                    st1.LoadElementData(this.category);
                    break;
                case "Shape":
                    if (this.shape == null)
                    {
                        this.shape = new SampleHolderShapeMetadata();
                    }

                    st1.LoadElementData(this.shape);
                    break;
                case "Positions":
                    // The Positions getter creates the collection when needed before its data is
                    // loaded.
                    st1.LoadElementData(this.Positions);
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

            // Index is always written; Name is written only when non-empty, so a null name and an
            // empty name both load back as the empty string.
            st.SetAttributeValue("Index", this.index);
            if (string.IsNullOrEmpty(this.name) == false)
            {
                st.SetAttributeValue("Name", this.name);
            }

            if (this.regionId != null)
            {
                st.SetElementValue("RegionId", this.regionId);
            }

            // ScanMode is written on every save, even when it still holds the Comb default.
            st.SetConvertedElementValue("ScanMode", this.scanMode);

            if (this.centerPosition != null)
            {
                // Centre and contour size are written only when set, each through the formatted
                // writer with an argument of 3.
                st.SetFormattedElementValue("CenterPosition", this.centerPosition.Value, 3);
            }
            if (this.contourSize != null)
            {
                st.SetFormattedElementValue("ContourSize", this.contourSize.Value, 3);
            }

            // Fields are passed as they are, not through the lazy getters, so saving never creates
            // an empty category, shape or position list.
            st.SaveElementDataOrRemoveElement("Category", this.category);
            st.SaveElementDataOrRemoveElement("Shape", this.shape);
            st.SaveElementDataOrRemoveElement("Positions", this.positions);
        }

        protected override void ClearCore()
        {
            // Returns every field to the state of a new instance, except that name becomes the
            // empty string rather than null.
            base.ClearCore();
            this.index = 0;
            this.name = string.Empty;
            this.regionId = null;
            this.scanMode = TilesScanMode.Comb;
            this.category = null;
            this.centerPosition = null;
            this.contourSize = null;
            this.shape = null;
            this.positions = null;
        }

        protected override string[] GetSchemaPath()
        {
            return new[] { "Scene" };
        }

        /// <summary>
        /// TilesScanMode.Meander and TilesScanMode.Comb are analogue to Meander and Comb from ZEN software
        /// </summary>
        public enum TilesScanMode
        {
            /// <summary>
            /// The explicit numbers fix the numeric value of each mode, and Comb is the default
            /// used throughout the class.
            /// </summary>
            Meander = 0,
            Comb = 1
        }
    }
}
