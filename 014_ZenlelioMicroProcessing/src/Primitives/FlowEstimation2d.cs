/*
 * Starts motion-field estimation on 2D data, taking source, gradient, destination and mask from
 * the input array and exposing Kx and Px as results.
 */
using System;

using CyriTix;
using CyriTix.Primitives;
using Zenlelio.Micro.Processing.Numerics;
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.Processing.Primitives
{
    public partial class FlowEstimation2d : ImageProcessingPrimitive2d
    {
        [FunctionProperty]
        public TileContext TileContext { get; set; }

        [FunctionProperty]
        public ElasticParameters Parameters { get; set; }
   
        [DataOutput("Kx")]
        public Vector Kx { get; private set; }

        [DataOutput("Px")]
        public Matrix Px { get; private set; }


        public void ExecuteOnData(Image2dData[] inputDataArray, Image2dData[] outputDataArray)
        {
            // Input order here is source, gradient, destination, mask, unlike Merit2d, which takes
            // the destination second.
            Image2dData sourceData = inputDataArray[0];
            Image2dData gradientData = inputDataArray[1];
            Image2dData destinationData = inputDataArray[2];
            Image2dData maskData = inputDataArray[3];

            // The masked test passes whenever all Rigid bits are set, even when combined with
            // other options.
            if ((Parameters.Model & ElasticOptions.Rigid) == ElasticOptions.Rigid)
            {
                EstimateAll(sourceData, gradientData, destinationData, maskData);
                return;
            }
        }


        /// <summary>
        /// Runs ExecuteOnData on the four inputs, locked while their buffers are in use; the
        /// primitive has no image output.
        /// </summary>
        public override void Execute()
        {
            using (new ImageDataLock(InputArray))
            {
                ExecuteOnData(Array.ConvertAll(InputArray, image => image.Data), null);
            }
        }

        /// <summary>
        /// Accumulates the normal equations of the linearized global model
        /// destination(x) = c * source(A x + t) + b over the tile, with the eight parameters in
        /// the order of ElasticParameterBase.MDef (a11, a12, a21, a22, tx, ty, c, b). Each pixel
        /// gives the row k = (gx x, gx y, gy x, gy y, gx, gy, source, 1) and the value
        /// destination + gx x + gy y, so that the identity solves equal images. The parameters that
        /// the model leaves out (Parameters.Index, RankE) keep their MDef value and move to the
        /// right-hand side. Px = sum of w k k^T, Kx = sum of w k r over the active parameters,
        /// w being the mask value (every pixel weighs 1 without a mask). The gradient (gx, gy) is
        /// read from a complex gradient image, or taken by central differences of the source.
        /// Coordinates are those of the tile's place in the image (TileContext.InputRect).
        /// </summary>
        private unsafe void EstimateAll(Image2dData sourceData, Image2dData gradientData, Image2dData destinationData, Image2dData maskData)
        {
            int rank = Parameters.RankE;
            int[] index = Parameters.Index;
            float[] mdef = Parameters.MDef;
            var px = new Matrix(rank, rank);
            var kx = new Vector(rank);

            int width = sourceData.Width;
            int height = sourceData.Height;
            int offsetX = TileContext != null ? TileContext.InputRect.X : 0;
            int offsetY = TileContext != null ? TileContext.InputRect.Y : 0;
            bool complexGradient = !gradientData.IsEmpty && gradientData.PixelType == PixelType.Gray64ComplexFloat;

            byte* source = (byte*)sourceData.GetDataBuffer();
            byte* destination = (byte*)destinationData.GetDataBuffer();
            byte* gradient = !gradientData.IsEmpty ? (byte*)gradientData.GetDataBuffer() : null;
            byte* mask = !maskData.IsEmpty ? (byte*)maskData.GetDataBuffer() : null;

            var row = new double[8];
            var active = new double[rank];
            var sumP = new double[rank, rank];
            var sumK = new double[rank];

            for (int y = 0; y < height; y++)
            {
                float* sourceRow = (float*)(source + (long)y * sourceData.Stride);
                float* destinationRow = (float*)(destination + (long)y * destinationData.Stride);
                for (int x = 0; x < width; x++)
                {
                    double w = mask != null ? ReadValue(maskData, mask, x, y) : 1.0;
                    if (w <= 0)
                    {
                        continue;
                    }

                    double gx, gy;
                    if (complexGradient)
                    {
                        float* gradientRow = (float*)(gradient + (long)y * gradientData.Stride);
                        gx = gradientRow[2 * x];
                        gy = gradientRow[2 * x + 1];
                    }
                    else
                    {
                        float* up = (float*)(source + (long)Math.Max(y - 1, 0) * sourceData.Stride);
                        float* down = (float*)(source + (long)Math.Min(y + 1, height - 1) * sourceData.Stride);
                        gx = (sourceRow[Math.Min(x + 1, width - 1)] - sourceRow[Math.Max(x - 1, 0)]) * 0.5;
                        gy = (down[x] - up[x]) * 0.5;
                    }

                    double px0 = x + offsetX;
                    double py0 = y + offsetY;
                    double value = sourceRow[x];
                    row[0] = gx * px0;
                    row[1] = gx * py0;
                    row[2] = gy * px0;
                    row[3] = gy * py0;
                    row[4] = gx;
                    row[5] = gy;
                    row[6] = value;
                    row[7] = 1.0;

                    double r = destinationRow[x] + gx * px0 + gy * py0;
                    for (int j = 0; j < 8; j++)
                    {
                        if (Array.IndexOf(index, j) < 0)
                        {
                            r -= row[j] * mdef[j];
                        }
                    }

                    for (int i = 0; i < rank; i++)
                    {
                        active[i] = row[index[i]];
                    }

                    for (int i = 0; i < rank; i++)
                    {
                        sumK[i] += w * active[i] * r;
                        for (int j = 0; j < rank; j++)
                        {
                            sumP[i, j] += w * active[i] * active[j];
                        }
                    }
                }
            }

            for (int i = 0; i < rank; i++)
            {
                kx[i] = sumK[i];
                for (int j = 0; j < rank; j++)
                {
                    px[i, j] = sumP[i, j];
                }
            }

            Kx = kx;
            Px = px;
        }

        /// <summary>One mask value as a number, whatever the mask's gray pixel type.</summary>
        private static unsafe double ReadValue(Image2dData data, byte* buffer, int x, int y)
        {
            byte* row = buffer + (long)y * data.Stride;
            switch (data.PixelType)
            {
                case PixelType.Gray8:
                    return row[x];
                case PixelType.Gray16:
                    return ((ushort*)row)[x];
                default:
                    return ((float*)row)[x];
            }
        }

        public override bool SupportsInputPixelType(PixelType pixelType)
        {
            // Only Gray32 inputs are accepted.
            return (pixelType == PixelType.Gray32Float);
        }
    }
}
