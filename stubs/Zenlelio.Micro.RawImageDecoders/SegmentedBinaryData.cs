// Stand-in for SegmentedBinaryData of the raw image decoder assembly (absent): binary data made of numbered segments (a frame's decoder side data: references, calibrations, an inner context); Finish writes the segments as the data, the constructor from binary data reads them back.
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using CyriTix;

namespace Zenlelio.Micro.RawImageDecoders
{
    public class SegmentedBinaryData : BinaryData
    {
        private readonly List<KeyValuePair<int, byte[]>> segments = new List<KeyValuePair<int, byte[]>>();
        private readonly List<IntPtr> buffers = new List<IntPtr>();

        public SegmentedBinaryData()
        {
        }

        /// <summary>
        /// Reads the segments of data that a SegmentedBinaryData wrote.
        /// </summary>
        public SegmentedBinaryData(BinaryData data)
        {
            byte[] bytes = data.GetBytes();
            using (BinaryReader reader = new BinaryReader(new MemoryStream(bytes)))
            {
                int count = reader.ReadInt32();
                for (int i = 0; i < count; i++)
                {
                    int id = reader.ReadInt32();
                    int size = reader.ReadInt32();
                    this.segments.Add(new KeyValuePair<int, byte[]>(id, reader.ReadBytes(size)));
                }
            }

            this.SetData(bytes);
        }

        public void AddSegment(SegmentEntry entry)
        {
            this.segments.Add(new KeyValuePair<int, byte[]>(entry.SegmentId, entry.GetBytes()));
        }

        /// <summary>
        /// Writes the segments added so far as the data (nothing when there are none).
        /// </summary>
        public void Finish()
        {
            if (this.segments.Count == 0)
            {
                return;
            }

            using (MemoryStream stream = new MemoryStream())
            using (BinaryWriter writer = new BinaryWriter(stream))
            {
                writer.Write(this.segments.Count);
                foreach (KeyValuePair<int, byte[]> segment in this.segments)
                {
                    writer.Write(segment.Key);
                    writer.Write(segment.Value.Length);
                    writer.Write(segment.Value);
                }

                writer.Flush();
                this.SetData(stream.ToArray());
            }
        }

        /// <summary>
        /// The first segment of the given id, its bytes held at SegmentPtr until this object is disposed; null when there is none.
        /// </summary>
        public SegmentEntry? FindSegment(int segmentId)
        {
            foreach (KeyValuePair<int, byte[]> segment in this.segments)
            {
                if (segment.Key == segmentId)
                {
                    IntPtr buffer = Marshal.AllocHGlobal(Math.Max(1, segment.Value.Length));
                    Marshal.Copy(segment.Value, 0, buffer, segment.Value.Length);
                    this.buffers.Add(buffer);
                    return new SegmentEntry(segmentId, buffer, segment.Value.Length);
                }
            }

            return null;
        }

        public new void Dispose()
        {
            foreach (IntPtr buffer in this.buffers)
            {
                Marshal.FreeHGlobal(buffer);
            }

            this.buffers.Clear();
            base.Dispose();
        }

        public struct SegmentEntry
        {
            private readonly BinaryData data;

            public SegmentEntry(int segmentId, BinaryData data)
            {
                this.SegmentId = segmentId;
                this.data = data;
                this.SegmentPtr = IntPtr.Zero;
                this.SegmentSize = data == null ? 0 : data.Length;
            }

            public SegmentEntry(int segmentId, IntPtr segmentPtr, long segmentSize)
            {
                this.SegmentId = segmentId;
                this.data = null;
                this.SegmentPtr = segmentPtr;
                this.SegmentSize = segmentSize;
            }

            public int SegmentId { get; private set; }

            public IntPtr SegmentPtr { get; private set; }

            public long SegmentSize { get; private set; }

            internal byte[] GetBytes()
            {
                if (this.data != null)
                {
                    return this.data.GetBytes();
                }

                byte[] bytes = new byte[this.SegmentSize];
                if (this.SegmentPtr != IntPtr.Zero)
                {
                    Marshal.Copy(this.SegmentPtr, bytes, 0, bytes.Length);
                }

                return bytes;
            }
        }
    }
}
