/*
 * The line helpers of MorphologyImplementation2d that its managers and buffers call: the typed
 * line tables of ReWritable2dBuffer (image lines, then spare lines), the constant lines that pad
 * gray erosion (type maximum) and dilation (0), packing binary images into 32-bit words (most
 * significant bit = leftmost pixel, set where the pixel is not 0), the auxiliary packed lines,
 * the Copy and Subtract auxiliary operators and writing ultimate-erosion maxima into the output.
 * Line tables follow Image2dData: entry 0 is the first image line, the border lies before it.
 */
using System;
using System.Collections.Generic;
using CyriTix;
using CyriTix.Primitives;
using PixelType = CyriTix.PixelType;

namespace Zenlelio.Micro.Processing.Primitives
{
    internal unsafe partial class MorphologyImplementation2d
    {
        /// <summary>
        /// Copies every pixel of input into output (same size and pixel type).
        /// </summary>
        private static void CopyImage(Image2dData input, Image2dData output)
        {
            int channels = Image2dDataPixels.GetChannels(input.PixelType);
            for (int y = 0; y < output.Height; y++)
                for (int x = 0; x < output.Width; x++)
                    for (int c = 0; c < channels; c++)
                        Image2dDataPixels.Set(output, x, y, c, Image2dDataPixels.Get(input, x, y, c));
        }

        /// <summary>
        /// output = input - auxInput per pixel, clipped to the range of the pixel type.
        /// </summary>
        private static void SubtractImages(Image2dData input, Image2dData auxInput, Image2dData output)
        {
            int channels = Image2dDataPixels.GetChannels(input.PixelType);
            for (int y = 0; y < output.Height; y++)
                for (int x = 0; x < output.Width; x++)
                    for (int c = 0; c < channels; c++)
                        Image2dDataPixels.Set(output, x, y, c, Image2dDataPixels.Get(input, x, y, c) - Image2dDataPixels.Get(auxInput, x, y, c));
        }

        /// <summary>
        /// count packed lines of widthInWords words each, cleared.
        /// </summary>
        private static uint*[] AllocateAuxiliaryLines(TemporaryMemory temporaryMemory, int widthInWords, int count)
        {
            var lines = (uint**)temporaryMemory.AdditionalLines(widthInWords, count, PixelType.Gray32);
            var result = new uint*[count];
            for (int i = 0; i < count; i++)
            {
                result[i] = lines[i];
                for (int w = 0; w < widthInWords; w++)
                    result[i][w] = 0;
            }
            return result;
        }

        /// <summary>
        /// Packs numberOfLines lines of fullWords * 32 + restBits pixels, starting border lines
        /// above and border pixels left of the first image pixel, one bit a pixel (set where the
        /// pixel is not 0, bit 31 first); the unused bits of the last word stay 0.
        /// </summary>
        private static void PackImage(int fullWords, int restBits, int numberOfLines, PixelType pixelType, void** inputLines, int border, uint** packedLines)
        {
            int pixels = fullWords * WSIZE + restBits;
            int words = (pixels + WSIZE - 1) / WSIZE;
            for (int y = 0; y < numberOfLines; y++)
            {
                uint* packed = packedLines[y];
                for (int w = 0; w < words; w++)
                    packed[w] = 0;
                for (int x = 0; x < pixels; x++)
                {
                    bool set;
                    switch (pixelType)
                    {
                        case PixelType.Gray16:
                            set = (((ushort**)inputLines)[y - border] - border)[x] != 0;
                            break;
                        case PixelType.Gray32Float:
                            set = (((float**)inputLines)[y - border] - border)[x] != 0;
                            break;
                        case PixelType.Gray32:
                            set = (((uint**)inputLines)[y - border] - border)[x] != 0;
                            break;
                        default:
                            set = (((byte**)inputLines)[y - border] - border)[x] != 0;
                            break;
                    }
                    if (set)
                        packed[x / WSIZE] |= 1u << (WSIZE - 1 - x % WSIZE);
                }
            }
        }

        private sealed partial class ReWritable2dBuffer
        {
            /// <summary>
            /// Builds buffer0 and buffer1 (typed by the pixel type, as CopyOutputLines tests):
            /// entries 0 .. numberOfImageLines - 1 wrap the bordered image lines, the next
            /// numberOfSpareLines entries are new lines of numberOfPixels pixels. buffer1 is filled
            /// by the rotation of GetNewSweepBuffers.
            /// </summary>
            private void AssignTypedBuffers(int numberOfImageLines, int numberOfSpareLines)
            {
                void** spare = numberOfSpareLines > 0
                    ? temporaryMemory.AdditionalLines(numberOfPixels, numberOfSpareLines, pixelTypeInt == PixelTypeInt.PackedBinInt ? PixelType.Gray32 : pixelType)
                    : null;
                int n = numberOfImageLines + numberOfSpareLines;
                switch (pixelTypeInt)
                {
                    case PixelTypeInt.Gray8Int:
                        buffer0 = new EmbdPtr8[n];
                        buffer1 = new EmbdPtr8[n];
                        break;
                    case PixelTypeInt.Gray16Int:
                        buffer0 = new EmbdPtr16[n];
                        buffer1 = new EmbdPtr16[n];
                        break;
                    case PixelTypeInt.PackedBinInt:
                        buffer0 = new EmbdPtrPackedBin[n];
                        buffer1 = new EmbdPtrPackedBin[n];
                        break;
                    default:
                        buffer0 = new EmbdPtrFloat[n];
                        buffer1 = new EmbdPtrFloat[n];
                        break;
                }
                for (int i = 0; i < n; i++)
                {
                    bool image = i < numberOfImageLines;
                    switch (pixelTypeInt)
                    {
                        case PixelTypeInt.Gray8Int:
                            buffer0[i] = new EmbdPtr8(image ? ((byte**)imageData)[i - bordersize] - bordersize : (byte*)spare[i - numberOfImageLines]);
                            break;
                        case PixelTypeInt.Gray16Int:
                            buffer0[i] = new EmbdPtr16(image ? ((ushort**)imageData)[i - bordersize] - bordersize : (ushort*)spare[i - numberOfImageLines]);
                            break;
                        case PixelTypeInt.PackedBinInt:
                            buffer0[i] = new EmbdPtrPackedBin(image ? ((uint**)imageData)[i - bordersize] - bordersize : (uint*)spare[i - numberOfImageLines]);
                            break;
                        default:
                            buffer0[i] = new EmbdPtrFloat(image ? ((float**)imageData)[i - bordersize] - bordersize : (float*)spare[i - numberOfImageLines]);
                            break;
                    }
                    buffer1[i] = buffer0[i];
                }
            }
        }

        private partial class Gray2dManager
        {
            /// <summary>
            /// Points the two constant lines at new lines of length pixels: maxLine holds the
            /// maximum of the pixel type (neutral for erosion), zeroLine holds 0 (neutral for
            /// dilation).
            /// </summary>
            private void MakeEmptyLines(int length, ref EmbdPtr maxLine, ref EmbdPtr zeroLine)
            {
                void** lines = TemporaryMemory.AdditionalLines(length, 2, PixelType == PixelType.Gray32 ? PixelType.Gray32Float : PixelType);
                if (maxLine is EmbdPtr8 max8 && zeroLine is EmbdPtr8 zero8)
                {
                    max8.Set((byte*)lines[0]);
                    zero8.Set((byte*)lines[1]);
                    for (int i = 0; i < length; i++)
                    {
                        max8.Get()[i] = byte.MaxValue;
                        zero8.Get()[i] = 0;
                    }
                }
                else if (maxLine is EmbdPtr16 max16 && zeroLine is EmbdPtr16 zero16)
                {
                    max16.Set((ushort*)lines[0]);
                    zero16.Set((ushort*)lines[1]);
                    for (int i = 0; i < length; i++)
                    {
                        max16.Get()[i] = ushort.MaxValue;
                        zero16.Get()[i] = 0;
                    }
                }
                else if (maxLine is EmbdPtrFloat maxF && zeroLine is EmbdPtrFloat zeroF)
                {
                    maxF.Set((float*)lines[0]);
                    zeroF.Set((float*)lines[1]);
                    for (int i = 0; i < length; i++)
                    {
                        maxF.Get()[i] = float.MaxValue;
                        zeroF.Get()[i] = 0;
                    }
                }
            }
        }

        private partial class Binary2dManager
        {
            /// <summary>
            /// Sets every maximum point (lists in TmSparseImagePoints form) to the maximum of the
            /// output's pixel type; clearOutput first sets the whole output to 0, so that it holds
            /// the maxima only.
            /// </summary>
            internal static void UltimateErodeMaximaToOutput(List<ushort[]> maximaPoints, Image2dData output, bool clearOutput)
            {
                if (clearOutput)
                {
                    for (int y = 0; y < output.Height; y++)
                        for (int x = 0; x < output.Width; x++)
                            Image2dDataPixels.Set(output, x, y, 0, 0);
                }
                if (maximaPoints == null)
                    return;
                double value = output.PixelType == PixelType.Gray32Float ? 1.0 : output.PixelType.GetMaxValue();
                foreach (var rawPoints in maximaPoints)
                {
                    List<int> xs, ys;
                    new TmSparseImagePoints(rawPoints).GetPointList(out xs, out ys);
                    for (int i = 0; i < xs.Count; i++)
                        if (xs[i] >= 0 && xs[i] < output.Width && ys[i] >= 0 && ys[i] < output.Height)
                            Image2dDataPixels.Set(output, xs[i], ys[i], 0, value);
                }
            }
        }
    }
}
