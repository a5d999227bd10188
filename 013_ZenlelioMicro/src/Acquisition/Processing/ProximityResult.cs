/*
 * Wraps a width x height grid of match scores, one per tried shift. The constructor works out once
 * where the largest and smallest scores lie, plus the mean and standard deviation over the grid.
 * UseMaxOrMinForBest turns the mode into a choice between the maximum and minimum position, which
 * BestPositionX and BestPositionY then report. Individual scores are read in row-major order
 * through GetValueAt.
 */
using System;
using CyriTix;
using Zenlelio.Micro.Processing.Ipp;

namespace Zenlelio.Micro.Acquisition.Processing
{
    /// <summary>
    /// This class holds the result of a proximity or crosscorrelation operation. A result object
    /// is always calculated for a certain proximity search, thus the notion (up, down, left, right).
    /// </summary>
    public class ProximityResult
    {
        private readonly int width;
        private readonly int height;
        /// <summary>
        /// Kept as given, not copied. The statistics are cached at construction, so later writes to
        /// the array change GetValueAt but not the cached positions, mean or deviation.
        /// </summary>
        private readonly float[] correlationResults;
        private readonly ProximityMeasureMode mode;
        private int xMax;
        private int yMax;
        private int xMin;
        private int yMin;
        private double meanValue;
        private double stdDeviation;


        public ProximityResult(ProximityMeasureMode mode, int width, int height, float[] result)
        {
            // A longer array is accepted, and only its first width*height values are used, in rows
            // of width. A null array throws NullReferenceException at Length.
            if (result.Length < width * height) throw new ArgumentException("Array too small.");

            this.width = width;
            this.height = height;
            this.correlationResults = result;
            this.mode = mode;
            // Runs after the fields are set because it reads width, height and the array.
            CalcMaxMinMeanStdDev();
        }


        public int Width
        {
            get { return this.width; }
        }

        public int Height
        {
            get { return this.height; }
        }

        public ProximityMeasureMode Mode
        {
            get { return this.mode; }
        }

        /// <summary>
        /// Horizontal position of the maximum.
        /// </summary>
        public int MaximumPosX
        {
            // Result may also be calculted dynamically using IPP's MinMaxIndex, should there be performance issues
            get { return this.xMax; }
        }

        /// <summary>
        /// Vertical position of the maximum.
        /// </summary>
        public int MaximumPosY
        {
            get { return this.yMax; }
        }


        /// <summary>
        /// Horizontal position of the minimum.
        /// </summary>
        public int MinimumPosX
        {
            // Result may also be calculted dynamically using IPP's MinMaxIndex, should there be performance issues
            get { return this.xMin; }
        }

        /// <summary>
        /// Vertical position of the minimum.
        /// </summary>
        public int MinimumPosY
        {
            get { return this.yMin; }
        }


        /// <summary>
        /// This implies the best position X. It returns either the minimum or the
        /// maximum of the result, depending on the calculation mode used.
        /// </summary>
        public int BestPositionX
        {
            get
            {
                // For the cross-correlation modes the maximum position is taken; for the Euclidean
                // modes the minimum, where the distance is smallest.
                return UseMaxOrMinForBest ? MaximumPosX : MinimumPosX;
            }
        }


        /// <summary>
        /// This implies the best position Y. It returns either the minimum or the
        /// maximum of the result, depending on the calculation mode used.
        /// </summary>
        public int BestPositionY
        {
            get
            {
                return UseMaxOrMinForBest ? MaximumPosY : MinimumPosY;
            }
        }


        /// <summary>
        /// This returns the largest value of the proximity/cross correlation result.
        /// </summary>
        public float MaxValue
        {
            // Result may also be calculted dynamically using IPP's MinMaxIndex, should there be performance issues
            get { return GetValueAt(MaximumPosX, MaximumPosY); }
        }


        /// <summary>
        /// This returns the smallest value of the proximity/cross correlation result.
        /// </summary>
        public float MinValue
        {
            get { return GetValueAt(MinimumPosX, MinimumPosY); }
        }


        /// <summary>
        /// Returns the arithmetic mean of the correlation values.
        /// </summary>
        public double MeanValue
        {
            // Result may also be calculated dynamically using IPP's IppPrimitives.Mean
            get { return this.meanValue; }
        }


        /// <summary>
        /// Returns the standard deviation from the mean value.
        /// </summary>
        public double StandardDeviation
        {
            // Result may also be calculated dynamically using IPP's IppPrimitives.StdDev
            get { return this.stdDeviation; }
        }

        /// <summary>
        /// Returns the correlation result at that very position.
        /// </summary>
        /// <param name="x">Horizonal offset in image, must be an integer.</param>
        /// <param name="y">Vertival offset in image, must be an integer.</param>
        /// <returns></returns>
        public float GetValueAt(int x, int y)
        {
            // Row-major index with no range check of its own. With width 11, (3,2) reads element
            // 25. An x past width lands in the next row, and an index beyond the array throws
            // IndexOutOfRangeException.
            return correlationResults[x + y * width];
        }

        /// <summary>
        /// Depending on the correlation/proximity method used, either bigger or smaller correlation
        /// values imply a better match.
        /// </summary>
        /// <returns></returns>
        public bool UseMaxOrMinForBest
        {
            get
            {
                // Any other mode throws ArgumentException, and so do BestPositionX and
                // BestPositionY, which go through here.
                switch (Mode)
                {
                    case ProximityMeasureMode.Euclidian:
                    case ProximityMeasureMode.EuclidianRoiOnly:
                        return false;

                    case ProximityMeasureMode.CrossCorrelation:
                    case ProximityMeasureMode.CrossCorrelationRoiOnly:
                        return true;

                    default:
                        throw new ArgumentException("Invalid ProximityMeasureMode.");
                }
            }
        }
        /// <summary>
        /// This method returns a string describing the current object.
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            // Placeholders follow argument order, not reading order: Mode is {7} and the minimum
            // fields are {8} to {10}.
            return string.Format("Mode={7} Width={0} Height={1} MaxValue={2} at ({3},{4}) MinValue={8} at ({9},{10}) Mean={5} StdDev={6}",
                Width, Height, MaxValue, MaximumPosX, MaximumPosY, MeanValue, StandardDeviation, Mode.ToString(),
                MinValue, MinimumPosX, MinimumPosY);
        }


        /// <summary>
        /// This method determines the position of the maximum, the minimum, the mean value, and the standard
        /// deviation of the correlation result. 
        /// </summary>
        unsafe private void CalcMaxMinMeanStdDev()
        {
            // fixed pins the array so the native routines can read it through a pointer while the
            // garbage collector cannot move it.
            fixed (float* ptr = correlationResults)
            {
#pragma warning disable CS0618 // Type or member is obsolete
                // Step width*4 is the row length in bytes of 32-bit float pixels. Items 2 and 3
                // give the maximum position and items 5 and 6 the minimum. The float items are not
                // kept; MaxValue and MinValue read the array again.
                Tuple<float, int, int, float, int, int> minMax = IppPrimitives.MinMaxIndex(PixelType.Gray32Float, new IntPtr(ptr), width * 4, width, height);
#pragma warning restore CS0618 // Type or member is obsolete
                xMin = minMax.Item5;
                yMin = minMax.Item6;
                xMax = minMax.Item2;
                yMax = minMax.Item3;


#pragma warning disable CS0618 // Type or member is obsolete
                // Mean and deviation cover all width*height values, using the same pointer and
                // step as the call above.
                Tuple<double, double> meanStd = IppPrimitives.MeanStandardDeviation(PixelType.Gray32Float, new IntPtr(ptr), width * 4, width, height);
#pragma warning restore CS0618 // Type or member is obsolete
                meanValue = meanStd.Item1;
                stdDeviation = meanStd.Item2;
            }
        }
    }

}
