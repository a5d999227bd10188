/*
 * Holds rotation positions for the R dimension: a start position in radians plus per-index
 * relative values in a lazily created PositionDefinition. The absolute position of an index is the
 * start plus its relative value. Both reads give NaN when the positions hold no valid data.
 * SynchronizeFrom fills the positions from an image container's attachments, and the load, save,
 * clone and clear overrides keep the start value and the positions in step.
 */
using CyriTix;
using System.Windows.Interop;

namespace Zenlelio.Micro.Metadata
{
    using System;
    using Imaging;

    public class DimensionsRMetadata : MetadataStore
    {
        /// <summary>
        /// The attachment name passed to PositionDefinition.SynchronizeFrom.
        /// </summary>
        private const string AttachmentName = "RotationAngles";

        /// <summary>
        /// Starts at 0 and is reset to 0 by ClearCore; on load, the current value is passed as the
        /// default.
        /// </summary>
        private double startPosition;

        private PositionDefinition positions;

        /// <summary>
        /// DimensitionRMetadata value is valid if positions are available
        /// </summary>
        public bool HasValidData
        {
            get { return positions != null 
                && positions.HasValidData;}
        }

        public PositionDefinition Positions
        {
            get
            {
                if (positions == null)
                {
                    positions = new PositionDefinition();
                }

                return positions;
            }

            set
            {
                positions = value;
            }
            }

        public double StartPosition  // [rad]
        {
            get { return this.startPosition; }
            set { this.startPosition = value; }
        }

        /// <summary>
        /// Example: a StartPosition of 0.5 and a relative value of 0.25 at the index give 0.75. If
        /// either value is NaN, or there is no valid data, the result is NaN.
        /// </summary>
        public double GetAbsolutePosition(int index)
        {
            if (this.HasValidData)
            {
                double doubleTempStore = GetRelativePosition(index);
                if(!Double.IsNaN(this.startPosition) && !Double.IsNaN(doubleTempStore))
                return this.startPosition + doubleTempStore;
            }

            return double.NaN;
        }

        /// <summary>
        /// Returns the offset from StartPosition as given by PositionDefinition.GetValue, or NaN
        /// when there is no valid data.
        /// </summary>
        public double GetRelativePosition(int index)
        {
            if (HasValidData == false)
            {
                return double.NaN;
            }

            return this.positions.GetValue(index);
        }

        public void SynchronizeFrom(IImageContainer imageContainer)
        {
            // Goes through the Positions getter, so a PositionDefinition exists after this call;
            // imageContainer is dereferenced directly and must not be null.
            this.Positions.SynchronizeFrom(imageContainer.Attachments, AttachmentName);
        }

        public new DimensionsRMetadata Clone()
        {
            DimensionsRMetadata clone = new DimensionsRMetadata();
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
                case "StartPosition":
                    this.startPosition = st1.GetValue<double>(this.startPosition);
                    break;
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
            DimensionsRMetadata clone = store as DimensionsRMetadata;
            if (clone != null)
            {
                // startPosition is copied even when there are no positions, while positions are
                // cloned only when present.
                clone.startPosition = this.startPosition;
                if (this.positions != null)
                {
                    clone.positions = positions.Clone();
                }
            }
        }

        protected override void SaveToXmlCore(IXStorage st)
        {
            base.SaveToXmlCore(st);
            // StartPosition is written on every save, including its 0 default.
            st.SetElementValue("StartPosition", this.startPosition);

            st.SaveElementDataOrRemoveElement("Positions", this.positions, this.HasValidData);
        }

        protected override void ClearCore()
        {
            base.ClearCore();
            this.positions = null;
            this.startPosition= 0;
        }

        protected override string[] GetSchemaPath()
        {
            return new[] { "Dimensions", "R" };
        }
    }
}
