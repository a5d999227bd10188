/*
 * Keeps the positions of the illumination dimension for an image metadata store, read from and
 * written to the element at Dimensions/I. The positions object is created on first read through
 * Positions, while HasValidData, GetPosition, SynchronizeFrom and cloning work on the field and
 * leave it null when none exists. Loading, saving, cloning and clearing each run the base store's
 * step first, then handle the single Positions element.
 */
namespace Zenlelio.Micro.Metadata
{
    /// <summary>
    /// Positions of the I (illumination) dimension, indexed by position, stored under
    /// Dimensions/I.
    /// </summary>
    public class DimensionsIMetadata : MetadataStore
    {
        /// <summary>
        /// Null until read through Positions, set, loaded or cloned; ClearCore sets it back to
        /// null.
        /// </summary>
        private PositionDefinition positions;

        public bool HasValidData
        {
            get { return this.positions != null && this.positions.HasValidData; }
        }

        public PositionDefinition Positions
        {
            get
            {
                // Reading the property creates an empty definition, so checks that must not create
                // one go through HasValidData instead.
                if (this.positions == null)
                {
                    this.positions = new PositionDefinition();
                }

                return this.positions;
            }

            set
            {
                this.positions = value;
            }
        }

        /// <summary>
        /// Returns NaN when no valid data exists or the index is out of range.
        /// </summary>
        public double GetPosition(int index)
        {
            // GetValue is reached only when positions exist and report valid data.
            return this.HasValidData ? this.positions.GetValue(index) : double.NaN;
        }

        /// <summary>
        /// Refreshes positions kept as a binary list from the attachment of that name
        /// ("IlluminationPositions").
        /// </summary>
        public void SynchronizeFrom(CyriTix.IImageContainer imageContainer)
        {
            // Without positions nothing is refreshed and the container is not read.
            if (this.positions != null)
            {
                this.positions.SynchronizeFrom(imageContainer.Attachments, "IlluminationPositions");
            }
        }

        public new DimensionsIMetadata Clone()
        {
            DimensionsIMetadata clone = new DimensionsIMetadata();
            this.AddClonedItems(clone);
            return clone;
        }

        protected override bool LoadSingleElement(IXStorage st1)
        {
            // The base store gets each element first; only one it doesn't take and named Positions
            // is handled here.
            if (base.LoadSingleElement(st1))
            {
                return true;
            }

            if (st1.Name == "Positions")
            {
                // The property creates the definition before data is loaded into it.
                st1.LoadElementData(this.Positions);
                return true;
            }

            return false;
        }

        protected override void AddClonedItems(MetadataStore store)
        {
            base.AddClonedItems(store);
            DimensionsIMetadata clone = store as DimensionsIMetadata;
            // The clone gets its own copy, so changing it doesn't change this store's positions.
            if (clone != null && this.positions != null)
            {
                clone.positions = this.positions.Clone();
            }
        }

        protected override void SaveToXmlCore(IXStorage st)
        {
            base.SaveToXmlCore(st);
            // Missing or invalid positions remove the element rather than writing empty data.
            st.SaveElementDataOrRemoveElement("Positions", this.positions, this.HasValidData);
        }

        protected override void ClearCore()
        {
            base.ClearCore();
            this.positions = null;
        }

        protected override string[] GetSchemaPath()
        {
            return new[] { "Dimensions", "I" };
        }
    }
}
