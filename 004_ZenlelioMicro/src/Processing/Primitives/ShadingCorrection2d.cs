/*
 * Corrects uneven illumination in an image with a second, reference image, either by offset
 * subtraction (Additive) or by division (Multiplicative). Per-channel means from Statistics plus
 * Offset are adjusted for differing bit depths into an average array. Every pixel routine receives
 * that array together with the reference image. Statistics must be assigned before Execute or
 * ExecuteOnData, which otherwise throws. Execute locks all three images before dispatching by Mode
 * and input pixel type.
 */
using System;
using System.Windows;
using CyriTix;
using CyriTix.Primitives;


namespace Zenlelio.Micro.Processing.Primitives
{
    public partial class ShadingCorrection2d : ImageProcessingPrimitive2d2In1Out
    {
        public ShadingCorrection2d()
            : base()
        {
        }

        public ShadingCorrection2d(Image2d input, Image2d input2, Image2d output)
            : base(input, input2, output)
        {
        }

        #region public members

        private ShadingCorrectionMode mode;

        public ShadingCorrectionMode Mode
        {
            get { return mode; }
            set { mode = value; }
        }

        private double offset;

        public double Offset
        {
            get { return offset; }
            set { offset = value; }
        }

        /// <summary>
        /// Holds one entry per channel and is filled only through the Statistics setter; it stays
        /// null until a HistogramCollection is assigned.
        /// </summary>
        private Statistics[] statsArray;

        public object Statistics
        {
            get
            {
                return statsArray;
            }
            set
            {
                // A value that is not a HistogramCollection is ignored and the previous array
                // stays in place; each histogram is stored as a Statistics element.
                HistogramCollection histograms = value as HistogramCollection;
                if (histograms != null)
                {
                    int count = histograms.Count;
                    statsArray = new Statistics[count];
                    for (int i = 0; i < count; i++)
                    {
                        statsArray[i] = histograms[i];
                    }
                }

            }
        }


        #endregion

        public override void Execute()
        {
            using (new ImageDataLock(Input, Input2, Output))
            {
                ExecuteOnData(Input.Data, Input2.Data, Output.Data);
            }
        }

        ExecutionSiteHelper siteHelper = new ExecutionSiteHelper();

        public unsafe void ExecuteOnData(Image2dData input, Image2dData input2, Image2dData output)
        {
            // Only the area shared by input, reference and output is processed: sizes of 1024x768,
            // 1000x800 and 1024x800 give 1000x768.
            int x = Math.Min(Math.Min(input.width, input2.width), output.width);
            int y = Math.Min(Math.Min(input.height, input2.height), output.height);

            // The check runs before any pixel is touched, so missing statistics leave the output
            // unchanged.
            if (statsArray == null)
            {
                throw new InvalidOperationException("Image statistics are missing. You must set the Statistics property before calling this method.");
            }

            // The length of average follows the statistics collection, not the pixel type.
            float[] average = new float[statsArray.Length];
            for (int c = 0; c < statsArray.Length; c++)
            {
                // An 8-bit input with a 16-bit reference divides the mean by 255, so 25500 gives
                // 100. A 16-bit input with an 8-bit reference multiplies it by 255, so 100 gives
                // 25500. Offset is added after the scaling and is itself not scaled.
                if (input.PixelType.GetMaxValue() == 255 && input2.PixelType.GetMaxValue() == 65535)
                {
                    average[c] = (float)(offset + statsArray[c].Mean/255);
                }
                else if (input.PixelType.GetMaxValue() == 65535 && input2.PixelType.GetMaxValue() == 255)
                {
                    average[c] = (float)(offset + statsArray[c].Mean*255);
                }
                else if (input.PixelType.GetMaxValue() == input2.PixelType.GetMaxValue())
                {
                    average[c] = (float)(offset + statsArray[c].Mean );
                }
                else if (!input2.PixelType.GetIsInteger() || !input.PixelType.GetIsInteger())
                {
                    average[c] = (float)(offset + statsArray[c].Mean );
                }
                else
                {
                    throw new ArgumentException("Not implemented");
                }
            }

            switch (mode)
            {
                case ShadingCorrectionMode.Additive:
                    switch (input.PixelType)
                    {
                        case PixelType.Gray8:
                            // Input and output are passed as typed row pointers and the reference
                            // as Image2dData, together with average and the shared size.
                            OffsetSubGray8((byte**)(void*)input.dataLines, input2, (byte**)(void*)output.dataLines, average, x, y);
                            break;
                        case PixelType.Bgr24:
                            OffsetSubBgr24((byte**)(void*)input.dataLines, input2, (byte**)(void*)output.dataLines, average, x, y);
                            break;
                        case PixelType.Gray16:
                            OffsetSubGray16((ushort**)(void*)input.dataLines, input2, (ushort**)(void*)output.dataLines, average, x, y);
                            break;
                        case PixelType.Bgr48:
                            OffsetSubBgr48((ushort**)(void*)input.dataLines, input2, (ushort**)(void*)output.dataLines, average, x, y);
                            break;
                        case PixelType.Gray32Float:
                            OffsetSubGray32Float((float**)(void*)input.dataLines, input2, (float**)(void*)output.dataLines, average, x, y);
                            break;
                        case PixelType.Bgr96Float:
                            OffsetSubBgr96Float((float**)(void*)input.dataLines, input2, (float**)(void*)output.dataLines, average, x, y);
                            break;
                        default:
                            throw new ArgumentException("Unknown PixelType!");
                    }
                    break;
                case ShadingCorrectionMode.Multiplicative:
                    // The division routines cover the same six pixel types as the additive ones,
                    // listed in a different order.
                    switch (input.PixelType)
                    {
                        case PixelType.Gray8:
                            DivideGray8((byte**)(void*)input.dataLines, input2, (byte**)(void*)output.dataLines, average, x, y);
                            break;
                        case PixelType.Gray16:
                            DivideGray16((ushort**)(void*)input.dataLines, input2, (ushort**)(void*)output.dataLines, average, x, y);
                            break;
                        case PixelType.Bgr24:
                            DivideBgr24((byte**)(void*)input.dataLines, input2, (byte**)(void*)output.dataLines, average, x, y);
                            break;
                        case PixelType.Bgr48:
                            DivideBgr48((ushort**)(void*)input.dataLines, input2, (ushort**)(void*)output.dataLines, average, x, y);
                            break;
                        case PixelType.Gray32Float:
                            DivideGray32Float((float**)(void*)input.dataLines, input2, (float**)(void*)output.dataLines, average, x, y);
                            break;
                        case PixelType.Bgr96Float:
                            DivideBgr96Float((float**)(void*)input.dataLines, input2, (float**)(void*)output.dataLines, average, x, y);
                            break;
                        default:
                            throw new ArgumentException("Unknown PixelType!");
                    }
                    break;
            }
        }

        public override bool SupportsInputPixelType(PixelType pixelType)
        {
            // Accepts exactly the six pixel types handled in both mode branches of ExecuteOnData.
            if (pixelType != PixelType.Gray8 && pixelType != PixelType.Gray16 &&
                pixelType != PixelType.Gray32Float && pixelType != PixelType.Bgr24 &&
                pixelType != PixelType.Bgr48 && pixelType != PixelType.Bgr96Float)
            {
                return false;
            }
            return true;
        }
    }
}
