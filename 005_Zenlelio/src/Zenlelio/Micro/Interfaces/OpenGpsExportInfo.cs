using System;

using System.Runtime.InteropServices;

namespace Zenlelio.Micro.Interfaces
{
    /// <summary>
    /// Parameters for exporting a single file using OpenGPS data
    /// </summary>
    public class OpenGpsExportInfo
    {
        /// <summary>
        /// Probing system categories for record type 2; Invalid is the default value.
        /// </summary>
        public enum Iso5436_2_ProbingSystemType
        {
            /// <summary>
            /// Invalid
            /// </summary>
            Invalid,

            /// <summary>
            /// Contacting instrument
            /// </summary>
            Contacting,

            /// <summary>
            /// Non-contacting instrument
            /// </summary>
            NonContacting,

            /// <summary>
            /// Software
            /// </summary>
            Software
        }

        /// <summary>
        /// Element type of DataBuffer; only single and double precision are offered.
        /// </summary>
        public enum DataType
        {
            Float,
            Double
        }

        #region Members

        /// <summary>
        /// Increments have no defaults and start at 0.
        /// </summary>
        private double xIncrement;
        private double yIncrement;
        private double zIncrement;

        /// <summary>
        /// X-Offset in pixel (no physical offset position)
        /// </summary>
        private double xOffset;

        /// <summary>
        /// Y-Offset in pixel (no physical offset position)
        /// </summary>
        private double yOffset;

        /// <summary>
        /// Z-Offset in pixel (no physical offset position)
        /// </summary>
        private double zOffset;

        /// <summary>
        /// Extended record type 2 fields
        /// </summary>
        private RecordType2Info recordType2Info;

        /// <summary>
        /// The width
        /// </summary>
        private int width;

        /// <summary>
        /// The height
        /// </summary>
        private int height;

        /// <summary>
        /// The number of bytes per line (only valid for graylevel buffers)
        /// </summary>
        private int stride;

        /// <summary>
        /// Data buffer access
        /// </summary>
        private SafeBuffer dataBuffer;

        /// <summary>
        /// Defaults to Float, the first member.
        /// </summary>
        private DataType dataType;
        #endregion Members

        /// <summary>
        /// Offsets start as NaN to mark them as not set; increments and sizes start at 0.
        /// </summary>
        public OpenGpsExportInfo()
        {
            this.recordType2Info = new RecordType2Info();

            // Set to default
            this.InvalidateOffsets();
        }

        #region Properties

        /// <summary>
        /// The optional parameters for record type 2 (and 1/3)
        /// </summary>
        public RecordType2Info RecordType2
        {
            get { return this.recordType2Info; }
            set { this.recordType2Info = value; }
        }

        public double XIncrement
        {
            get { return this.xIncrement; }
            set { this.xIncrement = value; }
        }

        public double YIncrement
        {
            get { return this.yIncrement; }
            set { this.yIncrement = value; }
        }

        public double XOffset
        {
            get { return this.xOffset; }
            set { this.xOffset = value; }
        }

        public double YOffset
        {
            get { return this.yOffset; }
            set { this.yOffset = value; }
        }

        public double ZIncrement
        {
            get { return this.zIncrement; }
            set { this.zIncrement = value; }
        }

        public double ZOffset
        {
            get { return this.zOffset; }
            set { this.zOffset = value; }
        }

        /// <summary>
        /// The width
        /// </summary>
        public int Width
        {
            get { return this.width; }
            set { this.width = value; }
        }

        /// <summary>
        /// The height
        /// </summary>
        public int Height
        {
            get { return this.height; }
            set { this.height = value; }
        }

        /// <summary>
        /// The number of bytes per line (only valid for graylevel buffers)
        /// </summary>
        public int Stride
        {
            get { return this.stride; }
            set { this.stride = value; }
        }

        /// <summary>
        /// Data buffer access (must use Float or Double, only)
        /// </summary>
        public SafeBuffer DataBuffer
        {
            get { return this.dataBuffer; }
            set { this.dataBuffer = value; }
        }

        /// <summary>
        /// Data type
        /// </summary>
        public DataType DataBufferDataType
        {
            get { return this.dataType; }
            set { this.dataType = value; }
        }

        #endregion Properties

        private void InvalidateOffsets()
        {
            // NaN, not 0, marks an offset as unset, since 0 is a valid offset; test with
            // double.IsNaN, as NaN never compares equal.
            this.xOffset = this.yOffset = this.zOffset = double.NaN;
        }

        /// <summary>
        /// Optional record fields of RT 2 (also valid for RT1 and RT3)
        /// </summary>
        public class RecordType2Info
        {
            /// <summary>
            /// Null leaves the creation date unset.
            /// </summary>
            public DateTime? DateTimeCreation { get; set; }

            public string Creator { get; set; }

            public DateTime? CalibrationDate { get; set; }

            public string Comment { get; set; }

            public Iso5436_2_ProbingSystemType ProbingSystemType { get; set; }

            public string ProbingSystemTypeIdentification { get; set; }

            public string InstrumentManufacturer { get; set; }
            public string InstrumentModel { get; set; }
            public string InstrumentSerial { get; set; }
            public string InstrumentVersion { get; set; }
        }
    }
}
