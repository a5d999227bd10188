/*
 * Holds the time dimension: a start time plus per-frame offsets in seconds kept in a
 * PositionDefinition, which GetDateTime adds to the start time. The offsets come from the
 * Positions XML element, from SetTimestampsAsBinaryList, which packs a double array into a binary
 * attachment, or from SynchronizeFrom, which looks up an attachment under the same name. Positions
 * is created on first read, while HasValidData, the time accessors and saving read the field, so
 * they never create it.
 */
using System;
using System.IO;
using System.Windows;
using Zenlelio.Micro;
using CyriTix;
using Zenlelio.Micro.Utilities;

namespace Zenlelio.Micro.Metadata
{
    /// <summary>
    /// Provides an abstraction for the detector settings as the dwell times in the timelapse dimension for laser scanning microscopes.
    /// </summary>
    public class DimensionsTMetadata : MetadataStore
    {
        /// <summary>
        /// Shared by SetTimestampsAsBinaryList and SynchronizeFrom, so an attachment written by one
        /// is found by the other.
        /// </summary>
        private const string AttachmentName = "TimeStamps";
        private DateTime startTime;
        private PositionDefinition positions;

        #region Properties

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

        /// <summary>
        /// Time of measurement of the first frame in this dimension.
        /// </summary>
        public DateTime StartTime
        {
            get
            {
                return startTime;
            }
            set
            {
                startTime = value;
            }
        }

        public bool HasValidData
        {
            get
            {
                // Reads the field, so checking validity never creates an empty PositionDefinition.
                if (positions == null)
                {
                    return false;
                }
                return positions.HasValidData;
            }
        }
        #endregion

        #region Metadata Accessor Methods

        public DateTime GetDateTime(int index)
        {
            // Without positions the result is DateTime.MinValue even when a start time is set;
            // with positions a NaN offset leaves the start time unchanged, otherwise an offset of
            // 2.5 moves it 2.5 seconds later.
            var result = startTime;
            if (positions == null)
            {
                return DateTime.MinValue;
            }
            double timestamp = GetTimestamp(index);
            if (!double.IsNaN(timestamp))
            {
                result += TimeSpan.FromSeconds(timestamp);
            }
            return result;
        }

        public DateTime GetDateTimeWithString(string indexString)
        {
            // Convert.ToInt32 throws FormatException for non-numeric text and turns a null string
            // into index 0.
            return GetDateTime(Convert.ToInt32(indexString));
        }

        public double GetTimestamp(int index)
        {
            double result = double.NaN;
            if (positions == null)
            {
                return result;
            }
            result = positions.GetValue(index);
            return result;
        }

        public TimeSpan GetRelativeTimeSpanWithString(string index)
        {
            // Parses through PropertyConverter with 0 as the default, unlike the Convert-based
            // string accessor, and maps a NaN offset to a zero span.
            double timestamp = GetTimestamp(PropertyConverter.GetInt32FromString(index, 0));
            if (double.IsNaN(timestamp))
            {
                return TimeSpan.FromSeconds(0);
            }
            return TimeSpan.FromSeconds(timestamp);
        }
        #endregion

        public void SetTimestampsAsBinaryList(BinaryDataCollection attachments, double[] data)
        {
            var binaryListData = new BinaryData();
            binaryListData.Name = AttachmentName;
            using (var stream = new MemoryStream())
            {
                var binaryWriter = new BinaryWriter(stream);
                // Layout: an Int32 byte count of what follows (4 bytes for the count plus 8 per
                // value), the Int32 count, then the doubles; three values give 28, 3 and 24 bytes
                // of data, 32 bytes in all.
                binaryWriter.Write(data.Length * sizeof(double) + 4);
                binaryWriter.Write(data.Length);
                foreach (var pos in data)
                {
                    var num = (double)pos;
                    binaryWriter.Write(num);
                }
                binaryWriter.Flush();
                // Rewinds so the data is read from the size header onwards.
                stream.Seek(0, SeekOrigin.Begin);
                binaryListData.SetData(stream);
                binaryListData.DataFormat = "CZTIMS";
                // The same BinaryData instance is referenced from Positions and passed to
                // attachments.AddOrReplace.
                Positions.BinaryList.Data = binaryListData;
            }
            attachments.AddOrReplace(binaryListData);
        }

        public DimensionsTMetadata Clone()
        {
            DimensionsTMetadata clone = new DimensionsTMetadata();
            this.AddClonedItems(clone);
            return clone;
        }

        public void SynchronizeFrom(IImageContainer imageContainer)
        {
            Positions.SynchronizeFrom(imageContainer.Attachments, AttachmentName);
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
                case "StartTime":
                    // The current startTime is passed as the default.
                    startTime = st1.GetValue(startTime);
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
            var clone = store as DimensionsTMetadata;
            if (clone != null)
            {
                clone.startTime = startTime;
                if (positions != null)
                {
                    clone.positions = positions.Clone();
                }
            }
        }

        protected override void SaveToXmlCore(IXStorage st)
        {
            base.SaveToXmlCore(st);
            st.SetElementValue("StartTime", startTime);
            // StartTime is always written, Positions only when it holds valid data.
            st.SaveElementDataOrRemoveElement("Positions", this.positions, this.HasValidData);
        }

        protected override void ClearCore()
        {
            base.ClearCore();
            this.positions = null;
            // Resets the start time to DateTime.MinValue, the same value GetDateTime returns
            // without positions.
            this.startTime = DateTime.MinValue;
        }

        protected override string[] GetSchemaPath()
        {
            return new string[] { "Dimensions", "T" };
        }
    }
}
