/*
 * The managed computing halves of the 3D affine filters, as AffineBase2d.Kernels for volumes: the
 * affine resampling (each output voxel mapped into the input through the block's matrix, read by
 * nearest neighbour, trilinear or tricubic-convolution interpolation, background outside), the
 * two fusion modes and the decimation kernels (the line kernels are the same as in 2D).
 */
namespace Zenlelio.Micro.Processing.Primitives
{
    using System;
    using CyriTix;
    using CyriTix.Primitives;
    using Zenlelio.Micro.Processing.Numerics;

    public abstract partial class AffineBase3d
    {
        // Follows the standard definition: backward mapping of every output voxel through the affine matrix, interpolated in the input; outside the input the background value.
        protected unsafe void AffineTransform(Image3dData imageIn, Image3dData imageOut)
        {
            // ForEachMappedVoxel already picks the output row from z and y, so the 2D sample
            // writer only needs column and channel; outside voxels receive the background.
            this.ForEachMappedVoxel(imageIn, imageOut, (byte* outLine, int x, int y, int z, int c, float value, bool inside, double xi, double yi, double zi) =>
                AffineBase2d.WriteSample(outLine, x, c, imageOut.PixelType, value));
        }

        // Follows the standard definition: weighted sum of the transformed input into the output, the weights volume holding the weight sum so far (AffineFusion3d.WeightFusedData divides by it).
        public unsafe void FusionTransformAverage(Image3dData imageIn, Image3dData weights, Image3dData imageOut, Blender blender)
        {
            // Three per-axis weight tables, pinned below for the whole synchronous traversal.
            double[] wx = blender.WeightsX;
            double[] wy = blender.WeightsY;
            double[] wz = blender.WeightsZ;
            // Fixed once here for the test that stores the weight sum after the last channel.
            int channels = AffineBase2d.Channels(imageOut.PixelType);
            fixed (double* pWx = wx, pWy = wy, pWz = wz)
            {
                double* px = pWx, py = pWy, pz = pWz;
                this.ForEachMappedVoxel(imageIn, imageOut, (byte* outLine, int x, int y, int z, int c, float value, bool inside, double xi, double yi, double zi) =>
                {
                    // Voxels mapped outside the input contribute neither value nor weight.
                    if (!inside)
                        return;
                    // Each coordinate is limited to 0 .. length - 2 of its own table; zi = 5.7
                    // with 6 z weights becomes 4.
                    float w = Blender.GetWeight(AffineBase2d.Clamp((float)xi, wx.Length), AffineBase2d.Clamp((float)yi, wy.Length), AffineBase2d.Clamp((float)zi, wz.Length), px, py, pz);
                    // The weight volume's row is fetched per callback from slice z, row y, one
                    // float per voxel; unlike 2D no thread-static row is needed, since the voxel
                    // callback carries y and z.
                    float* weightSum = (float*)((byte**)weights.GetImage2dDataSlice(z).dataLines)[y] + x;
                    float old = AffineBase2d.ReadSample(outLine, x, c, imageOut.PixelType);
                    float total = *weightSum + w;
                    // For integer outputs every partial sum is rounded and clamped on write, so a
                    // Gray8 running sum stops at 255.
                    AffineBase2d.WriteSample(outLine, x, c, imageOut.PixelType, old + value * w);
                    // Storing the sum once per voxel, after the last channel, keeps a BGR voxel
                    // from adding w three times.
                    if (c == channels - 1)
                        *weightSum = total;
                });
            }
        }

        // Follows the standard definition: maximum of the transformed input and the output.
        public unsafe void FusionTransformMax(Image3dData imageIn, Image3dData imageOut, Blender blender)
        {
            this.ForEachMappedVoxel(imageIn, imageOut, (byte* outLine, int x, int y, int z, int c, float value, bool inside, double xi, double yi, double zi) =>
            {
                // Keeps the larger of stored and new sample; outside voxels and ties leave the
                // output unchanged.
                if (inside && value > AffineBase2d.ReadSample(outLine, x, c, imageOut.PixelType))
                    AffineBase2d.WriteSample(outLine, x, c, imageOut.PixelType, value);
            });
        }

        /// <summary>
        /// The line kernels forward to AffineBase2d, since filtering one line is the same in 2D and
        /// 3D.
        /// </summary>
        private static unsafe void DecKernel(byte* pInp, byte* pOut, int size, int kernelSize, params object[] list) { AffineBase2d.DecKernel(pInp, pOut, size, kernelSize, list); }

        private static unsafe void DecKernel(ushort* pInp, ushort* pOut, int size, int kernelSize, params object[] list) { AffineBase2d.DecKernel(pInp, pOut, size, kernelSize, list); }

        private static unsafe void DecKernel(float* pInp, float* pOut, int size, int kernelSize, params object[] list) { AffineBase2d.DecKernel(pInp, pOut, size, kernelSize, list); }

        private static unsafe void DecKernelBGR(byte* pInp, byte* pOut, int size, int kernelSize, params object[] list) { AffineBase2d.DecKernelBGR(pInp, pOut, size, kernelSize, list); }

        private static unsafe void DecKernelBGR(ushort* pInp, ushort* pOut, int size, int kernelSize, params object[] list) { AffineBase2d.DecKernelBGR(pInp, pOut, size, kernelSize, list); }

        /// <summary>
        /// As MappedPixel with y and z added, so callbacks can locate per-voxel data in other
        /// volumes.
        /// </summary>
        private unsafe delegate void MappedVoxel(byte* outLine, int x, int y, int z, int c, float value, bool inside, double xi, double yi, double zi);

        private unsafe void ForEachMappedVoxel(Image3dData imageIn, Image3dData imageOut, MappedVoxel action)
        {
            var m = new Matrix();
            m.SetZisAffineMatrix(this.matrix, 3);
            // without a background pixel Bv gives zeros; its pixel-type cases are only read when one is set
            float[] background = this.BackgroundPixel == null ? new float[3] : this.Bv;
            PixelType inType = imageIn.PixelType;
            int channels = AffineBase2d.Channels(imageOut.PixelType);
            // Row-pointer tables of every input slice, gathered once so Interpolate reaches any
            // slice by index without fetching slices per voxel.
            var inSlices = new IntPtr[imageIn.depth];
            for (int s = 0; s < imageIn.depth; s++)
                inSlices[s] = imageIn.GetImage2dDataSlice(s).dataLines;
            for (int z = 0; z < imageOut.depth; z++)
            {
                // Output rows are fetched per slice, then indexed by y.
                byte** outLines = (byte**)imageOut.GetImage2dDataSlice(z).dataLines;
                for (int y = 0; y < imageOut.height; y++)
                {
                    byte* outLine = outLines[y];
                    for (int x = 0; x < imageOut.width; x++)
                    {
                        // Backward mapping of output voxel (x, y, z) to input (xi, yi, zi), column
                        // 3 the translation; the matrix is read through its indexer for every
                        // voxel.
                        double xi = m[0, 0] * x + m[0, 1] * y + m[0, 2] * z + m[0, 3];
                        double yi = m[1, 0] * x + m[1, 1] * y + m[1, 2] * z + m[1, 3];
                        double zi = m[2, 0] * x + m[2, 1] * y + m[2, 2] * z + m[2, 3];
                        // Same half-voxel border as 2D on all three axes: depth 20 accepts zi from
                        // -0.5 to 19.5.
                        bool inside = xi >= -0.5 && yi >= -0.5 && zi >= -0.5 && xi <= imageIn.width - 0.5 && yi <= imageIn.height - 0.5 && zi <= imageIn.depth - 0.5;
                        for (int c = 0; c < channels; c++)
                        {
                            // background holds three zeros when no background pixel is set, one
                            // for each possible channel.
                            float value = inside ? Interpolate(inSlices, imageIn.width, imageIn.height, imageIn.depth, inType, xi, yi, zi, c, this.Interpolation) : background[c];
                            action(outLine, x, y, z, c, value, inside, xi, yi, zi);
                        }
                    }
                }
            }
        }

        private static unsafe float Interpolate(IntPtr[] slices, int width, int height, int depth, PixelType type, double x, double y, double z, int c, Interpolation interpolation)
        {
            if (interpolation == Interpolation.NearestNeighbour || interpolation == Interpolation.None)
            {
                // Rounds half up per axis and clamps, so border coordinates such as -0.5 or depth
                // - 0.5 land on the first or last slice.
                int xn = Math.Max(0, Math.Min(width - 1, (int)Math.Floor(x + 0.5)));
                int yn = Math.Max(0, Math.Min(height - 1, (int)Math.Floor(y + 0.5)));
                int zn = Math.Max(0, Math.Min(depth - 1, (int)Math.Floor(z + 0.5)));
                return AffineBase2d.ReadSample(((byte**)slices[zn])[yn], xn, c, type);
            }

            int x0 = (int)Math.Floor(x), y0 = (int)Math.Floor(y), z0 = (int)Math.Floor(z);
            double fx = x - x0, fy = y - y0, fz = z - z0;
            // trilinear: 2 x 2 x 2 neighbours; tricubic convolution (Keys, a = -0.5): 4 x 4 x 4; edges repeated
            bool cubic = interpolation == Interpolation.Cubic;
            // One loop serves both modes: trilinear visits offsets 0 .. 1 and cubic -1 .. 2 on
            // each axis; any mode other than nearest-neighbour, none and cubic takes the trilinear
            // range.
            int from = cubic ? -1 : 0, to = cubic ? 2 : 1;
            double sum = 0;
            for (int k = from; k <= to; k++)
            {
                // Trilinear weights are 1 - f and f, so fz = 0.25 gives 0.75 to slice z0 and 0.25
                // to z0 + 1; cubic uses CubicWeight of the distance.
                double wk = cubic ? AffineBase2d.CubicWeight(k - fz) : (k == 0 ? 1 - fz : fz);
                // Slice, row and column indices are clamped, so neighbours outside the volume
                // repeat the edge.
                byte** lines = (byte**)slices[Math.Max(0, Math.Min(depth - 1, z0 + k))];
                for (int j = from; j <= to; j++)
                {
                    double wj = cubic ? AffineBase2d.CubicWeight(j - fy) : (j == 0 ? 1 - fy : fy);
                    byte* line = lines[Math.Max(0, Math.Min(height - 1, y0 + j))];
                    for (int i = from; i <= to; i++)
                    {
                        double wi = cubic ? AffineBase2d.CubicWeight(i - fx) : (i == 0 ? 1 - fx : fx);
                        // Product of the three axis weights; each axis's weights sum to 1, so a
                        // constant input is reproduced.
                        sum += wk * wj * wi * AffineBase2d.ReadSample(line, Math.Max(0, Math.Min(width - 1, x0 + i)), c, type);
                    }
                }
            }
            // Not clamped here; integer outputs are clamped later by WriteSample.
            return (float)sum;
        }
    }
}
