/*
 * The threshold primitive of ThresholdBase, ThresholdAutomatic2d and the APL Threshold call: a
 * pixel is kept when each of its channels lies between its lower and upper limit (B alone for
 * gray images; B, G and R for colour), InvertResult keeps the other pixels instead. CreateBinary
 * writes a Gray8 mask (255 kept, 0 not); otherwise the output keeps the input's pixel type, kept
 * pixels their values and the others 0. A second input, when given, supplies the values written
 * for the kept pixels (the test is always made on the first input). CreateTable precomputes the
 * keep test for each value of an integer pixel type (one table per channel); Execute uses Table
 * when it is set and compares directly otherwise (float data).
 */
using System;
using CyriTix;
using CyriTix.Primitives;
using Zenlelio.Micro.Processing;

namespace Zenlelio.Micro.Processing.Primitives
{
    public class Threshold2d : ImageProcessingPrimitive2d2In1Out
    {
        public double ThresholdLowB { get; set; }

        public double ThresholdLowG { get; set; }

        public double ThresholdLowR { get; set; }

        public double ThresholdHighB { get; set; }

        public double ThresholdHighG { get; set; }

        public double ThresholdHighR { get; set; }

        public bool CreateBinary { get; set; }

        public bool InvertResult { get; set; }

        /// <summary>
        /// The range tables from CreateTable (bool[][], one per channel, indexed by value), or null.
        /// </summary>
        public object Table { get; set; }

        public override bool SupportsInputPixelType(PixelType pixelType)
        {
            switch (pixelType)
            {
                case PixelType.Gray8:
                case PixelType.Gray16:
                case PixelType.Gray32Float:
                case PixelType.Bgr24:
                case PixelType.Bgr48:
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// One range table per channel for an integer pixel type, with the limits in force now;
        /// null for other pixel types.
        /// </summary>
        public object CreateTable(PixelType pixelType)
        {
            if (!pixelType.GetIsInteger() || !SupportsInputPixelType(pixelType))
            {
                return null;
            }

            int length = (int)PixelHelper.GetMaxValue(pixelType) + 1;
            int channels = pixelType.GetComponentCount();
            var tables = new bool[channels][];
            for (int c = 0; c < channels; c++)
            {
                var table = new bool[length];
                for (int v = 0; v < length; v++)
                {
                    table[v] = InRange(c, v);
                }

                tables[c] = table;
            }

            return tables;
        }

        public override void Execute()
        {
            Image2d input = Input;
            Image2d output = Output;
            if (input == null || output == null)
            {
                throw new ArgumentNullException(input == null ? "Input" : "Output");
            }

            PixelType inType = input.PixelType;
            if (!SupportsInputPixelType(inType))
            {
                throw ProcessingExceptionHelper.UnsupportedInputPixelType(GetType().Name, inType, 0);
            }

            Image2d values = Input2 ?? input;
            PixelType outType = CreateBinary ? PixelType.Gray8 : inType;
            if (output.Width != input.Width || output.Height != input.Height || output.PixelType != outType)
            {
                output.Initialize(input.Width, input.Height, outType);
            }

            bool[][] tables = Table as bool[][];
            int channels = inType.GetComponentCount();
            if (tables != null && tables.Length != channels)
            {
                tables = null;
            }

            input.BeginAccess();
            output.BeginAccess();
            if (!ReferenceEquals(values, input))
            {
                values.BeginAccess();
            }

            try
            {
                unsafe
                {
                    byte* inBase = (byte*)input.GetDataBufferAtOffset();
                    byte* valBase = (byte*)values.GetDataBufferAtOffset();
                    byte* outBase = (byte*)output.GetDataBufferAtOffset();
                    int width = input.Width;
                    for (int y = 0; y < input.Height; y++)
                    {
                        byte* inLine = inBase + (long)y * input.Stride;
                        byte* valLine = valBase + (long)y * values.Stride;
                        byte* outLine = outBase + (long)y * output.Stride;
                        for (int x = 0; x < width; x++)
                        {
                            bool keep = true;
                            for (int c = 0; c < channels && keep; c++)
                            {
                                int i = x * channels + c;
                                switch (inType)
                                {
                                    case PixelType.Gray8:
                                    case PixelType.Bgr24:
                                        keep = tables != null ? tables[c][inLine[i]] : InRange(c, inLine[i]);
                                        break;
                                    case PixelType.Gray16:
                                    case PixelType.Bgr48:
                                        ushort w = ((ushort*)inLine)[i];
                                        keep = tables != null ? tables[c][w] : InRange(c, w);
                                        break;
                                    default:
                                        keep = InRange(c, ((float*)inLine)[i]);
                                        break;
                                }
                            }

                            keep = keep != InvertResult;
                            if (CreateBinary)
                            {
                                outLine[x] = keep ? (byte)255 : (byte)0;
                                continue;
                            }

                            for (int c = 0; c < channels; c++)
                            {
                                int i = x * channels + c;
                                switch (inType)
                                {
                                    case PixelType.Gray8:
                                    case PixelType.Bgr24:
                                        outLine[i] = keep ? valLine[i] : (byte)0;
                                        break;
                                    case PixelType.Gray16:
                                    case PixelType.Bgr48:
                                        ((ushort*)outLine)[i] = keep ? ((ushort*)valLine)[i] : (ushort)0;
                                        break;
                                    default:
                                        ((float*)outLine)[i] = keep ? ((float*)valLine)[i] : 0f;
                                        break;
                                }
                            }
                        }
                    }
                }
            }
            finally
            {
                if (!ReferenceEquals(values, input))
                {
                    values.EndAccess();
                }

                output.EndAccess();
                input.EndAccess();
            }
        }

        /// <summary>
        /// The range test of one channel value (channel 0 is B, the only one of gray images);
        /// InvertResult turns round the combined test of all channels.
        /// </summary>
        private bool InRange(int channel, double value)
        {
            double low, high;
            switch (channel)
            {
                case 1:
                    low = ThresholdLowG;
                    high = ThresholdHighG;
                    break;
                case 2:
                    low = ThresholdLowR;
                    high = ThresholdHighR;
                    break;
                default:
                    low = ThresholdLowB;
                    high = ThresholdHighB;
                    break;
            }

            return low <= value && value <= high;
        }
    }
}
