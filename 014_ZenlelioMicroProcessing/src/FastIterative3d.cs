/*
 * Holds the settings and results of one iterative float image update, whose kind is chosen by
 * Operation. Only the two total-variation update kinds change the required border, which they take
 * from Divergence3d; every other kind keeps the base border.
 */
using System;

using CyriTix;
using Zenlelio.Micro.Processing;
using CyriTix.Primitives;
using Zenlelio.Micro.Reflection;
using Zenlelio.Micro.Processing.Primitives;
using Zenlelio.Micro.Processing.Ipp;

namespace Zenlelio.Micro.Processing
{
    public class FastIterative3d : ImageProcessingPrimitive3d
    {
        #region Constructors

        /// <summary>
        /// Defaults are three sub-iterations and a step of 0.02; Weight, Factor and Offset start at
        /// zero.
        /// </summary>
        public FastIterative3d()
        {
            TvSubIterations = 3;
            Dt = 0.02;
        }

        #endregion

        #region Properties

        FastIterativeOperation operation;
        public FastIterativeOperation Operation
        {
            get
            {
                return (operation);
            }
            set
            {
                operation = value;
            }
        }
        public double Weight
        {
            get;
            set;
        }

        public double Dt
        {
            get;
            set;
        }

        /// <summary>
        /// MeritValue, MinimumValue and MaximumValue can only be read from outside this class.
        /// </summary>
        double meritValue;
        public double MeritValue
        {
            get
            {
                return (meritValue);
            }
        }

        float minimumValue;
        public float MinimumValue
        {
            get
            {
                return (minimumValue);
            }
        }

        float maximumValue;
        public float MaximumValue
        {
            get
            {
                return (maximumValue);
            }
        }

        public int TvSubIterations
        {
            get;
            set;
        }

        public float Factor
        {
            get;
            set;
        }

        public float Offset
        {
            get;
            set;
        }

        #endregion

        public override bool SupportsInputPixelType(PixelType pixelType)
        {
            // Accepts one float channel or three float channels per pixel.
            return (pixelType == PixelType.Gray32Float || pixelType == PixelType.Bgr96Float);
        }

        /// <summary>
        /// Runs the selected total-variation update on the locked images. Input 0 holds the
        /// estimate after the plain likelihood step, input 1 the previous estimate (input 2, the
        /// blurred estimate, is not read); output 0 receives the regularized estimate.
        /// </summary>
        public override void Execute()
        {
            var images = new Image3d[InputArray.Length + OutputArray.Length];
            InputArray.CopyTo(images, 0);
            OutputArray.CopyTo(images, InputArray.Length);
            using (new ImageDataLock(images))
            {
                ExecuteOnData(InputArray, OutputArray);
            }
        }

        /// <summary>
        /// TvSubIterations explicit steps of the total-variation flow with step Dt, each using the
        /// divergence of the normalized gradient (weighted by half of Weight, as Divergence3d
        /// computes it) of the current estimate. MeinelTvUpdate adds the divergence term
        /// (u += Dt * div); RlTvUpdate divides by the Richardson-Lucy TV denominator
        /// (u /= 1 - Dt * div). Values are kept non-negative. MeritValue is the sum of squared deviations of output / previous
        /// estimate from 1, as in FastIterative2d.
        /// </summary>
        private void ExecuteOnData(Image3d[] inputs3d, Image3d[] outputs3d)
        {
            Image3d input = inputs3d[0];
            // The whole buffer of each slice is used, border included (as Divergence3d does).
            int width = input.TotalWidth;
            int height = input.TotalHeight;
            int depth = input.Depth;
            int components = PixelHelper.GetComponentCount(input.PixelType);
            float[] u = ReadVolume(input, components);

            // Only the total-variation updates run in 3D (FastIterative takes every other
            // operation plane by plane through FastIterative2d); like FastIterative2d, any other
            // operation leaves the output and the results unchanged.
            if (operation != FastIterativeOperation.MeinelTvUpdate && operation != FastIterativeOperation.RlTvUpdate)
            {
                return;
            }

            {
                float weight = (float)Weight * 0.5f;
                float dt = (float)Dt;
                float[] divergence = new float[u.Length];
                for (int iteration = 0; iteration < TvSubIterations; iteration++)
                {
                    if (ExecuteSite != null && ExecuteSite.CancellationPending)
                    {
                        break;
                    }

                    ComputeDivergence(u, divergence, width, height, depth, components, weight);
                    for (int i = 0; i < u.Length; i++)
                    {
                        float value;
                        if (operation == FastIterativeOperation.MeinelTvUpdate)
                        {
                            value = u[i] + dt * divergence[i];
                        }
                        else
                        {
                            float denominator = 1.0f - dt * divergence[i];
                            value = denominator > 1e-3f ? u[i] / denominator : u[i] / 1e-3f;
                        }

                        u[i] = value > 0 ? value : 0;
                    }
                }
            }

            float[] previous = inputs3d.Length > 1 ? ReadVolume(inputs3d[1], components) : null;
            double merit = 0.0;
            float minimum = float.MaxValue;
            float maximum = float.MinValue;
            for (int i = 0; i < u.Length; i++)
            {
                float s = u[i];
                if (previous != null && previous[i] != 0 && s != 0)
                {
                    float quotient = s / previous[i] - 1.0f;
                    merit += quotient * quotient;
                }

                if (s > maximum)
                {
                    maximum = s;
                }

                if (s < minimum)
                {
                    minimum = s;
                }
            }

            WriteVolume(outputs3d[0], u, components);
            meritValue = merit;
            minimumValue = minimum;
            maximumValue = maximum;
        }

        /// <summary>
        /// weight * div(grad u / |grad u|) per component, with central differences and the edge
        /// voxels repeated outside the volume (the Copy border that GetBorder3d asks for).
        /// </summary>
        private static void ComputeDivergence(float[] u, float[] divergence, int width, int height, int depth, int components, float weight)
        {
            int rowLength = width * components;
            int sliceLength = rowLength * height;
            float[] gx = new float[u.Length];
            float[] gy = new float[u.Length];
            float[] gz = new float[u.Length];
            for (int z = 0; z < depth; z++)
            {
                for (int y = 0; y < height; y++)
                {
                    for (int x = 0; x < width; x++)
                    {
                        for (int c = 0; c < components; c++)
                        {
                            int i = z * sliceLength + y * rowLength + x * components + c;
                            float dx = (u[Index(x + 1, y, z, c, width, height, depth, components)] - u[Index(x - 1, y, z, c, width, height, depth, components)]) * 0.5f;
                            float dy = (u[Index(x, y + 1, z, c, width, height, depth, components)] - u[Index(x, y - 1, z, c, width, height, depth, components)]) * 0.5f;
                            float dz = (u[Index(x, y, z + 1, c, width, height, depth, components)] - u[Index(x, y, z - 1, c, width, height, depth, components)]) * 0.5f;
                            float norm = (float)Math.Sqrt(dx * dx + dy * dy + dz * dz + 1E-06f);
                            gx[i] = dx / norm;
                            gy[i] = dy / norm;
                            gz[i] = dz / norm;
                        }
                    }
                }
            }

            for (int z = 0; z < depth; z++)
            {
                for (int y = 0; y < height; y++)
                {
                    for (int x = 0; x < width; x++)
                    {
                        for (int c = 0; c < components; c++)
                        {
                            int i = z * sliceLength + y * rowLength + x * components + c;
                            float sum = (gx[Index(x + 1, y, z, c, width, height, depth, components)] - gx[Index(x - 1, y, z, c, width, height, depth, components)]) * 0.5f
                                + (gy[Index(x, y + 1, z, c, width, height, depth, components)] - gy[Index(x, y - 1, z, c, width, height, depth, components)]) * 0.5f
                                + (gz[Index(x, y, z + 1, c, width, height, depth, components)] - gz[Index(x, y, z - 1, c, width, height, depth, components)]) * 0.5f;
                            divergence[i] = sum * weight;
                        }
                    }
                }
            }
        }

        private static int Index(int x, int y, int z, int c, int width, int height, int depth, int components)
        {
            x = x < 0 ? 0 : (x >= width ? width - 1 : x);
            y = y < 0 ? 0 : (y >= height ? height - 1 : y);
            z = z < 0 ? 0 : (z >= depth ? depth - 1 : z);
            return ((z * height + y) * width + x) * components + c;
        }

        /// <summary>Copies the float voxels of a locked image into one array, slice by slice, row by row.</summary>
        private static unsafe float[] ReadVolume(Image3d image, int components)
        {
            int rowLength = image.TotalWidth * components;
            float[] values = new float[rowLength * image.TotalHeight * image.Depth];
            for (int z = 0; z < image.Depth; z++)
            {
                Image2dData slice = image.Data.GetImage2dDataSlice(z);
                byte* buffer = (byte*)slice.GetDataBuffer();
                for (int y = 0; y < image.TotalHeight; y++)
                {
                    float* row = (float*)(buffer + (long)y * slice.Stride);
                    int offset = (z * image.TotalHeight + y) * rowLength;
                    for (int x = 0; x < rowLength; x++)
                    {
                        values[offset + x] = row[x];
                    }
                }
            }

            return values;
        }

        /// <summary>Writes an array made by ReadVolume back into a locked float image of the same size.</summary>
        private static unsafe void WriteVolume(Image3d image, float[] values, int components)
        {
            int rowLength = image.TotalWidth * components;
            for (int z = 0; z < image.Depth; z++)
            {
                Image2dData slice = image.Data.GetImage2dDataSlice(z);
                byte* buffer = (byte*)slice.GetDataBuffer();
                for (int y = 0; y < image.TotalHeight; y++)
                {
                    float* row = (float*)(buffer + (long)y * slice.Stride);
                    int offset = (z * image.TotalHeight + y) * rowLength;
                    for (int x = 0; x < rowLength; x++)
                    {
                        row[x] = values[offset + x];
                    }
                }
            }
        }

        public override Image3dBorder GetBorder3d()
        {
            // The border depends on Operation, so Operation must be set before the border is
            // queried.
            if (operation == FastIterativeOperation.RlTvUpdate || operation == FastIterativeOperation.MeinelTvUpdate)
            {
                // A fresh Divergence3d is built only to ask for its border, so these updates get
                // the same padding that a divergence step needs.
                return ((new Divergence3d()).GetBorder3d());
            }
            else
            {
                return (base.GetBorder3d());
            }
        }
    }
}
