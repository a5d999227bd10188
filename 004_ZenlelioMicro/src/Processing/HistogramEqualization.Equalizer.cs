/*
 * The computing halves of HistogramEqualization (standard definitions): CreateHistogram runs the
 * histogram sub-function and returns its bin counts (colour channels summed into one table), and
 * Equalizer.ProcessTile maps every pixel component of a tile through the lookup table and hands the
 * result to the output assembler at the tile's output bounds.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

using CyriTix;
using CyriTix.Primitives;
using Zenlelio.Micro.Processing.Components;
using Zenlelio.Micro.Processing.Primitives;

namespace Zenlelio.Micro.Processing
{
    public partial class HistogramEqualization
    {
        /// <summary>
        /// Runs the histogram function on its input and returns the counts per gray value.
        /// </summary>
        private ulong[] CreateHistogram(ImageHistogram imageHistogram, double progressWeight)
        {
            // The sub-function has to run first, because the counts read below come from that run;
            // progressWeight is passed straight to it.
            this.RunSubFunction(imageHistogram, progressWeight);

            HistogramCollection histograms = imageHistogram.Histogram;
            // Merge adds into sum, so the first channel's histogram is cloned and the function's
            // own table is not altered. At least one channel histogram is needed.
            Histogram sum = histograms[0].Clone();
            // A gray image has one histogram, so this loop does not run and the first histogram's
            // counts are returned unchanged.
            for (int c = 1; c < histograms.Count; c++)
            {
                sum.Merge(histograms[c]);
            }

            return sum.GetArray();
        }

        private sealed partial class Equalizer
        {
            /// <summary>
            /// Lets only one thread at a time allocate images through ImageFactory in ProcessTile,
            /// while the table work itself runs outside the lock.
            /// </summary>
            private readonly object allocationLock = new object();

            /// <summary>
            /// Applies the lookup table to one tile of the 2D input and adds it to the output.
            /// </summary>
            private void ProcessTile(ImageAccessor inputImage, SubsetBounds bounds, Int32Rect tile, ulong[] lookupTable)
            {
                IEnumerable<Image2d> inputs;
                Image2d[] outputs;
                lock (this.allocationLock)
                {
                    // The output images are made to match the input images, so the Zip below pairs
                    // each input with the output at the same position.
                    inputs = this.ImageFactory.CreateInputImages(inputImage, tile, 2.0f, PixelHelper.GetIsInteger, Image2dBorder.Empty);
                    outputs = this.ImageFactory.CreateOutputImages(inputs, Image2dInitializeModes.Extent);
                }

                // Each input is released as soon as its table has been applied. If the two
                // sequences differed in length, Zip would drop the extra items.
                foreach (var io in inputs.Zip(outputs, Tuple.Create))
                {
                    // Cancellation is checked once per image rather than once per tile.
                    this.CheckCancel();
                    ApplyLookupTable(io.Item1, io.Item2, lookupTable);
                    this.ImageFactory.Release(io.Item1);
                }

                // The outputs must be added before they are released, since the assembler receives
                // these same images.
                this.outputAssembler.Add(outputs, this.BoundsTransform.Transform(bounds, tile));
                this.ImageFactory.Release(outputs);
            }

            /// <summary>
            /// output = table[input] for every component (8, 16 or 32 bits) of every pixel.
            /// </summary>
            private static unsafe void ApplyLookupTable(Image2d input, Image2d output, ulong[] lookupTable)
            {
                // The data pointers read below are used only while this lock is held.
                using (new ImageDataLock(input, output))
                {
                    Image2dData inData = input.Data;
                    Image2dData outData = output.Data;
                    PixelType pixelType = inData.PixelType;
                    int components = PixelHelper.GetComponentCount(pixelType);
                    // The result selects the switch case. For example, a 6-byte pixel with 3
                    // components gives 2 and takes the ushort path.
                    int bytesPerComponent = PixelHelper.GetBytesPerPixel(pixelType) / components;
                    // Each row is processed only as far as the narrower image, counted in
                    // components. For example, a width of 100 with 3 components gives 300 values
                    // per row.
                    int count = Math.Min(inData.width, outData.width) * components;
                    int height = Math.Min(inData.height, outData.height);
                    // Values beyond the table map to its last entry. For example, with 256 entries
                    // a 16-bit value of 1000 reads index 255.
                    int last = lookupTable.Length - 1;
                    byte** inLines = (byte**)inData.dataLines;
                    byte** outLines = (byte**)outData.dataLines;

                    for (int y = 0; y < height; y++)
                    {
                        switch (bytesPerComponent)
                        {
                            case 1:
                                {
                                    byte* src = inLines[y];
                                    byte* dst = outLines[y];
                                    for (int i = 0; i < count; i++)
                                    {
                                        // The table entry is cast to the component size, so any
                                        // bits above 8 are dropped.
                                        dst[i] = (byte)lookupTable[Math.Min(src[i], last)];
                                    }
                                }
                                break;

                            case 2:
                                {
                                    ushort* src = (ushort*)inLines[y];
                                    ushort* dst = (ushort*)outLines[y];
                                    for (int i = 0; i < count; i++)
                                    {
                                        dst[i] = (ushort)lookupTable[Math.Min(src[i], last)];
                                    }
                                }
                                break;

                            // Four bytes, and any size other than 1 or 2, are read as 32-bit
                            // components.
                            default:
                                {
                                    uint* src = (uint*)inLines[y];
                                    uint* dst = (uint*)outLines[y];
                                    for (int i = 0; i < count; i++)
                                    {
                                        // The clamp is done in uint before the cast to int, so a
                                        // value above int.MaxValue cannot become a negative index.
                                        dst[i] = (uint)lookupTable[(int)Math.Min(src[i], (uint)last)];
                                    }
                                }
                                break;
                        }
                    }
                }
            }
        }
    }
}
