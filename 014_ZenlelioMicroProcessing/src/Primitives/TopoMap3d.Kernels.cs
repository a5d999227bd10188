/*
 * The computing half of TopoMap3d's passes (absent; written from TopoMap's description of its
 * wavelet fusion). SubbandMaxFilter picks, per subband pixel, the slice whose coefficient has the
 * largest magnitude in a KernelSize window (the slice index goes to the topography, -1 where the
 * fused value given in stays). SubbandSelectionRule makes the subbands' topographies agree (the
 * median of the valid ones). ComposeSubbandFusion takes every subband's coefficient from the slice
 * that the topography names. BinomialFilter smooths with the [1 2 1]/4 kernel. ComposeTopoMap takes
 * each output pixel from the input slice closest to the reconstructed fusion (the slice goes to
 * the guidance map); MapTopography takes it from the slice of the largest local variance.
 */
using System;
using CyriTix;
using CyriTix.Primitives;

namespace Zenlelio.Micro.Processing.Primitives
{
    public partial class TopoMap3d
    {
        /// <summary>
        /// Inputs are count coefficient stacks followed by count fused-input images, and outputs
        /// are count fused outputs followed by count topographies, where count is half the output
        /// array's length. Subband k pairs inputArray[k] and inputArray[count + k] with
        /// outputArray[k] and outputArray[count + k].
        /// </summary>
        private static unsafe void SubbandMaxFilterReal(Image3d[] inputArray, Image3d[] outputArray, int kernelSize, int zOffset, ExecutionSiteHelper siteHelper)
        {
            // Integer division rounds down, so 5 outputs give a count of 2 and the last output is
            // not touched.
            int count = outputArray.Length / 2;
            using (new ImageDataLock1(inputArray))
            using (new ImageDataLock1(outputArray))
            {
                for (int k = 0; k < count; k++)
                {
                    Image3dData coefficients = inputArray[k].Data;
                    Image3dData fusedIn = inputArray[count + k].Data;
                    Image3dData fusedOut = outputArray[k].Data;
                    Image3dData topography = outputArray[count + k].Data;
                    for (int y = 0; y < fusedOut.height; y++)
                    {
                        float* fusedLine = Line(fusedOut, 0, y);
                        float* topoLine = Line(topography, 0, y);
                        for (int x = 0; x < fusedOut.width; x++)
                        {
                            // The fused value given in is the baseline. A slice wins only with a
                            // strictly larger window magnitude, so ties keep the fused value and a
                            // topography of -1.
                            float best = Math.Abs(WindowAbsMax(fusedIn, 0, x, y, kernelSize));
                            int bestZ = -1;
                            for (int z = 0; z < coefficients.depth; z++)
                            {
                                float activity = Math.Abs(WindowAbsMax(coefficients, z, x, y, kernelSize));
                                if (activity > best)
                                {
                                    best = activity;
                                    bestZ = z;
                                }
                            }

                            // The value copied is the centre pixel of the winning slice, not the
                            // window maximum that decided the choice.
                            fusedLine[x] = bestZ < 0 ? Line(fusedIn, 0, y)[x] : Line(coefficients, bestZ, y)[x];
                            // The topography holds the global slice index. A block starting at
                            // zOffset 10 whose winning slice is 2 records 12, and SliceOf later
                            // subtracts the same offset.
                            topoLine[x] = bestZ < 0 ? -1 : bestZ + zOffset;
                        }

                        // Cancellation is checked once per row; returning leaves the remaining
                        // rows and subbands unwritten.
                        if (siteHelper.CancellationPending)
                        {
                            return;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// This uses the same array layout and tie rule as the real version, but on magnitudes of
        /// complex coefficients. The topography goes into the real part of a complex pixel.
        /// </summary>
        private static unsafe void SubbandMaxFilterComplex(Image3d[] inputArray, Image3d[] outputArray, int kernelSize, int zOffset, ExecutionSiteHelper siteHelper)
        {
            int count = outputArray.Length / 2;
            int radius = kernelSize / 2;
            using (new ImageDataLock1(inputArray))
            using (new ImageDataLock1(outputArray))
            {
                for (int k = 0; k < count; k++)
                {
                    Image3dData coefficients = inputArray[k].Data;
                    Image3dData fusedIn = inputArray[count + k].Data;
                    Image3dData fusedOut = outputArray[k].Data;
                    Image3dData topography = outputArray[count + k].Data;
                    for (int y = 0; y < fusedOut.height; y++)
                    {
                        Gray64ComplexFloatPixel* fusedLine = ComplexLine(fusedOut, 0, y);
                        Gray64ComplexFloatPixel* topoLine = ComplexLine(topography, 0, y);
                        for (int x = 0; x < fusedOut.width; x++)
                        {
                            float best = 0;
                            int bestZ = -1;
                            // Index -1 stands for the fused input, read from its slice 0, so it is
                            // tested in the same window loop as the slices.
                            for (int z = -1; z < coefficients.depth; z++)
                            {
                                Image3dData source = z < 0 ? fusedIn : coefficients;
                                // Window columns run from x - radius to x - radius + kernelSize -
                                // 1 and are cut at the border's extent. With kernelSize 3 at x 0
                                // and a left border of 0, the window is columns 0 and 1.
                                int xStart = Math.Max(x - radius, -source.border.left);
                                int xEnd = Math.Min(x - radius + kernelSize, source.width + source.border.right);
                                float activity = 0;
                                for (int dy = -radius; dy < kernelSize - radius; dy++)
                                {
                                    // Rows beyond the image and its border repeat the nearest
                                    // available row.
                                    int row = Math.Max(-source.border.top, Math.Min(source.height - 1 + source.border.bottom, y + dy));
                                    activity = Math.Max(activity, AbsMaxN(ComplexLine(source, Math.Max(z, 0), row) + xStart, Math.Max(0, xEnd - xStart)).Abs());
                                }

                                // Best starts at 0 and the fused input is tested first with >=, so
                                // it always takes the lead. A slice then has to exceed it
                                // strictly, which matches the real version's tie rule.
                                if (activity > best || (z < 0 && activity >= best))
                                {
                                    best = activity;
                                    bestZ = z;
                                }
                            }

                            fusedLine[x] = bestZ < 0 ? ComplexLine(fusedIn, 0, y)[x] : ComplexLine(coefficients, bestZ, y)[x];
                            topoLine[x] = new Gray64ComplexFloatPixel(bestZ < 0 ? -1 : bestZ + zOffset);
                        }

                        if (siteHelper.CancellationPending)
                        {
                            return;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Each input holds one subband's topography. The output pixel is the median of the valid
        /// entries there, so all subbands agree on one slice, or -1 where no subband picked one.
        /// For example, the entries 3, -1, 5 and 2 give 3.
        /// </summary>
        private static unsafe void SubbandSelectionRuleReal(Image3d[] inputArray, Image3d[] outputArray, ExecutionSiteHelper siteHelper)
        {
            using (new ImageDataLock1(inputArray))
            using (new ImageDataLock1(outputArray))
            {
                Image3dData output = outputArray[0].Data;
                // One buffer, with one entry per subband, is reused for every pixel.
                float[] values = new float[inputArray.Length];
                for (int y = 0; y < output.height; y++)
                {
                    float* outLine = Line(output, 0, y);
                    for (int x = 0; x < output.width; x++)
                    {
                        for (int k = 0; k < inputArray.Length; k++)
                        {
                            values[k] = Line(inputArray[k].Data, 0, y)[x];
                        }

                        outLine[x] = MedianOfValid(values);
                    }

                    if (siteHelper.CancellationPending)
                    {
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// This is the complex counterpart, reading and writing the real part. A valid median is
        /// clamped to maxZ - 1, so a median of 7 with maxZ 6 becomes 5, while -1 passes through
        /// unchanged.
        /// </summary>
        private static unsafe void SubbandSelectionRuleComplex(Image3d[] inputArray, Image3d[] outputArray, int maxZ, ExecutionSiteHelper siteHelper)
        {
            using (new ImageDataLock1(inputArray))
            using (new ImageDataLock1(outputArray))
            {
                Image3dData output = outputArray[0].Data;
                float[] values = new float[inputArray.Length];
                for (int y = 0; y < output.height; y++)
                {
                    Gray64ComplexFloatPixel* outLine = ComplexLine(output, 0, y);
                    for (int x = 0; x < output.width; x++)
                    {
                        for (int k = 0; k < inputArray.Length; k++)
                        {
                            values[k] = ComplexLine(inputArray[k].Data, 0, y)[x].Real;
                        }

                        float z = MedianOfValid(values);
                        outLine[x] = new Gray64ComplexFloatPixel(z < 0 ? z : Math.Min(z, maxZ - 1));
                    }

                    if (siteHelper.CancellationPending)
                    {
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// The inputs are count coefficient stacks followed by one topography at index count. For
        /// each pixel, output k takes stack k's coefficient from the slice that the topography
        /// names. Only the overlap of output and topography is written.
        /// </summary>
        private static unsafe void ComposeSubbandFusionReal(Image3d[] inputArray, Image3d[] outputArray, int zOffset, ExecutionSiteHelper siteHelper)
        {
            int count = outputArray.Length;
            using (new ImageDataLock1(inputArray))
            using (new ImageDataLock1(outputArray))
            {
                Image3dData topography = inputArray[count].Data;
                for (int k = 0; k < count; k++)
                {
                    Image3dData coefficients = inputArray[k].Data;
                    Image3dData output = outputArray[k].Data;
                    int height = Math.Min(output.height, topography.height);
                    int width = Math.Min(output.width, topography.width);
                    for (int y = 0; y < height; y++)
                    {
                        float* topoLine = Line(topography, 0, y);
                        float* outLine = Line(output, 0, y);
                        for (int x = 0; x < width; x++)
                        {
                            // SliceOf maps the global index back into this block and clamps it. A
                            // topography of -1 with zOffset 0 therefore reads slice 0.
                            outLine[x] = Line(coefficients, SliceOf(topoLine[x], zOffset, coefficients.depth), y)[x];
                        }

                        if (siteHelper.CancellationPending)
                        {
                            return;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// This is the complex counterpart of ComposeSubbandFusionReal; the topography is read from
        /// the real part of each pixel.
        /// </summary>
        private static unsafe void ComposeSubbandFusionComplex(Image3d[] inputArray, Image3d[] outputArray, int zOffset, ExecutionSiteHelper siteHelper)
        {
            int count = outputArray.Length;
            using (new ImageDataLock1(inputArray))
            using (new ImageDataLock1(outputArray))
            {
                Image3dData topography = inputArray[count].Data;
                for (int k = 0; k < count; k++)
                {
                    Image3dData coefficients = inputArray[k].Data;
                    Image3dData output = outputArray[k].Data;
                    int height = Math.Min(output.height, topography.height);
                    int width = Math.Min(output.width, topography.width);
                    for (int y = 0; y < height; y++)
                    {
                        Gray64ComplexFloatPixel* topoLine = ComplexLine(topography, 0, y);
                        Gray64ComplexFloatPixel* outLine = ComplexLine(output, 0, y);
                        for (int x = 0; x < width; x++)
                        {
                            outLine[x] = ComplexLine(coefficients, SliceOf(topoLine[x].Real, zOffset, coefficients.depth), y)[x];
                        }

                        if (siteHelper.CancellationPending)
                        {
                            return;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Smooths input into output with the binomial kernel [1 2 1]/4 in x and y, iterations times
        /// (the border pixels of the input are read; beyond them the last pixel repeats).
        /// </summary>
        private static unsafe void BinomialFilter(Image2d input, Image2d output, int iterations, IFunctionExecuteSite site)
        {
            using (new ImageDataLock(input, output))
            {
                Image2dData source = input.Data;
                Image2dData target = output.Data;
                // Each pass reaches one pixel further, so the working plane is padded by
                // iterations pixels on every side. The clamping at the plane's own edge then
                // cannot reach the pixels copied out. A 10 x 8 source with 2 iterations gives a 14
                // x 12 plane.
                int r = Math.Max(0, iterations);
                int width = source.width + 2 * r;
                int height = source.height + 2 * r;
                float[] plane = new float[width * height];
                float[] temp = new float[width * height];
                for (int y = 0; y < height; y++)
                {
                    // Plane cells outside the source and its border repeat the outermost available
                    // pixel, both in rows and in columns.
                    int row = Math.Max(-source.border.top, Math.Min(source.height - 1 + source.border.bottom, y - r));
                    float* line = ((float**)source.dataLines)[row];
                    for (int x = 0; x < width; x++)
                    {
                        plane[y * width + x] = line[Math.Max(-source.border.left, Math.Min(source.width - 1 + source.border.right, x - r))];
                    }
                }

                // Each pass is separable: it runs horizontally into temp and then vertically back
                // into plane. The weights 1, 2, 1 over 4 sum to one, so a constant image stays
                // constant.
                for (int i = 0; i < iterations; i++)
                {
                    for (int y = 0; y < height; y++)
                    {
                        for (int x = 0; x < width; x++)
                        {
                            int left = Math.Max(0, x - 1), right = Math.Min(width - 1, x + 1);
                            temp[y * width + x] = (plane[y * width + left] + 2 * plane[y * width + x] + plane[y * width + right]) / 4;
                        }
                    }

                    for (int y = 0; y < height; y++)
                    {
                        int up = Math.Max(0, y - 1), down = Math.Min(height - 1, y + 1);
                        for (int x = 0; x < width; x++)
                        {
                            plane[y * width + x] = (temp[up * width + x] + 2 * temp[y * width + x] + temp[down * width + x]) / 4;
                        }
                    }

                    // Returning here skips the copy below, so output is left unwritten on
                    // cancellation.
                    if (site != null && site.CancellationPending)
                    {
                        return;
                    }
                }

                for (int y = 0; y < Math.Min(target.height, source.height); y++)
                {
                    float* line = ((float**)target.dataLines)[y];
                    for (int x = 0; x < Math.Min(target.width, source.width); x++)
                    {
                        // Adding r undoes the padding, so output pixel (0, 0) comes from plane
                        // cell (r, r).
                        line[x] = plane[(y + r) * width + x + r];
                    }
                }
            }
        }

        /// <summary>
        /// Each output pixel gets the value of the input slice that is closest to the reconstructed
        /// fusion there (the first such slice); the slice index goes to the guidance map at the
        /// block's position.
        /// </summary>
        private static unsafe void ComposeTopoMap(Image3d[] inputArray, Image3d[] outputArray, Image2d guidanceTopoMap, int levels, BlockContext blockContext, ExecutionSiteHelper siteHelper)
        {
            // inputArray[0] is the stack and inputArray[1] the reconstructed fusion; the output is
            // written through SetValue.
            Image3d stack = inputArray[0];
            Image3d output = outputArray[0];
            using (new ImageDataLock1(inputArray))
            {
                Image3dData source = stack.Data;
                Image3dData fusion = inputArray[1].Data;
                // The offsets place this block inside the full-size guidance map. Without a block
                // context, the map is filled from its origin.
                int offsetX = blockContext == null ? 0 : blockContext.OutputBox.X;
                int offsetY = blockContext == null ? 0 : blockContext.OutputBox.Y;
                // Only the overlap of output, stack and fusion is written.
                int height = Math.Min(output.Height, Math.Min(source.height, fusion.height));
                int width = Math.Min(output.Width, Math.Min(source.width, fusion.width));
                for (int y = 0; y < height; y++)
                {
                    float* fusionLine = Line(fusion, 0, y);
                    for (int x = 0; x < width; x++)
                    {
                        int bestZ = 0;
                        float bestDistance = float.MaxValue;
                        for (int z = 0; z < source.depth; z++)
                        {
                            float distance = Math.Abs(Line(source, z, y)[x] - fusionLine[x]);
                            // The strict comparison keeps the first slice on ties. Distances 0.5,
                            // 0.2 and 0.2 give slice 1.
                            if (distance < bestDistance)
                            {
                                bestDistance = distance;
                                bestZ = z;
                            }
                        }

                        // An empty stack writes the fusion value itself and leaves bestZ at 0 for
                        // the guidance map.
                        output.SetValue(x, y, 0, source.depth == 0 ? fusionLine[x] : Line(source, bestZ, y)[x]);
                        // Positions past the guidance map's width or height are skipped, and the
                        // slice index is stored as a 16-bit value.
                        if (guidanceTopoMap != null && x + offsetX < guidanceTopoMap.Width && y + offsetY < guidanceTopoMap.Height)
                        {
                            using (new ImageDataLock(guidanceTopoMap))
                            {
                                ((ushort**)guidanceTopoMap.Data.dataLines)[y + offsetY][x + offsetX] = (ushort)bestZ;
                            }
                        }
                    }

                    if (siteHelper.CancellationPending)
                    {
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Fuses the stack directly: each output pixel comes from the slice whose 3x3 neighbourhood
        /// (clamped at the edges; colour pixels by the mean of their components) varies most.
        /// </summary>
        private static unsafe void MapTopography(Image3d[] inputArray, Image3d[] outputArray, ExecutionSiteHelper siteHelper)
        {
            Image3d stack = inputArray[0];
            Image3d output = outputArray[0];
            // An output with no slices is first initialized to one slice with the stack's size and
            // pixel type.
            if (output.Depth == 0)
            {
                output.Initialize(stack.Width, stack.Height, 1, stack.PixelType, Image3dBorder.Empty);
            }

            int width = stack.Width, height = stack.Height, depth = stack.Depth;
            PixelType componentType = stack.PixelType.GetComponentPixelType();
            // The number of components is bytes per pixel divided by bytes per component, so a
            // float grey pixel gives 1.
            int components = stack.PixelType.GetBytesPerPixel() / componentType.GetBytesPerPixel();
            int bytesPerPixel = stack.PixelType.GetBytesPerPixel();
            using (new ImageDataLock1(stack, output))
            {
                Image3dData source = stack.Data;
                Image3dData target = output.Data;
                // gray holds every slice as single-channel floats, indexed by slice, then row,
                // then column, so variances compare alike for every pixel type.
                float[] gray = new float[width * height * depth];
                for (int z = 0; z < depth; z++)
                {
                    for (int y = 0; y < height; y++)
                    {
                        byte* line = ((byte***)source.dataSlices)[z][y];
                        for (int x = 0; x < width; x++)
                        {
                            float sum = 0;
                            for (int c = 0; c < components; c++)
                            {
                                int i = x * components + c;
                                // A component is read as a byte, a ushort, or otherwise a float.
                                sum += componentType == PixelType.Gray8 ? line[i] : componentType == PixelType.Gray16 ? ((ushort*)line)[i] : ((float*)line)[i];
                            }

                            gray[(z * height + y) * width + x] = sum / components;
                        }
                    }
                }

                float* window = stackalloc float[9];
                for (int y = 0; y < Math.Min(height, target.height); y++)
                {
                    for (int x = 0; x < Math.Min(width, target.width); x++)
                    {
                        int bestZ = 0;
                        // Starting at float.MinValue lets the first slice win even with zero
                        // variance. The strict comparison below keeps the earliest slice of the
                        // largest variance.
                        float best = float.MinValue;
                        for (int z = 0; z < depth; z++)
                        {
                            int n = 0;
                            for (int dy = -1; dy <= 1; dy++)
                            {
                                for (int dx = -1; dx <= 1; dx++)
                                {
                                    // Clamping repeats edge pixels, so the window at corner (0, 0)
                                    // reads pixel (0, 0) four times.
                                    int yy = Math.Max(0, Math.Min(height - 1, y + dy)), xx = Math.Max(0, Math.Min(width - 1, x + dx));
                                    window[n++] = gray[(z * height + yy) * width + xx];
                                }
                            }

                            float variance = Variance(window, 9);
                            if (variance > best)
                            {
                                best = variance;
                                bestZ = z;
                            }
                        }

                        // With no slices there is nothing to choose from, and the output pixel is
                        // left as it was.
                        if (depth == 0)
                        {
                            continue;
                        }

                        // When the pixel types match, all bytes of the chosen pixel are copied,
                        // which keeps its components. Otherwise the grey mean is written through
                        // SetValue.
                        if (target.PixelType == source.PixelType)
                        {
                            byte* from = ((byte***)source.dataSlices)[bestZ][y] + x * bytesPerPixel;
                            byte* to = ((byte***)target.dataSlices)[0][y] + x * bytesPerPixel;
                            for (int b = 0; b < bytesPerPixel; b++)
                            {
                                to[b] = from[b];
                            }
                        }
                        else
                        {
                            output.SetValue(x, y, 0, gray[(bestZ * height + y) * width + x]);
                        }
                    }

                    if (siteHelper.CancellationPending)
                    {
                        return;
                    }
                }
            }
        }

        private static unsafe float* Line(Image3dData data, int z, int y)
        {
            // dataSlices holds, for each slice, an array of row pointers. Callers pass negative
            // rows to reach border rows.
            return ((float***)data.dataSlices)[z][y];
        }

        private static unsafe Gray64ComplexFloatPixel* ComplexLine(Image3dData data, int z, int y)
        {
            return ((Gray64ComplexFloatPixel***)data.dataSlices)[z][y];
        }

        /// <summary>
        /// The value of largest magnitude in the kernelSize by kernelSize window at x, y of slice z
        /// (the window starts kernelSize / 2 before the pixel; it reaches into the border, no further).
        /// </summary>
        private static unsafe float WindowAbsMax(Image3dData data, int z, int x, int y, int kernelSize)
        {
            // With kernelSize 4, the radius is 2, so the window covers columns x - 2 to x + 1 and
            // rows y - 2 to y + 1. The signed value is returned, and callers take its magnitude.
            int radius = kernelSize / 2;
            int xStart = Math.Max(x - radius, -data.border.left);
            int xEnd = Math.Min(x - radius + kernelSize, data.width + data.border.right);
            float max = 0;
            // Math.Max(1, kernelSize) keeps at least row y itself when kernelSize is 0.
            for (int dy = -radius; dy < Math.Max(1, kernelSize) - radius; dy++)
            {
                int row = Math.Max(-data.border.top, Math.Min(data.height - 1 + data.border.bottom, y + dy));
                float value = AbsMaxN(Line(data, z, row) + xStart, Math.Max(0, xEnd - xStart));
                if (Math.Abs(value) > Math.Abs(max))
                {
                    max = value;
                }
            }

            return max;
        }

        /// <summary>
        /// The median of the non-negative values (the lower one of an even count); -1 when there is none.
        /// </summary>
        private static float MedianOfValid(float[] values)
        {
            // Negative values mark positions where no slice was chosen, so they are dropped before
            // sorting.
            float[] valid = Array.FindAll(values, v => v >= 0);
            if (valid.Length == 0)
            {
                return -1;
            }

            Array.Sort(valid);
            // The index (n - 1) / 2 picks the lower middle value: the valid values 1, 2, 4 and 6
            // give 2.
            return valid[(valid.Length - 1) / 2];
        }

        /// <summary>
        /// The block's slice that a topography value names (rounded, less the block's z origin), kept inside the block.
        /// </summary>
        private static int SliceOf(float topography, int zOffset, int depth)
        {
            // For example, a topography of 12.6 with zOffset 10 and depth 4 rounds to 13, less 10
            // gives slice 3. A value of 14.2 gives 4, which is clamped to 3. Math.Round rounds
            // halves to even, so 12.5 becomes 12.
            return Math.Max(0, Math.Min(depth - 1, (int)Math.Round(topography) - zOffset));
        }
    }
}
