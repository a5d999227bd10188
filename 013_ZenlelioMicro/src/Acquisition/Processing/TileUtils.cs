/*
 * Computes a tile's offset from a reference tile in a grid taken with a rotated camera. Each
 * column step moves by camera width minus X overlap, and each row step by camera height minus Y
 * overlap. These steps are split into X and Y parts by the sine and cosine of the rotation, which
 * Math.Sin and Math.Cos take in radians.
 */
using System;

namespace Zenlelio.Micro.Acquisition.Processing
{
    internal class TileUtils
    {
        /// <summary>
        /// Collects the deltas for given camera rotation, camera width, height, expected shift in x and y.
        /// Internal.
        /// </summary>
        public struct DeltasForCameraRotation
        {
            private double deltaYPerColumn;
            private double deltaXPerColumn;
            private double deltaXPerRow;
            private double deltaYPerRow;

            public DeltasForCameraRotation(double cameraRotation, int cameraWidth, int cameraHeight, double overlapX, double overlapY)
            {
                double sinx = Math.Sin(cameraRotation);
                double cosx = Math.Cos(cameraRotation);
                // At rotation 0, with width 1000 and overlap 100, deltaXPerColumn is 900 and
                // deltaYPerColumn is 0.
                deltaYPerColumn = sinx * (cameraWidth - overlapX);
                deltaXPerColumn = cosx * (cameraWidth - overlapX);
                deltaXPerRow = sinx * (cameraHeight - overlapY);
                deltaYPerRow = cosx * (cameraHeight - overlapY);
            }

            public double CalculateXOffset(int columnsDiff, int rowsDiff)
            {
                // At rotation 0, with width 1000, height 800 and overlaps 100 and 80, a difference
                // of 2 columns and 1 row gives x 1800 and y 720.
                double xoffset = (columnsDiff * deltaXPerColumn) +
                                 (rowsDiff * deltaXPerRow);
                return xoffset;
            }

            public double CalculateYOffset(int columnsDiff, int rowsDiff)
            {
                double yoffset = (columnsDiff * deltaYPerColumn) +
                                 (rowsDiff * deltaYPerRow);
                return yoffset;
            }

            public override string ToString()
            {
                return String.Format("delta-X/Y-per-column={0:g4},{1:g4} delta-x-yper-row={2:g4},{3:g4}",
                                        deltaXPerColumn, deltaYPerColumn, deltaXPerRow, deltaYPerRow);
            }

        }
    }
}
