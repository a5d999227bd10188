/*
 * The computing half of LocalExtrema3d (absent; written from ExecuteOnData, the FIR smoothing and
 * LocalExtrema's use of the points), the 3D form of LocalExtrema2d's: a voxel is an extremum when
 * it is a maximum (or, with DetectMinima, a minimum) of its 3 x 3 x 3 neighbourhood (strictly
 * against the neighbours scanned before it) and its curvature, the voxel minus the mean of its
 * neighbours (mean minus voxel for minima), reaches Curvature. The in-place kernel keeps the value
 * of every extremum and sets the rest to 0; the Gray8 kernel writes 255 at every extremum. Points
 * are (x, y, z, value) in the coordinates of the block's bounding box; with ExtremaInLocationArray
 * off, every voxel whose curvature reaches Curvature is listed. FIRGaussKernel is LocalExtrema2d's
 * (the standard discrete convolution of a line with a centred kernel).
 */
using System;
using System.Collections.Generic;
using CyriTix;
using CyriTix.Primitives;
using Vector = Zenlelio.Micro.Processing.Numerics.Vector;

namespace Zenlelio.Micro.Processing.Primitives
{
    public partial class LocalExtrema3d
    {
        /// <summary>
        /// Original copies of the rows already scanned, so the in-place kernel reads unmodified
        /// neighbours; keyed by (z, y).
        /// </summary>
        private readonly Dictionary<long, float[]> originalRows = new Dictionary<long, float[]>();

        /// <summary>
        /// The largest smoothed value of the last scan with its position (x, y, z, value).
        /// </summary>
        private Vector discreteMaximum;

        private unsafe void LocalExtrema(float*[,] p3Inp, float* pOut, int sizeX, int kernelSizeX, int kernelSizeY, int kernelSizeZ, params object[] list)
        {
            float[] result = ScanRow(p3Inp, sizeX, kernelSizeX, kernelSizeY, kernelSizeZ);
            for (int x = 0; x < sizeX; x++)
            {
                pOut[x] = result[x];
            }
        }

        private unsafe void LocalExtrema(float*[,] p3Inp, byte* pOut, int sizeX, int kernelSizeX, int kernelSizeY, int kernelSizeZ, params object[] list)
        {
            float[] result = ScanRow(p3Inp, sizeX, kernelSizeX, kernelSizeY, kernelSizeZ);
            for (int x = 0; x < sizeX; x++)
            {
                pOut[x] = result[x] != 0 ? (byte)255 : (byte)0;
            }
        }

        /// <summary>
        /// Returns the discrete maximum of the last scan (x, y, z, value).
        /// </summary>
        private Vector GetDMC(Image3dData data)
        {
            return discreteMaximum != null ? discreteMaximum.Clone() : new Vector(new[] { double.NaN, double.NaN, double.NaN, double.MinValue });
        }

        private static unsafe void FIRGaussKernel(float* pInp, float* pOut, int size, int kernelSize, params object[] list)
        {
            LocalExtrema2d.FIRGaussKernel(pInp, pOut, size, kernelSize, list);
        }

        private static long RowKey(int z, int y)
        {
            return ((long)z << 32) + (uint)y;
        }

        /// <summary>
        /// Scans one row; returns per voxel 0, or for an extremum its value (in place) or 1.
        /// </summary>
        private unsafe float[] ScanRow(float*[,] p3Inp, int sizeX, int kernelSizeX, int kernelSizeY, int kernelSizeZ)
        {
            int y = CurrentY;
            int z = CurrentZ;
            int top = currentBorder.top;
            int front = currentBorder.front;
            int left = currentBorder.left;
            int rowLength = sizeX + kernelSizeX - 1;
            if (y == 0 && z == 0)
            {
                originalRows.Clear();
                discreteMaximum = null;
            }

            var rows = new float[3, 3][];
            for (int dz = -1; dz <= 1; dz++)
            {
                for (int dy = -1; dy <= 1; dy++)
                {
                    int k = front + dz;
                    int j = top + dy;
                    float[] saved;
                    if (k < 0 || k >= kernelSizeZ || j < 0 || j >= kernelSizeY)
                    {
                        rows[dz + 1, dy + 1] = null;
                    }
                    else if ((dz < 0 || (dz == 0 && dy < 0)) && originalRows.TryGetValue(RowKey(z + dz, y + dy), out saved))
                    {
                        rows[dz + 1, dy + 1] = saved;
                    }
                    else
                    {
                        var copy = new float[rowLength];
                        for (int i = 0; i < rowLength; i++)
                        {
                            copy[i] = p3Inp[k, j][i];
                        }

                        rows[dz + 1, dy + 1] = copy;
                    }
                }
            }

            originalRows[RowKey(z, y)] = rows[1, 1];
            if (y == 0)
            {
                var stale = new List<long>();
                foreach (long key in originalRows.Keys)
                {
                    if ((int)(key >> 32) < z - 1)
                    {
                        stale.Add(key);
                    }
                }

                foreach (long key in stale)
                {
                    originalRows.Remove(key);
                }
            }

            int offsetX = BlockContext != null ? BlockContext.InputBox.X - BlockContext.InputBoundingBox.X : 0;
            int offsetY = BlockContext != null ? BlockContext.InputBox.Y - BlockContext.InputBoundingBox.Y : 0;
            int offsetZ = BlockContext != null ? BlockContext.InputBox.Z - BlockContext.InputBoundingBox.Z : 0;
            float sign = DetectMinima ? -1 : 1;
            var result = new float[sizeX];
            for (int x = 0; x < sizeX; x++)
            {
                int c = left + x;
                float value = rows[1, 1][c];
                bool isExtremum = true;
                double neighbourSum = 0;
                int neighbours = 0;
                for (int dz = -1; dz <= 1; dz++)
                {
                    for (int dy = -1; dy <= 1; dy++)
                    {
                        float[] row = rows[dz + 1, dy + 1];
                        if (row == null)
                        {
                            continue;
                        }

                        for (int dx = -1; dx <= 1; dx++)
                        {
                            int i = c + dx;
                            if ((dz == 0 && dy == 0 && dx == 0) || i < 0 || i >= rowLength)
                            {
                                continue;
                            }

                            float difference = sign * (value - row[i]);
                            bool before = dz < 0 || (dz == 0 && (dy < 0 || (dy == 0 && dx < 0)));
                            if (difference < 0 || (before && difference == 0))
                            {
                                isExtremum = false;
                            }

                            neighbourSum += row[i];
                            neighbours++;
                        }
                    }
                }

                double curvature = neighbours > 0 ? sign * (value - (neighbourSum / neighbours)) : 0;
                bool passes = curvature >= Curvature;
                isExtremum = isExtremum && passes;
                result[x] = isExtremum ? (hasNoOutput ? value : 1f) : 0;

                if (CreateLocationArray && (isExtremum || (!ExtremaInLocationArray && passes)))
                {
                    points.Add(new Vector(new double[] { offsetX + x, offsetY + y, offsetZ + z, value }));
                }

                if (discreteMaximum == null || value > discreteMaximum[3])
                {
                    discreteMaximum = new Vector(new double[] { offsetX + x, offsetY + y, offsetZ + z, value });
                }
            }

            return result;
        }
    }
}
