/*
 * Holds the z dimension: a start position in micrometers plus per-plane offsets kept in a
 * PositionDefinitionMultiZ, from which absolute, relative and mean positions are computed. The
 * offsets come from the Positions XML element, from SetZPositionsAsBinaryList, which packs a
 * double array into a binary attachment, or from SynchronizeFrom, which looks an attachment up
 * under the same name. Z drive speed and mode are keyed values of the inherited store. Every
 * position query returns NaN while no valid position data exists.
 */
using System;
using System.IO;
using System.Windows;
using CyriTix;
using Zenlelio.Micro.Utilities;

namespace Zenlelio.Micro.Metadata
{
    /// <summary>
    /// Provides the abstraction for z-stacks.
    /// </summary>
    public class DimensionsZMetadata : MetadataStore
    {
        /// <summary>
        /// Shared by SetZPositionsAsBinaryList and SynchronizeFrom, so an attachment written by one
        /// is found by the other.
        /// </summary>
        private const string AttachmentName = "FocusPositions";

        // The position in µm
        private double startPosition;

        private PositionDefinitionMultiZ positions;


        public bool HasValidData
        {
            get
            {
                // Reads the field, so checking validity never creates an empty position list.
                if (positions == null)
                {
                    return false;
                }
                return positions.HasValidData;
            }
        }

        public PositionDefinitionMultiZ Positions
        {
            get
            {
                if (positions == null)
                {
                    positions = new PositionDefinitionMultiZ();
                }
                return positions;
            }
            set
            {
                positions = value;
            }
        }

        /// <summary>
        /// The z-position at which the first plane in the stack is situated.
        /// </summary>
        public double StartPosition
        {
            get
            {
                return startPosition;
            }
            set
            {
                startPosition = value;
            }
        }
        #region MultiZ Controller

        public bool HasZDriveSpeed
        {
            get
            {
                // Requires both a stored key and a non-NaN value, so a stored NaN counts as
                // missing.
                return HasValue("ZDriveSpeed") && !double.IsNaN(ZDriveSpeed);
            }
        }
        public double ZDriveSpeed
        {
            get
            {
                return GetValue("ZDriveSpeed", double.NaN);
            }
            set
            {
                SetValue("ZDriveSpeed", value);
            }
        }

        public bool HasZDriveMode
        {
            get
            {
                // Requires a stored, non-empty string; the getter returns null when the key is
                // absent.
                return HasValue("ZDriveMode") && !string.IsNullOrEmpty(ZDriveMode);
            }
        }

        public string ZDriveMode
        {
            get
            {
                return GetValue("ZDriveMode", null);
            }
            set
            {
                SetValue("ZDriveMode", value);
            }
        }
        #endregion
        #region Metadata Accessor Methods
        public double GetAbsolutePosition(int index)
        {
            // Adds the relative offset to StartPosition, so start 10 and offset 2.5 give 12.5; NaN
            // when the data is invalid or either part is NaN.
            if (HasValidData)
            {
                var relative = GetRelativePosition(index);

                if (!double.IsNaN(startPosition) && !double.IsNaN(relative))
                {
                    return startPosition + relative;
                }
            }
            return double.NaN;
        }

        public double GetMeanPosition(int start, int size, bool isRelative = false)
        {
            var count = 0.0;
            var sum = 0.0;

            // Covers indices start to start + size - 1 and skips NaN entries, so relative values
            // 0, 1, NaN, 3 give 4 / 3 ≈ 1.33; a size of 0 or less, or only NaN entries, yields
            // NaN.
            for (int i = start; i < start + size; i++)
            {
                var z = isRelative ? GetRelativePosition(i) : GetAbsolutePosition(i);
                if (!double.IsNaN(z))
                {
                    sum += z;
                    count++;
                }
            }

            if (count > 0)
            {
                return sum / count;
            }

            return double.NaN;
        }

        public double GetAbsolutePositionWithString(string index)
        {
            // Convert.ToInt32 throws FormatException for non-numeric text and turns a null string
            // into index 0.
            return GetAbsolutePosition(Convert.ToInt32(index));
        }

        public double GetRelativePosition(int index)
        {
            // Returns NaN without valid data, otherwise whatever positions.GetValue gives for the
            // index.
            if (!HasValidData)
            {
                return double.NaN;
            }
            return positions.GetValue(index);
        }

        public double GetRelativePositionWithString(string index)
        {
            return GetRelativePosition(Convert.ToInt32(index));
        }
        #endregion

        public void SetZPositionsAsBinaryList(BinaryDataCollection attachments, double[] data)
        {
            var binaryListData = new BinaryData();
            binaryListData.Name = AttachmentName;
            using (var stream = new MemoryStream())
            {
                var binaryWriter = new BinaryWriter(stream);
                // Same layout as the time stamps: an Int32 byte count (4 plus 8 per value), the
                // Int32 count, then the doubles; two values give 20, 2 and 16 bytes of data.
                binaryWriter.Write(data.Length * sizeof(double) + 4);
                binaryWriter.Write(data.Length);
                foreach (var pos in data)
                {
                    var num = (double)pos;
                    binaryWriter.Write(num);
                }
                binaryWriter.Flush();
                stream.Seek(0, SeekOrigin.Begin);
                binaryListData.SetData(stream);
                binaryListData.DataFormat = "CZFOC";
                // The same BinaryData instance is referenced from Positions and passed to
                // attachments.AddOrReplace.
                Positions.BinaryList.Data = binaryListData;
            }
            attachments.AddOrReplace(binaryListData);
        }

        /// <summary>
        /// Synchronizes binary list depending on BinaryDataCollection from some image container.
        /// </summary>
        /// <param name="imageContainer"></param>
        public void SynchronizeFrom(IImageContainer imageContainer)
        {
            Positions.SynchronizeFrom(imageContainer.Attachments, AttachmentName);
        }

        /// <summary>
        /// Gets a copy of this instance.
        /// </summary>      
        /// <returns>Returns a copy of this instance.</returns>
        public DimensionsZMetadata Clone()
        {
            DimensionsZMetadata clone = new DimensionsZMetadata();
            AddClonedItems(clone);
            return clone;
        }
    




        protected override bool LoadSingleElement(IXStorage st1)
        {
            if (base.LoadSingleElement(st1))
            {
                return true;
            }

            var foundItem = true;
            switch (st1.Name)
            {
                case "StartPosition":
                    // The current startPosition is passed as the default.
                    startPosition = st1.GetValue(startPosition);
                    break;
                case "Positions":
                    st1.LoadElementData(Positions);
                    break;
                default:
                    foundItem = false;
                    break;
            }

            return foundItem;
        }
        protected override void AddClonedItems(MetadataStore store)
        {
            base.AddClonedItems(store);
            var clone = store as DimensionsZMetadata;
            if (clone != null)
            {
                clone.startPosition = startPosition;
                if (positions != null)
                {
                    clone.positions = positions.Clone();
                }
            }
        }

        protected override void SaveToXmlCore(IXStorage st)
        {
            base.SaveToXmlCore(st);
            st.SetElementValue("StartPosition", startPosition);
            // StartPosition is always written, Positions only when it holds valid data.
            st.SaveElementDataOrRemoveElement("Positions", this.positions, this.HasValidData);
        }

        protected override void ClearCore()
        {
            base.ClearCore();
            this.positions = null;
            // Resets the start position to 0, not NaN, so offsets set again without a start
            // position give absolute positions measured from 0.
            this.startPosition = 0;
        }

        protected override string[] GetSchemaPath()
        {
            return new string[] { "Dimensions", "Z" };
        }
    }
}
