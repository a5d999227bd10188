/*
 * Applies 16-bit look-up tables to gray and RGB images in place, and builds those tables from
 * brightness, contrast, gamma, gain, offset, pedestal and bit-shift settings. ApplyLookUpTable2d
 * holds one CameraLookUpTable for gray and one per color channel. It replaces every pixel
 * component with the entry that component indexes, row by row and by default across rows in
 * parallel. CameraLookUpTable keeps its parameters and a lazily built 65536-entry array. Every
 * parameter change clears isValid, and the next read of Table rebuilds the array in ValidateTable.
 * Assigning Table directly switches to External mode, in which the parameter setters throw and no
 * rebuild happens.
 */
using System;
using System.Windows;
using System.Collections.Generic;
using CyriTix;
using CyriTix.Primitives;
using Zenlelio.Micro.Processing.Numerics;
using Zenlelio.Micro.Win32;
using Zenlelio.Micro.Diagnostics;

namespace Zenlelio.Micro.Processing.Primitives
{
    /// <summary>
    /// Color look up table.
    /// </summary>
    public class ApplyLookUpTable2d : ImageProcessingPrimitive2d1InPlace
    {
        /// <summary>
        /// One table per target: gray for Gray8 and Gray16, and the three color tables for RGB
        /// types. Each starts in its default state and can be replaced through the properties.
        /// </summary>
        private CameraLookUpTable grayLUT = new CameraLookUpTable();
        private CameraLookUpTable redLUT = new CameraLookUpTable();
        private CameraLookUpTable greenLUT = new CameraLookUpTable();
        private CameraLookUpTable blueLUT = new CameraLookUpTable();
        /// <summary>
        /// When true, rows are spread over Parallel.For. Each row writes only its own line, so row
        /// order does not change the result.
        /// </summary>
        private bool useParallelProcessing = true;
        private static readonly ILog2 log = Zenlelio.Micro.Diagnostics.Log4NetWrapper.GetLogger(typeof(ApplyLookUpTable2d));

        /// <summary>
        /// Set to false to process rows one after another on the calling thread.
        /// </summary>
        public bool UseParallelProcessing
        {
            get { return useParallelProcessing; }
            set { useParallelProcessing = value; }
        }

        public CameraLookUpTable GrayLookUpTable
        {
            get
            {
                return grayLUT;
            }
            set
            {
                grayLUT = value;
            }
        }

        public CameraLookUpTable RedLookUpTable
        {
            get
            {
                return redLUT;
            }
            set
            {
                redLUT = value;
            }
        }

        public CameraLookUpTable GreenLookUpTable
        {
            get
            {
                return greenLUT;
            }
            set
            {
                greenLUT = value;
            }
        }

        public CameraLookUpTable BlueLookUpTable
        {
            get
            {
                return blueLUT;
            }
            set
            {
                blueLUT = value;
            }
        }

        /// <summary>
        /// Lists every type that ExecuteOnData has a branch for; any other type makes ExecuteOnData
        /// throw.
        /// </summary>
        public override bool SupportsInputPixelType(PixelType pixelType)
        {
            switch (pixelType)
            {
                case PixelType.Gray8:
                case PixelType.Gray16:
                case PixelType.Bgr24:
                case PixelType.Bgr48:
                case PixelType.Rgb192Unsigned:
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Requires Input. The image data is held between BeginAccess and EndAccess, and the
        /// finally block releases it even when ExecuteOnData throws.
        /// </summary>
        public override void Execute()
        {
            if (Input == null)
            {
                throw new Exception("Input image");
            }

            // Protect against unloay image dat aaccess
            Input.BeginAccess();

            try
            {
                ExecuteOnData(Input);
            }
            finally
            {
                Input.EndAccess();
            }
        }

        /// <summary>
        /// Replaces every pixel component with the entry it indexes in the matching table, writing
        /// back into the same lines. Each table is read through Table before the row loop, so any
        /// rebuild in ValidateTable runs once on the calling thread and not inside the parallel
        /// rows. Tables built by CameraLookUpTable have 65536 entries, so any 8-bit or 16-bit
        /// component is an index within bounds.
        /// </summary>
        unsafe public void ExecuteOnData(Image2d inputData)
        {
            // Created at entry; its ElapsedMilliseconds is logged at the end when debug logging is
            // on.
            Zenlelio.Micro.Diagnostics.StopwatchTracer timer = new Zenlelio.Micro.Diagnostics.StopwatchTracer();
            //
            // Make sure the requested pixel type is supported
            //

            if (!SupportsInputPixelType(inputData.PixelType))
            {
                throw new ApplicationException("Unsupported image pixel type");
            }

            //
            // execute
            //

            switch (inputData.PixelType)
            {
                case PixelType.Gray8:
                    {
                        // GetDataLines gives one line pointer per row, indexed by row number.
                        byte** inLines = (byte**)inputData.GetDataLines();
                        ushort[] gray = grayLUT.Table;
                        int rows = inputData.Height;
                        int imageColumns = inputData.Width;

                        // multi-threading ready
                        Action<int> bpm = (int line) =>
                        {
                            byte* lineIn = inLines[line];

                            for (int i = 0; i < imageColumns; i++)
                            {
                                // The (byte) cast keeps only the low 8 bits of the ushort table
                                // entry.
                                lineIn[i] = (byte)gray[lineIn[i]];
                            }
                        };

                        if (useParallelProcessing)
                        {
                            // Each call of the row action handles one row index from 0 to rows -
                            // 1.
                            System.Threading.Tasks.Parallel.For(0, rows, bpm);
                        }
                        else
                        {

                            for (int h = 0; h < rows; h++)
                            {
                                bpm(h);
                            }
                        }

                        break;
                    }

                case PixelType.Gray16:
                    {
                        ushort** inLines = (ushort**)inputData.GetDataLines();
                        ushort[] gray = grayLUT.Table;
                        int rows = inputData.Height;
                        int imageColumns = inputData.Width;

                        // multi-threading ready
                        Action<int> bpn = (int line) =>
                        {
                            ushort* lineIn = inLines[line];
                            for (int i = 0; i < imageColumns; i++)
                            {
                                lineIn[i] = gray[lineIn[i]];
                            }
                        };

                        if (useParallelProcessing)
                        {
                            System.Threading.Tasks.Parallel.For(0, rows, bpn);
                        }
                        else
                        {

                            for (int h = 0; h < rows; h++)
                            {
                                bpn(h);
                            }
                        }

                        break;
                    }

                case PixelType.Bgr24:
                    {
                        byte** inLines = (byte**)inputData.GetDataLines();
                        ushort[] red = redLUT.Table;
                        ushort[] grn = greenLUT.Table;
                        ushort[] blu = blueLUT.Table;
                        int rows = inputData.Height;
                        int imageColumns = inputData.Width;

                        // multi-threading ready
                        Action<int> bpo = (int line) =>
                        {
                            byte* lineIn = inLines[line];

                            for (int i = 0; i < imageColumns; i++)
                            {
                                // Three bytes per pixel, stored blue, green, red, so each
                                // component goes through its own channel table.
                                int idx = 3*i;
                                lineIn[idx] = (byte)blu[lineIn[idx]];
                                lineIn[idx+1] = (byte)grn[lineIn[idx+1]];
                                lineIn[idx+2] = (byte)red[lineIn[idx+2]];
                            }
                        };

                        if (useParallelProcessing)
                        {
                            System.Threading.Tasks.Parallel.For(0, rows, bpo);
                        }
                        else
                        {

                            for (int h = 0; h < rows; h++)
                            {
                                bpo(h);
                            }
                        }

                        break;
                    }

                case PixelType.Rgb192Unsigned:
                    {
                        // Lines are fetched as byte pointers and reinterpreted per row as ulong
                        // components, three per pixel in blue, green, red order.
                        byte** inLines = (byte**)inputData.GetDataLines();
                        ushort[] red = redLUT.Table;
                        ushort[] grn = greenLUT.Table;
                        ushort[] blu = blueLUT.Table;
                        int rows = inputData.Height;
                        int imageColumns = inputData.Width;

                        // multi-threading ready
                        Action<int> bpq = (int line) =>
                        {
                            ulong* lineIn = (ulong*)inLines[line];

                            for (int i = 0; i < imageColumns; i++)
                            {
                                int idx = 3*i;
                                lineIn[idx] = blu[lineIn[idx]];
                                lineIn[idx+1] = grn[lineIn[idx+1]];
                                lineIn[idx+2] = red[lineIn[idx+2]];
                            }
                        };

                        if (useParallelProcessing)
                        {
                            System.Threading.Tasks.Parallel.For(0, rows, bpq);
                        }
                        else
                        {

                            for (int h = 0; h < rows; h++)
                            {
                                bpq(h);
                            }
                        }

                        break;
                    }

                case PixelType.Bgr48:
                    {
                        // Same blue, green, red order as Rgb24Unsigned but with 16-bit components,
                        // so table entries are stored without narrowing.
                        ushort** inLines = (ushort**)inputData.GetDataLines();
                        ushort[] red = redLUT.Table;
                        ushort[] grn = greenLUT.Table;
                        ushort[] blu = blueLUT.Table;
                        int rows = inputData.Height;
                        int imageColumns = inputData.Width;

                        // multi-threading ready
                        Action<int> bpr = (int line) =>
                        {
                            ushort* lineIn = inLines[line];
                            for (int i = 0; i < imageColumns; i++)
                            {
                                int idx = 3*i;
                                lineIn[idx] = blu[lineIn[idx]];
                                lineIn[idx+1] = grn[lineIn[idx+1]];
                                lineIn[idx+2] = red[lineIn[idx+2]];
                            }
                        };

                        if (useParallelProcessing)
                        {
                            System.Threading.Tasks.Parallel.For(0, rows, bpr);
                        }
                        else
                        {

                            for (int h = 0; h < rows; h++)
                            {
                                bpr(h);
                            }
                        }

                        break;
                    }

                // Not reached for the listed types, because the check above already rejected all
                // others.
                default:
                    break;
            }

            if (Zenlelio.Micro.Diagnostics.Log4NetWrapperBase.IsFullLoggingLevelEnabled)
            {
                log.InfoFormat("{0}.ExecuteOnData - table applied in {1} ms", ToString(),  timer.ElapsedMilliseconds);
            }
        }
    }

    /// <summary>
    /// CameraLookUpTable for mono chrome images
    /// </summary>
    public class CameraLookUpTable : IXPersistable
    {
        /// <summary>
        /// Size of the backing array: one entry for every possible 16-bit value, whatever the
        /// current bit depth.
        /// </summary>
        private const int FixedTableLength = 65536;
        /// <summary>
        /// Byte size of the backing array, used to zero it with memset: 65536 entries × 2 bytes =
        /// 131072.
        /// </summary>
        private const int FixedTableByteLength = FixedTableLength * 2;
        /// <summary>
        /// Backing array, allocated on first use by AccessTable and reused afterwards. Only the
        /// first tableLength entries are filled from the parameters.
        /// </summary>
        private ushort[] table;
        /// <summary>
        /// Number of entries in use: 1 &lt;&lt; pixelBitDepth after a rebuild, or the length of an
        /// assigned external array.
        /// </summary>
        private int tableLength;
        /// <summary>
        /// Pedestal subtracted from each input level before the mapping.
        /// </summary>
        private ushort pixelBias;
        private double brightness;
        private ushort offset;
        private ushort bitShift;
        /// <summary>
        /// False whenever a parameter has changed since the last build; the next read of Table then
        /// rebuilds.
        /// </summary>
        private bool isValid;
        /// <summary>
        /// Selects which formula ValidateTable uses. The default value 0 is
        /// BrightnessContrastGamma.
        /// </summary>
        private FunctionType tableFunction;
        /// <summary>
        /// Starts at 16 bits with a top level of 65535; the PixelBitDepth setter keeps the two in
        /// step.
        /// </summary>
        private int pixelBitDepth = 16;
        private ushort maxPixelValue = 65535;
        private double contrast = 1.0;
        private double gamma = 1.0;
        private double gain = 1.0;
        private static readonly ILog2 log = Zenlelio.Micro.Diagnostics.Log4NetWrapper.GetLogger(typeof(CameraLookUpTable));

        /// <summary>
        /// All externalLut defaults are set
        /// </summary>
        public CameraLookUpTable()
        {
        }


        /// <summary>
        /// All externalLut defaults are set
        /// </summary>
        public CameraLookUpTable(FunctionType functionType)
        {
            // Stores the mode without the range check that the TableFunction setter applies.
            tableFunction = functionType;
        }

        /// <summary>
        /// Retrieve/Set Camera Table
        /// </summary>
        public string State
        {
            get
            {
                // Serializes the parameters into an XML element named CameraLookUpTable. SaveToXml
                // throws while the table is not valid, so read Table or call ValidateTable first.
                IXStorage st = new XStorage("CameraLookUpTable");
                SaveToXml(st);
                return st.ToString();
            }

            set
            {
                // An empty string leaves the table unchanged; a null string throws at
                // value.Length.
                if (value.Length > 0)
                {
                    IXStorage st = XStorage.Parse(value);
                    LoadFromXml(st);
                }
            }
        }

        /// <summary>
        /// Get or Set table generating function
        /// </summary>
        public FunctionType TableFunction
        {
            get
            {
                return tableFunction;
            }

            set
            {
                // Relies on the enum values being ordered, with BrightnessContrastGamma lowest and
                // External highest.
                if (value < FunctionType.BrightnessContrastGamma || value > FunctionType.External)
                {
                    throw new Exception("Illegal FunctionType");
                }

                // Setting the current mode again keeps a valid table valid.
                if (value != tableFunction)
                {
                    tableFunction = value;
                    isValid = false;
                }
            }
        }


        /// <summary>
        /// Get or Set Bit Shifting for FunctionType.BitShift
        /// </summary>
        public ushort BitShift
        {
            get
            {
                return bitShift;
            }

            set
            {
                // Throws in External mode, like the other parameter setters.
                if (tableFunction == FunctionType.External)
                {
                    throw new Exception("External table");
                }

                // A shift of 16 or more would move any level above the bias past 65535. Such
                // values switch the mode to Overflow, and bitShift keeps its old value.
                if (value > 15)
                {
                    TableFunction = FunctionType.Overflow;
                    return;
                }

                // The mode switches to BitShift even when the value is unchanged, so setting
                // BitShift always selects that mode.
                TableFunction = FunctionType.BitShift;

                if (value != bitShift)
                {
                    bitShift = value;
                    isValid = false;
                }
            }
        }

        /// <summary>
        /// Get or set unsigned lenear gray scale table
        /// </summary>
        public ushort[] Table
        {
            get
            {
                // Rebuilds on demand. In External mode, ValidateTable returns at once and the
                // assigned entries are returned.
                if (!isValid)
                {
                    ValidateTable();
                }

                return table;
            }

            set
            {
                // Longer arrays would not fit the fixed 65536-entry backing array.
                if (value.Length > FixedTableLength)
                {
                    throw new Exception("Table Length");
                }

                AccessTable();
                // Copies into the backing array rather than keeping the caller's array. Entries
                // past value.Length keep their earlier contents.
                value.CopyTo(table, 0);
                tableLength = value.Length;
                // The top level is taken from the length: 256 entries give 255 and bit depth 8,
                // while 4096 entries give 4095 and bit depth 16.
                maxPixelValue = (ushort)(value.Length - 1);
                pixelBitDepth = maxPixelValue > 0x100 ? 16 : 8;
                // External mode blocks the parameter setters until TableFunction is set to another
                // mode.
                tableFunction = FunctionType.External;
                isValid = true;
            }
        }

        /// <summary>
        /// Get or Set PixelBitDepth for table usage
        /// </summary>
        public int PixelBitDepth
        {
            get
            {
                return pixelBitDepth;
            }

            set
            {
                if (tableFunction == FunctionType.External)
                {
                    throw new Exception("External table");
                }

                // Accepted range is 8 to 16 bits; 12 gives a top level of (1 << 12) - 1 = 4095.
                if (value < 8 || value > 16)
                {
                    throw new Exception("Illegal PixelBitDepth");
                }

                if (value != pixelBitDepth)
                {
                    pixelBitDepth = value;
                    maxPixelValue = (ushort)((1 << value) - 1);
                    isValid = false;
                }
            }
        }

        /// <summary>
        /// Get or Set PixelBiasCount (pedestal) for table usage
        /// </summary>
        public ushort PixelBias
        {
            get
            {
                return pixelBias;
            }

            set
            {
                if (tableFunction == FunctionType.External)
                {
                    throw new Exception("External table");
                }

                // The bias must stay below the top level of the current bit depth; at 8 bits, 0 to
                // 254 are accepted.
                if (value >= maxPixelValue )
                {
                    throw new Exception("Illegal PixelBias");
                }

                if (value != pixelBias)
                {
                    pixelBias = value;
                    isValid = false;
                }
            }
        }

        /// <summary>
        /// Get or Set brightness for FunctionType.BrightnessContrastGamma
        /// </summary>
        public double Brightness
        {
            get
            {
                return brightness;
            }

            set
            {
                if (tableFunction == FunctionType.External)
                {
                    throw new Exception("External table");
                }

                // Brightness is a fraction of full scale. It shifts the contrast window in
                // ValidateTable, and a positive value moves the window down, which brightens the
                // output.
                if (value < -1.0 || value > 1.0 )
                {
                    throw new Exception("Illegal Brightness");
                }

                // Changes smaller than 1e-6 count as no change and keep the table valid.
                if (Math.Abs(value - brightness) > 1e-6)
                {
                    brightness = value;
                    isValid = false;
                }

                // Selects BrightnessContrastGamma after storing the value. Setting it while in
                // another mode therefore also clears isValid through the mode change.
                TableFunction = FunctionType.BrightnessContrastGamma;
            }
        }

        /// <summary>
        /// Get or Set contrast for FunctionType.BrightnessContrastGamma
        /// </summary>
        public double Contrast
        {
            get
            {
                return contrast;
            }

            set
            {
                if (tableFunction == FunctionType.External)
                {
                    throw new Exception("External table");
                }

                // Contrast is the inverse of the window width in ValidateTable: 2.0 maps only the
                // middle half of the input range onto the full output.
                if (value < 1e-6 || value > 10.0 )
                {
                    throw new Exception("Illegal Contrast");
                }

                if (Math.Abs(value - contrast) > 1e-6)
                {
                    contrast = value;
                    isValid = false;
                }

                TableFunction = FunctionType.BrightnessContrastGamma;
            }
        }

        /// <summary>
        /// Get or Set gamma for FunctionType.BrightnessContrastGamma
        /// </summary>
        public double Gamma
        {
            get
            {
                return gamma;
            }

            set
            {
                if (tableFunction == FunctionType.External)
                {
                    throw new Exception("External table");
                }

                // Zero and negative gammas are rejected. Because t lies in 0..1 when raised, a
                // gamma above 1 darkens mid-tones and one below 1 lightens them.
                if (value <= 1e-6 || value > 10.0)
                {
                    throw new Exception("Illegal Gamma");
                }

                if (Math.Abs(value - gamma) > 1e-6)
                {
                    gamma = value;
                    isValid = false;
                }

                TableFunction = FunctionType.BrightnessContrastGamma;
            }
        }

        /// <summary>
        /// Multiplier on the biased level. BrightnessContrastGamma uses it as a fraction of full
        /// scale and GainOffset in raw levels. No range is enforced, and the mode is left
        /// unchanged.
        /// </summary>
        public double Gain
        {
            get
            {
                return gain;
            }

            set
            {
                if (tableFunction == FunctionType.External)
                {
                    throw new Exception("External table");
                }

                // The BitShift formula does not use gain, so setting gain in that mode throws.
                if (tableFunction == FunctionType.BitShift)
                {
                    throw new Exception("Gain not supported in BitShift mode");
                }

                if (Math.Abs(value - gain) > 1e-6)
                {
                    gain = value;
                    isValid = false;
                }
            }
        }

        /// <summary>
        /// Get or Set pixel offset for FunctionType.GainOffset
        /// </summary>
        public ushort Offset
        {
            get
            {
                return offset;
            }

            set
            {
                if (tableFunction == FunctionType.External)
                {
                    throw new Exception("External table");
                }

                // Like PixelBias, the offset must stay below the top level; it is added to every
                // output level.
                if (value >= maxPixelValue)
                {
                    throw new Exception("Illegal Offset");
                }

                if (value != offset)
                {
                    offset = value;
                    isValid = false;
                }
            }
        }

        /// <summary>
        /// True after a build or an external assignment, until a parameter changes.
        /// </summary>
        public bool IsValid
        {
            get
            {
                return isValid;
            }
        }

        public bool SupportsInputPixelType(PixelType pixelType)
        {
            switch (pixelType)
            {
                case PixelType.Gray8:
                case PixelType.Gray16:
                case PixelType.Bgr24:
                case PixelType.Bgr48:
                    return true;
                default:
                    return false;
            }
        }


        /// <summary>
        /// Restores the neutral parameters and BrightnessContrastGamma mode. It keeps the bit
        /// depth, top level and backing array, and the next read of Table rebuilds.
        /// </summary>
        public void Reset()
        {
            pixelBias = 0;
            brightness = 0.0;
            contrast = 1.0;
            gamma = 1.0;
            gain = 1.0;
            offset = 0;
            bitShift = 0;
            isValid = false;
            tableFunction = FunctionType.BrightnessContrastGamma;
        }

        /// <summary>
        /// Returns true at once when pixelBias differs from offset. Overflow and External always
        /// return true. The other modes return true only when one of their parameters is away from
        /// its neutral value.
        /// </summary>
        public bool UseTable()
        {
            if (pixelBias != offset)
            {
                return true;
            }

            switch (tableFunction)
            {
                case FunctionType.BrightnessContrastGamma:
                    if (Math.Abs(brightness) > 1e-6)
                    {
                        return true;
                    }

                    if (Math.Abs(contrast - 1.0) > 1e-6)
                    {
                        return true;
                    }

                    if (Math.Abs(gamma - 1.0) > 1e-6)
                    {
                        return true;
                    }

                    if (Math.Abs(gain - 1.0) > 1e-6)
                    {
                        return true;
                    }

                    break;

                case FunctionType.BitShift:
                    if (bitShift > 0)
                    {
                        return true;
                    }

                    break;

                case FunctionType.GainOffset:
                    if (Math.Abs(gain - 1.0) > 1e-6)
                    {
                        return true;
                    }

                    break;

                case FunctionType.Overflow:
                    return true;

                case FunctionType.External:
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Save Table to CSV file
        /// </summary>
        /// <param name="fileName">Fully qualified path</param>
        public void SaveToCSV(string fileName)
        {
            // Rebuilds first, so the file holds current values; in External mode the assigned
            // entries are written.
            ValidateTable();

            // Any failure in deleting, creating or writing is logged and swallowed, so callers
            // receive no exception.
            try
            {
                if (System.IO.File.Exists(fileName))
                {
                    System.IO.File.Delete(fileName);
                }

                using (System.IO.FileStream fs = System.IO.File.Create(fileName))
                using (System.IO.StreamWriter sw = new System.IO.StreamWriter(fs))
                {
                    // Only the first tableLength entries are written, one decimal value per line; an
                    // 8-bit table gives 256 lines.
                    for (int i = 0; i < tableLength; i++)
                    {
                        sw.WriteLine(table[i]);
                    }
                }
            }
            catch (Exception e)
            {
                log.ErrorFormat("{0}.SaveToCSV - error \"{1}\" caught and ignored.", ToString(), e.Message);
            }
        }

        /// <summary>
        /// Invalidate (empty)the table without regenerating it.  Typically not needed; use ValidateTable instead
        /// </summary>
        public void InvalidateTable()
        {
            // Marks the table stale; the array itself is not touched until the next ValidateTable.
            isValid = false;
        }

        /// <summary>
        /// Rebuilds the first tableLength entries from the parameters of the current mode. It
        /// returns at once when the table is already valid or in External mode.
        /// </summary>
        unsafe public void ValidateTable()
        {
            if (isValid || tableFunction == FunctionType.External)
            {
                return;
            }

            Zenlelio.Micro.Diagnostics.StopwatchTracer timer = new Zenlelio.Micro.Diagnostics.StopwatchTracer();

            AccessTable();
            // At 12 bits this is 4096 entries; the rest of the 65536-entry array stays zero after
            // the memset below.
            tableLength = 1 << pixelBitDepth;
            fixed (ushort* tb = table)
            {
                // Zeros the whole backing array, so entries past tableLength keep no values from
                // an earlier, larger depth.
                NativeMethods.memset((IntPtr)tb, 0, FixedTableByteLength);
            }

            switch (tableFunction)
            {
                case FunctionType.BrightnessContrastGamma:
                    {
                        // Contrast and brightness define an input window [low, high] of width 1 /
                        // contrast, centred at 0.5 - brightness. Example: contrast 2 and
                        // brightness 0 give low 0.25 and high 0.75.
                        double high = 0.5 * (1.0 + 1.0 / contrast) - brightness;
                        double low = 0.5 * (1.0 - 1.0 / contrast) - brightness;
                        // Math.Pow is skipped when gamma is 1.
                        bool mustPow = Math.Abs(gamma - 1.0) > 1e-6;

                        for (int i = 0; i < tableLength; i++)
                        {
                            // step 1, offset and gain
                            double t = (gain * (i - pixelBias)) / maxPixelValue;

                            // step 2, contrast & brightness
                            t = (t - low) / (high - low);  // scale range
                            // Levels below the window go to 0 and levels above it to 1. With low
                            // 0.25 and high 0.75, half scale maps to (0.5 - 0.25) / 0.5 = 0.5.
                            // Levels below pixelBias give a negative t and also end at 0.
                            if (t < 0.0)
                            {
                                t = 0.0;
                            }
                            else if (t > 1.0)
                            {
                                t = 1.0;
                            }

                            // step 3, gamma
                            if (mustPow)
                            {
                                t = Math.Pow(t, gamma);
                            }

                            // step 4, rescale/offset
                            t = (t * maxPixelValue) + offset + 0.5;
                            // Adding 0.5 before truncation rounds to the nearest level: with
                            // defaults at 8 bits, level 128 gives 128/255 × 255 + 0.5 = 128.5,
                            // stored as 128. The offset can push t past the top level, hence the
                            // clip.
                            if (t > maxPixelValue)
                            {
                                t = maxPixelValue;
                            }

                            table[i] = (ushort)t;
                        }

                        break;
                    }

                // Levels up to and including pixelBias map to offset, and all higher levels to the
                // top level. A bias of 100 at 8 bits gives offset for 0..100 and 255 for 101..255.
                case FunctionType.Overflow:
                    for (int i = 0; i < tableLength; i++)
                    {
                        if (i <= pixelBias)
                        {
                            table[i] = offset;
                        }
                        else
                        {
                            table[i] = maxPixelValue;
                        }
                    }

                    break;

                case FunctionType.BitShift:
                    for (int i = 0; i < tableLength; i++)
                    {
                        // Levels below the bias give negative values that clip to 0. Example at 16
                        // bits with bias 0 and shift 4: level 4095 becomes 65520, and level 4096
                        // and above clip to 65535.
                        int t = ((i - pixelBias) << bitShift) + offset;

                        if (t < 0)
                        {
                            t = 0;
                        }
                        else if (t > maxPixelValue)
                        {
                            t = maxPixelValue;
                        }

                        table[i] = (ushort)t;
                    }

                    break;

                case FunctionType.GainOffset:
                    for (int i = 0; i < tableLength; i++)
                    {
                        // Here gain multiplies raw levels rather than a fraction of full scale.
                        // Example: gain 2, bias 10, offset 5 and level 20 give 2 × 10 + 5 + 0.5 =
                        // 25.5, stored as 25.
                        double t = gain * (i - pixelBias) + offset + 0.5;

                        if (t < 0.0)
                        {
                            t = 0.0;
                        }
                        else if (t > maxPixelValue)
                        {
                            t = maxPixelValue;
                        }

                        table[i] = (ushort)t;
                    }

                    break;

                default:
                    // Reached only for a mode value outside the enum, such as an unknown integer
                    // cast in LoadFromXml.
                    throw new NotSupportedException("table function type");
            }

            isValid = true;
        }

        public void LoadFromXml(IXStorage st)
        {
            // Only the parameters are read, not the table entries. Clearing isValid makes the next
            // read of Table run ValidateTable. Missing elements fall back to the given defaults,
            // and mode 0 is BrightnessContrastGamma.
            isValid = false;
            tableLength = st.GetElementValue("TableLength", 0);
            pixelBitDepth = st.GetElementValue("PixelBitDepth", 16);
            // The stored top level is taken as is rather than derived from PixelBitDepth.
            maxPixelValue = (ushort)st.GetElementValue("MaxPixelValue", 65535);
            pixelBias = (ushort)st.GetElementValue("PixelBias", 0);
            brightness = st.GetElementValue("Brightness", 0.0);
            contrast = st.GetElementValue("Contrast", 1.0);
            gamma = st.GetElementValue("Gamma", 1.0);
            gain = st.GetElementValue("Gain", 1.0);
            offset = (ushort)st.GetElementValue("Offset", 0);
            bitShift = (ushort)st.GetElementValue("BitShift", 0);
            tableFunction = (FunctionType)st.GetElementValue("TableFunction", 0);
        }

        public void SaveToXml(IXStorage st)
        {
            // A table that is unbuilt or changed since its last build must be validated before it
            // can be saved.
            if (!isValid)
            {
                throw new Exception("CameraLookUpTable is Invalid");
            }

            st.SetElementValue("TableLength", tableLength);
            st.SetElementValue("PixelBitDepth", pixelBitDepth);
            st.SetElementValue("MaxPixelValue", maxPixelValue);
            st.SetElementValue("PixelBias", pixelBias);
            st.SetElementValue("Brightness", brightness);
            st.SetElementValue("Contrast", contrast);
            st.SetElementValue("Gamma", gamma);
            st.SetElementValue("Gain", gain);
            st.SetElementValue("Offset", offset);
            st.SetElementValue("BitShift", bitShift);
            // The mode is stored as its integer value, matching the cast in LoadFromXml.
            st.SetElementValue("TableFunction", (int)tableFunction);
        }

        private void AccessTable()
        {
            // Allocated once at full 16-bit size, so a later change of bit depth needs no new
            // array.
            if (table == null)
            {
                table = new ushort[FixedTableLength];
            }
        }

        /// <summary>
        /// Table function type
        /// </summary>
        public enum FunctionType
        {
            /// <summary>
            /// These numeric values are persisted and used by the range check in TableFunction, so
            /// both their order and their numbers matter.
            /// </summary>
            BrightnessContrastGamma = 0,
            GainOffset = 1,
            BitShift = 2,
            Overflow = 3,
            External = 4,
        }
    }
}
