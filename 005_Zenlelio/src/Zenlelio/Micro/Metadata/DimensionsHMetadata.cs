/*
 * Holds per-index phase values for the H dimension in a PositionDefinition. That object is created
 * lazily, loaded from a "Positions" element, deep-copied on Clone and dropped by ClearCore.
 * GetPhase reads from it only while HasValidData is true, and yields NaN otherwise.
 */
namespace Zenlelio.Micro.Metadata
{
    using System;

    public class DimensionsHMetadata : MetadataStore
    {
        private PositionDefinition positions;

        public bool HasValidData
        {
            get
            {
                // Checks the field rather than the Positions getter, so the check does not create
                // an empty PositionDefinition.
                if (this.positions == null)
                {
                    return false;
                }

                return this.positions.HasValidData;
            }
        }

        public PositionDefinition Positions
        {
            get
            {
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
        /// NaN when there is no valid data; otherwise the value for the index comes from
        /// PositionDefinition.GetValue.
        /// </summary>
        public double GetPhase(int index)
        {
            if (this.HasValidData == false)
            {
                return double.NaN;
            }

            return this.positions.GetValue(index);
        }

        public double GetPhase(string index)
        {
            // Convert.ToInt32 turns a null string into 0 and throws for text that is not an int,
            // so "3" reads the phase at index 3 while "x" throws a FormatException.
            return GetPhase(Convert.ToInt32(index));
        }

        public new DimensionsHMetadata Clone()
        {
            DimensionsHMetadata clone = new DimensionsHMetadata();
            this.AddClonedItems(clone);
            return clone;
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
                case "Positions":
                    st1.LoadElementData(this.Positions);
                    break;

                default:
                    result = false;
                    break;
            }

            return result;
        }

        protected override void AddClonedItems(MetadataStore store)
        {
            base.AddClonedItems(store);
            DimensionsHMetadata clone = store as DimensionsHMetadata;
            if (clone != null && this.positions != null)
            {
                clone.positions = this.positions.Clone();
            }
        }

        protected override void SaveToXmlCore(IXStorage st)
        {
            base.SaveToXmlCore(st);
            // HasValidData is passed along with the field, so whether Positions is written depends
            // on the data being valid, not only on the field being non-null.
            st.SaveElementDataOrRemoveElement("Positions", this.positions, this.HasValidData);
        }

        protected override void ClearCore()
        {
            base.ClearCore();
            // Reset to null rather than to an empty object, which makes HasValidData false.
            this.positions = null;
        }

        protected override string[] GetSchemaPath()
        {
            return new[] { "Dimensions", "H" };
        }
    }
}
