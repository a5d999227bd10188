/*
 * Computes a pair of intensity thresholds for two image channels in three stages. It first gathers
 * masked sums, extremes and centred cross-products. It then fits a line through the channel means
 * whose non-negative slope comes from the doubled-angle formula. Finally it walks a horizontal
 * threshold down that line in 200 equal steps until the masked, nonzero pixels lying below either
 * threshold show a negative Pearson correlation. Every pass splits the pixel buffer into 2 ×
 * ProcessorCount strata run through Parallel.For; each stratum accumulates privately and merges
 * into shared locals under one lock object. The static ExecuteOnData writes its result through ref
 * parameters, which Execute binds to the instance threshold fields, so any early exit leaves the
 * previous thresholds in place.
 */
using System;
using System.Threading.Tasks;

using static Zenlelio.Micro.Processing.ScatterPlot;
using CyriTix;
using CyriTix.Primitives;

namespace Zenlelio.Micro.Processing.Primitives
{
    public partial class ColocalizationThreshold2d: ImageProcessingPrimitive2d
    {
        #region Public Properties
        public int IndexHorizontal { get; set; }

        public int IndexVertical { get; set; }

        /// <summary>
        /// Backing field passed by ref into ExecuteOnData. It keeps its previous value, zero before
        /// the first run, whenever the computation exits early, for example on an empty mask or
        /// when no line can be fitted.
        /// </summary>
        private int thresholdHorizontal;

        /// <summary>
        /// Has no setter; the value changes only when Execute writes the backing field through the
        /// ref argument.
        /// </summary>
        public int ThresholdHorizontal
        {
            get { return thresholdHorizontal; }
        }

        /// <summary>
        /// Vertical counterpart. It is the fitted line's vertical value at the final horizontal
        /// threshold, rounded the same way, so it need not equal any actual pixel value.
        /// </summary>
        private int thresholdVertical;

        public int ThresholdVertical
        {
            get { return thresholdVertical; }
        }

        /// <summary>
        /// When this is non-null and has selected regions, Execute routes the work to the overload
        /// that also takes the regions; otherwise only the mask decides which pixels take part.
        /// </summary>
        public ScatterRegions ScatterRegions { get; set; }
        #endregion

        #region Processing Functions
        /// <summary>
        /// Expects three buffers at fixed indexes: index 0 holds the horizontal channel, index 1
        /// the vertical channel of the same pixel type, and index 2 a mask read as one byte per
        /// pixel. Any nonzero mask byte includes that pixel. Pixel type and pixel count come from
        /// index 0 only. On success both ref arguments are overwritten; on any degenerate case the
        /// method returns without touching them. Degenerate cases are an empty mask, equal spreads,
        /// a zero slope, no qualifying pixels or constant values.
        /// </summary>
        public unsafe static void ExecuteOnData(Image2dData[] inputDataArray, ref int thresholdHorizontal, ref int thresholdVertical)
        {
            // A single lock is shared by every pass's merge step. Per-stratum accumulators keep
            // contention low, with one merge per stratum per pass.
            object lobj = new object();

            // This is the number of strata per pass, not a guaranteed thread count: Parallel.For
            // decides how many threads actually run them.
            int threadCount = Environment.ProcessorCount * 2;
            // Pixel count derived from the byte size; for example, a 4,096-byte Gray16 buffer at 2
            // bytes per pixel gives 2,048 pixels.
            int imageSize = inputDataArray[0].BufferSize / inputDataArray[0].GetBytesPerPixel();
            // Integer division drops the remainder, which the last stratum absorbs. With 1,000
            // pixels and 16 strata, strata 0 to 14 take 62 pixels each (indexes 0 to 929) and
            // stratum 15 takes 930 to 999. If the image has fewer pixels than strata, stratumSize
            // is 0 and the last stratum does all the work.
            int stratumSize = imageSize / threadCount;

            switch (inputDataArray[0].PixelType)
            {
                // All four cases run the same pipeline. Only the element type, the starting values
                // of the extremes and, for complex data, the conversion to one real value differ,
                // so a change to the algorithm has to be made in all four.
                case PixelType.Gray8:
                    {
                        // Raw pointers into the buffers. Reads are unchecked, so both channels and
                        // the mask must each hold at least imageSize elements.
                        byte* inpHorPtr = (byte*)inputDataArray[0].GetDataBuffer().ToPointer();
                        byte* inpVerPtr = (byte*)inputDataArray[1].GetDataBuffer().ToPointer();
                        byte* maskPtr = (byte*)inputDataArray[2].GetDataBuffer().ToPointer();

                        // Shared accumulators for the first pass, written only inside the lock.
                        // The count is kept as a double because it is used directly as a divisor.
                        double sumHorizontal = 0.0;
                        double sumVertical = 0.0;
                        double count = 0.0;

                        double meanHorizontal = 0.0;
                        double meanVertical = 0.0;

                        // The shared extremes start at the opposite ends of the byte range, so the
                        // first merged masked pixel always replaces them.
                        byte maxHorizontal = 0;
                        byte maxVertical = 0;

                        byte minHorizontal = 255;
                        byte minVertical = 255;

                        // First pass: for each stratum it sums, counts and finds the extremes of
                        // the masked pixels in both channels. This yields the means for the
                        // covariance pass and the bounding box that places the threshold sweep.
                        Action<int> sumValues = new Action<int>(j =>
                        {
                            int start = j * stratumSize;
                            // The last stratum runs to imageSize to pick up the remainder left by
                            // the integer division above.
                            int end = j == threadCount - 1 ? imageSize : start + stratumSize;

                            double localSumHorizontal = 0.0;
                            double localSumVertical = 0.0;
                            double localCount = 0.0;
                            // Local extremes also start at the type's limits, so a stratum with no
                            // masked pixels merges as a no-op: its max of 0 never beats the shared
                            // max, and its min of 255 never undercuts the shared min.
                            byte localMaxHorizontal = 0;
                            byte localMaxVertical = 0;
                            byte localMinHorizontal = 255;
                            byte localMinVertical = 255;

                            for (int i = start; i < end; i++)
                            {
                                // Zero pixel values inside the mask still count in this pass and
                                // in the line fit, unlike in the sweep passes further down.
                                if (maskPtr[i] != 0)
                                {
                                    byte valueHor = inpHorPtr[i];
                                    byte valueVer = inpVerPtr[i];

                                    localSumHorizontal += valueHor;
                                    localSumVertical += valueVer;

                                    localCount += 1.0;

                                    if (valueHor > localMaxHorizontal)
                                    {
                                        localMaxHorizontal = valueHor;
                                    }

                                    if (valueVer > localMaxVertical)
                                    {
                                        localMaxVertical = valueVer;
                                    }

                                    if (valueHor < localMinHorizontal)
                                    {
                                        localMinHorizontal = valueHor;
                                    }

                                    if (valueVer < localMinVertical)
                                    {
                                        localMinVertical = valueVer;
                                    }
                                }
                            }

                            // There is one merge per stratum. Strata finish in any order and
                            // double addition is not associative, so the lowest bits of the sums
                            // can differ between runs.
                            lock (lobj)
                            {
                                sumHorizontal += localSumHorizontal;
                                sumVertical += localSumVertical;
                                count += localCount;

                                if (localMaxHorizontal > maxHorizontal)
                                {
                                    maxHorizontal = localMaxHorizontal;
                                }

                                if (localMaxVertical > maxVertical)
                                {
                                    maxVertical = localMaxVertical;
                                }

                                if (localMinHorizontal < minHorizontal)
                                {
                                    minHorizontal = localMinHorizontal;
                                }

                                if (localMinVertical < minVertical)
                                {
                                    minVertical = localMinVertical;
                                }
                            }
                        });
                        // Parallel.For returns only after every stratum has merged, so the totals
                        // read below are complete.
                        Parallel.For(0, threadCount, sumValues);

                        // An empty mask leaves nothing to fit; returning here keeps the ref
                        // thresholds unchanged.
                        if (count == 0.0)
                        {
                            return;
                        }

                        // Accumulators for the second pass: num is the sum of cross-products of
                        // deviations, and de1 and de2 are the sums of squared deviations of the
                        // horizontal and vertical channels.
                        double num = 0.0;
                        double de1 = 0.0;
                        double de2 = 0.0;

                        meanHorizontal = sumHorizontal / count;
                        meanVertical = sumVertical / count;

                        // Second pass over the same strata and mask, using the means just
                        // computed. It depends on the first pass having finished, which is why the
                        // two passes cannot be fused.
                        Action<int> sumProducts = new Action<int>(j =>
                        {
                            int start = j * stratumSize;
                            int end = j == threadCount - 1 ? imageSize : start + stratumSize;

                            double localNum = 0.0;
                            double localDe1 = 0.0;
                            double localDe2 = 0.0;

                            for (int i = start; i < end; i++)
                            {
                                if (maskPtr[i] != 0)
                                {
                                    byte valueHor = inpHorPtr[i];
                                    byte valueVer = inpVerPtr[i];

                                    // Deviations are taken in double, so the byte values are
                                    // centred without truncation.
                                    double dif1 = valueHor - meanHorizontal;
                                    double dif2 = valueVer - meanVertical;

                                    localNum += dif1 * dif2;
                                    localDe1 += dif1 * dif1;
                                    localDe2 += dif2 * dif2;
                                }
                            }

                            lock (lobj)
                            {
                                num += localNum;
                                de1 += localDe1;
                                de2 += localDe2;
                            }
                        });
                        Parallel.For(0, threadCount, sumProducts);

                        // Equal spreads would make the doubled-angle ratio below a division by
                        // zero, so no line is fitted and the thresholds stay unchanged.
                        if (de1 - de2 == 0.0)
                        {
                            return;
                        }

                        // Tangent of twice the line's angle, tan(2θ) = 2·Sxy / (Sxx − Syy). This
                        // is the orthogonal-regression relation, which treats both channels
                        // symmetrically instead of regressing one on the other.
                        double aDouble = 2.0 * num / (de1 - de2);

                        // Math.Atan returns a value in the open range (−π/2, π/2).
                        double theta = Math.Atan(aDouble);

                        // Negative angles are moved up by π so that, after halving, θ lies in [0,
                        // π/2) and the slope is never negative. Example: with Sxy = 50, Sxx = 100
                        // and Syy = 200, the ratio is 100 / −100 = −1. Atan gives −π/4, adding π
                        // gives 3π/4, halving gives 3π/8, and the slope is about 2.414.
                        if (theta < 0)
                        {
                            theta += Math.PI;
                        }

                        if (theta < 0)
                        {
                            return;
                        }

                        // Halving recovers the line's own angle from the doubled angle. Example:
                        // with Sxy = 50, Sxx = 200 and Syy = 100, the ratio is 1, atan gives π/4,
                        // θ is π/8 and the slope tan(π/8) is about 0.414. This matches the closed
                        // form (Syy − Sxx + √((Syy − Sxx)² + 4Sxy²)) / (2Sxy) = (−100 + 141.4) /
                        // 100.
                        theta /= 2.0;

                        aDouble = Math.Tan(theta);

                        // A zero slope arises when num is zero, because atan of ±0 stays ±0
                        // through the steps above. It would also make the later divisions by
                        // aDouble undefined, so the run stops with the thresholds unchanged.
                        if (aDouble == 0)
                        {
                            return;
                        }

                        // The intercept is chosen so the line passes through the point of the two
                        // channel means.
                        double bDouble = meanVertical - aDouble * meanHorizontal;

                        double thrHor = 0.0;
                        double thrVer = 0.0;

                        // Places the start where the line leaves the data's bounding box at the
                        // high end. If the line reaches maxVertical before maxHorizontal, the
                        // start is the horizontal value where it meets maxVertical; otherwise it
                        // is maxHorizontal. Example: with a = 2.414 and b = −121.4, maxHorizontal
                        // 200 gives 361.4, above maxVertical 250, so the start is (250 + 121.4) /
                        // 2.414 ≈ 153.9.
                        double startingValue = maxHorizontal * aDouble + bDouble > maxVertical ? (maxVertical - bDouble) / aDouble : maxHorizontal;
                        // Mirror rule at the low end. With the same line and minHorizontal 10, the
                        // line gives −97.3, below minVertical 5, so the end is (5 + 121.4) / 2.414
                        // ≈ 52.4. With a = 0.414 and b = 50.3, the line gives 54.4 at
                        // minHorizontal 10, above minVertical 5, so the end stays 10.
                        double endingValue = minHorizontal * aDouble + bDouble < minVertical ? (minVertical - bDouble) / aDouble : minHorizontal;

                        // Divides the stretch of line inside the box into 200 equal steps; for
                        // example, a start of 153.9 and an end of 52.4 give a step of about 0.51.
                        double step = (startingValue - endingValue) / 200.0;

                        // The first threshold tested lies one step below the start. Together with
                        // the stop test below, the loop tests roughly 200 levels at most, and each
                        // level costs two full passes over the image.
                        thrHor = startingValue - step;

                        // Each iteration resets the mean and count accumulators, derives the
                        // vertical threshold from the line, and then tests the pixels that lie
                        // below the current threshold pair.
                        while (true)
                        {
                            count = 0.0;
                            meanHorizontal = 0.0;
                            meanVertical = 0.0;

                            // The vertical threshold always lies on the fitted line, so both
                            // thresholds move together; with a = 0.414, b = 50.3 and thrHor = 150,
                            // thrVer is about 112.4.
                            thrVer = thrHor * aDouble + bDouble;

                            // Third pass, built inside the loop. C# lambdas capture variables, not
                            // values, so it reads thrHor and thrVer as they are when Parallel.For
                            // runs it. It sums the pixels that fall below either threshold.
                            Action<int> calculateMean = new Action<int>(j =>
                            {
                                int start = j * stratumSize;
                                int end = j == threadCount - 1 ? imageSize : start + stratumSize;

                                double localMeanHorizontal = 0.0;
                                double localMeanVertical = 0.0;
                                double localCount = 0.0;

                                for (int i = start; i < end; i++)
                                {
                                    if (maskPtr[i] != 0)
                                    {
                                        byte valueHor = inpHorPtr[i];
                                        byte valueVer = inpVerPtr[i];

                                        // A pixel qualifies when it is under either threshold (the
                                        // OR), not only when it is under both. With thresholds 150
                                        // and 112, a pixel (160, 100) qualifies but (160, 120)
                                        // does not.
                                        if (valueHor < thrHor || valueVer < thrVer)
                                        {
                                            // Pixels with a zero in either channel are left out of
                                            // the below-threshold set, even though they took part
                                            // in the line fit.
                                            if (valueHor > 0 && valueVer > 0)
                                            {
                                                localMeanHorizontal += valueHor;
                                                localMeanVertical += valueVer;

                                                localCount += 1.0;
                                            }
                                        }
                                    }
                                }

                                // The merge adds raw sums into the variables that will become
                                // means; the division happens only after all strata are done.
                                lock (lobj)
                                {
                                    meanHorizontal += localMeanHorizontal;
                                    meanVertical += localMeanVertical;
                                    count += localCount;
                                }
                            });
                            // Blocks until every stratum has merged; the divisions below rely on
                            // complete sums.
                            Parallel.For(0, threadCount, calculateMean);

                            // With no qualifying pixels the correlation cannot be formed, so the
                            // run returns without writing thresholds.
                            if (count == 0.0)
                            {
                                return;
                            }

                            // The same variables that held the first-pass means are reused here;
                            // from this point they hold the below-threshold means read by the next
                            // pass.
                            meanVertical = meanVertical / count;
                            meanHorizontal = meanHorizontal / count;

                            double numer = 0.0;
                            double denoma = 0.0;
                            double denomb = 0.0;

                            // Fourth pass: centred sums over the same below-threshold pixel set,
                            // giving the Pearson coefficient for this threshold pair.
                            Action<int> localValues = new Action<int>(j =>
                            {
                                int start = j * stratumSize;
                                int end = j == threadCount - 1 ? imageSize : start + stratumSize;

                                double localNumer = 0.0;
                                double localDenoma = 0.0;
                                double localDenomb = 0.0;

                                for (int i = start; i < end; i++)
                                {
                                    if (maskPtr[i] != 0)
                                    {
                                        byte valueHor = inpHorPtr[i];
                                        byte valueVer = inpVerPtr[i];

                                        // This condition must stay identical to the one in
                                        // calculateMean; otherwise the means and the deviations
                                        // would come from different pixel sets.
                                        if (valueHor < thrHor || valueVer < thrVer)
                                        {
                                            if (valueHor > 0 && valueVer > 0)
                                            {
                                                double valueHorDouble = valueHor;
                                                double valueVerDouble = valueVer;
                                                valueHorDouble -= meanHorizontal;
                                                valueVerDouble -= meanVertical;

                                                localNumer += valueHorDouble * valueVerDouble;
                                                localDenoma += valueHorDouble * valueHorDouble;
                                                localDenomb += valueVerDouble * valueVerDouble;

                                            }
                                        }
                                    }
                                }

                                lock (lobj)
                                {
                                    numer += localNumer;
                                    denoma += localDenoma;
                                    denomb += localDenomb;
                                }
                            });
                            Parallel.For(0, threadCount, localValues);

                            // If a channel has no spread among the selected pixels, for instance
                            // when only one pixel qualifies, a denominator is zero and the run
                            // ends without writing thresholds.
                            if (denoma <= 0.0 || denomb <= 0.0)
                            {
                                return;
                            }

                            // Pearson coefficient r = Σdx·dy / √(Σdx² · Σdy²), which lies in [−1,
                            // 1].
                            double pearsonMain = numer / Math.Sqrt(denoma * denomb);

                            // Stops at the first level whose below-threshold pixels correlate
                            // negatively, keeping that level rather than the one before it. It
                            // also stops once the threshold has moved past the low end of the
                            // line.
                            if (pearsonMain < 0 || thrHor < endingValue)
                            {
                                break;
                            }

                            // Lowers the horizontal threshold by one step; the vertical threshold
                            // follows at the top of the next iteration.
                            thrHor -= step;
                        }

                        // Adds 0.5 and then truncates, so 87.6 becomes 88 and 87.4 becomes 87. The
                        // cast truncates toward zero, so −0.7 gives 0 rather than −1.
                        thresholdHorizontal = (int)(thrHor + 0.5);
                        thresholdVertical = (int)(thrVer + 0.5);

                        break;
                    }
                // Same pipeline for 16-bit data. Per-pixel sums go into doubles, which represent
                // 65,535 times the pixel count exactly up to about 10^11 pixels.
                case PixelType.Gray16:
                    {
                        // Both channel buffers are read as ushort, while index 2 is still read as
                        // one byte per pixel whatever the channel type.
                        ushort* inpHorPtr = (ushort*)inputDataArray[0].GetDataBuffer().ToPointer();
                        ushort* inpVerPtr = (ushort*)inputDataArray[1].GetDataBuffer().ToPointer();
                        byte* maskPtr = (byte*)inputDataArray[2].GetDataBuffer().ToPointer();

                        double sumHorizontal = 0.0;
                        double sumVertical = 0.0;
                        double count = 0.0;

                        double meanHorizontal = 0.0;
                        double meanVertical = 0.0;

                        ushort maxHorizontal = 0;
                        ushort maxVertical = 0;

                        // The extremes start at the ushort limits, 65,535 for the minimum and 0
                        // for the maximum, so empty strata merge as no-ops, as in the 8-bit case.
                        ushort minHorizontal = 65535;
                        ushort minVertical = 65535;

                        Action<int> sumValues = new Action<int>(j =>
                        {
                            int start = j * stratumSize;
                            // The remainder handling matches the 8-bit case: only the last stratum
                            // may be longer than stratumSize.
                            int end = j == threadCount - 1 ? imageSize : start + stratumSize;

                            double localSumHorizontal = 0.0;
                            double localSumVertical = 0.0;
                            double localCount = 0.0;
                            ushort localMaxHorizontal = 0;
                            ushort localMaxVertical = 0;
                            ushort localMinHorizontal = 65535;
                            ushort localMinVertical = 65535;

                            for (int i = start; i < end; i++)
                            {
                                // The mask is indexed by pixel, not by byte offset, so a pixel's
                                // mask byte sits at the same index as its 16-bit value.
                                if (maskPtr[i] != 0)
                                {
                                    ushort valueHor = inpHorPtr[i];
                                    ushort valueVer = inpVerPtr[i];

                                    localSumHorizontal += valueHor;
                                    localSumVertical += valueVer;

                                    localCount += 1.0;

                                    if (valueHor > localMaxHorizontal)
                                    {
                                        localMaxHorizontal = valueHor;
                                    }

                                    if (valueVer > localMaxVertical)
                                    {
                                        localMaxVertical = valueVer;
                                    }

                                    if (valueHor < localMinHorizontal)
                                    {
                                        localMinHorizontal = valueHor;
                                    }

                                    if (valueVer < localMinVertical)
                                    {
                                        localMinVertical = valueVer;
                                    }
                                }
                            }

                            lock (lobj)
                            {
                                sumHorizontal += localSumHorizontal;
                                sumVertical += localSumVertical;
                                count += localCount;

                                if (localMaxHorizontal > maxHorizontal)
                                {
                                    maxHorizontal = localMaxHorizontal;
                                }

                                if (localMaxVertical > maxVertical)
                                {
                                    maxVertical = localMaxVertical;
                                }

                                if (localMinHorizontal < minHorizontal)
                                {
                                    minHorizontal = localMinHorizontal;
                                }

                                if (localMinVertical < minVertical)
                                {
                                    minVertical = localMinVertical;
                                }
                            }
                        });
                        Parallel.For(0, threadCount, sumValues);

                        if (count == 0.0)
                        {
                            return;
                        }

                        double num = 0.0;
                        double de1 = 0.0;
                        double de2 = 0.0;

                        meanHorizontal = sumHorizontal / count;
                        meanVertical = sumVertical / count;

                        Action<int> sumProducts = new Action<int>(j =>
                        {
                            int start = j * stratumSize;
                            int end = j == threadCount - 1 ? imageSize : start + stratumSize;

                            double localNum = 0.0;
                            double localDe1 = 0.0;
                            double localDe2 = 0.0;

                            for (int i = start; i < end; i++)
                            {
                                if (maskPtr[i] != 0)
                                {
                                    ushort valueHor = inpHorPtr[i];
                                    ushort valueVer = inpVerPtr[i];

                                    // A ushort minus a double is computed in double, so values
                                    // near 65,535 lose nothing when centred.
                                    double dif1 = valueHor - meanHorizontal;
                                    double dif2 = valueVer - meanVertical;

                                    localNum += dif1 * dif2;
                                    localDe1 += dif1 * dif1;
                                    localDe2 += dif2 * dif2;
                                }
                            }

                            lock (lobj)
                            {
                                num += localNum;
                                de1 += localDe1;
                                de2 += localDe2;
                            }
                        });
                        Parallel.For(0, threadCount, sumProducts);

                        if (de1 - de2 == 0.0)
                        {
                            return;
                        }

                        double aDouble = 2.0 * num / (de1 - de2);

                        double theta = Math.Atan(aDouble);

                        if (theta < 0)
                        {
                            theta += Math.PI;
                        }

                        if (theta < 0)
                        {
                            return;
                        }

                        theta /= 2.0;

                        aDouble = Math.Tan(theta);

                        if (aDouble == 0)
                        {
                            return;
                        }

                        double bDouble = meanVertical - aDouble * meanHorizontal;

                        double thrHor = 0.0;
                        double thrVer = 0.0;

                        // Example of a start that stays at maxHorizontal: with a = 0.414, b = 50.3
                        // and maxHorizontal 40,000, the line gives about 16,610, under maxVertical
                        // 30,000, so the sweep starts at 40,000.
                        double startingValue = maxHorizontal * aDouble + bDouble > maxVertical ? (maxVertical - bDouble) / aDouble : maxHorizontal;
                        double endingValue = minHorizontal * aDouble + bDouble < minVertical ? (minVertical - bDouble) / aDouble : minHorizontal;

                        // Example: a start of 40,000 and an end of 500 give a step of 197.5
                        // intensity levels, and the resulting thresholds are only as fine as that
                        // step.
                        double step = (startingValue - endingValue) / 200.0;

                        thrHor = startingValue - step;

                        while (true)
                        {
                            count = 0.0;
                            meanHorizontal = 0.0;
                            meanVertical = 0.0;

                            // The vertical threshold is a double here as well, so it can fall
                            // between two 16-bit levels.
                            thrVer = thrHor * aDouble + bDouble;

                            Action<int> calculateMean = new Action<int>(j =>
                            {
                                int start = j * stratumSize;
                                int end = j == threadCount - 1 ? imageSize : start + stratumSize;

                                double localMeanHorizontal = 0.0;
                                double localMeanVertical = 0.0;
                                double localCount = 0.0;

                                for (int i = start; i < end; i++)
                                {
                                    if (maskPtr[i] != 0)
                                    {
                                        ushort valueHor = inpHorPtr[i];
                                        ushort valueVer = inpVerPtr[i];

                                        // Comparing a ushort with a double threshold promotes the
                                        // pixel value, so a fractional threshold such as 1,234.6
                                        // is compared exactly.
                                        if (valueHor < thrHor || valueVer < thrVer)
                                        {
                                            if (valueHor > 0 && valueVer > 0)
                                            {
                                                localMeanHorizontal += valueHor;
                                                localMeanVertical += valueVer;

                                                localCount += 1.0;
                                            }
                                        }
                                    }
                                }

                                lock (lobj)
                                {
                                    meanHorizontal += localMeanHorizontal;
                                    meanVertical += localMeanVertical;
                                    count += localCount;
                                }
                            });
                            Parallel.For(0, threadCount, calculateMean);

                            if (count == 0.0)
                            {
                                return;
                            }

                            meanVertical = meanVertical / count;
                            meanHorizontal = meanHorizontal / count;

                            double numer = 0.0;
                            double denoma = 0.0;
                            double denomb = 0.0;

                            Action<int> localValues = new Action<int>(j =>
                            {
                                int start = j * stratumSize;
                                int end = j == threadCount - 1 ? imageSize : start + stratumSize;

                                double localNumer = 0.0;
                                double localDenoma = 0.0;
                                double localDenomb = 0.0;

                                for (int i = start; i < end; i++)
                                {
                                    if (maskPtr[i] != 0)
                                    {
                                        ushort valueHor = inpHorPtr[i];
                                        ushort valueVer = inpVerPtr[i];

                                        if (valueHor < thrHor || valueVer < thrVer)
                                        {
                                            if (valueHor > 0 && valueVer > 0)
                                            {
                                                double valueHorDouble = valueHor;
                                                double valueVerDouble = valueVer;
                                                valueHorDouble -= meanHorizontal;
                                                valueVerDouble -= meanVertical;

                                                localNumer += valueHorDouble * valueVerDouble;
                                                localDenoma += valueHorDouble * valueHorDouble;
                                                localDenomb += valueVerDouble * valueVerDouble;

                                            }
                                        }
                                    }
                                }

                                lock (lobj)
                                {
                                    numer += localNumer;
                                    denoma += localDenoma;
                                    denomb += localDenomb;
                                }
                            });
                            Parallel.For(0, threadCount, localValues);

                            if (denoma <= 0.0 || denomb <= 0.0)
                            {
                                return;
                            }

                            double pearsonMain = numer / Math.Sqrt(denoma * denomb);

                            if (pearsonMain < 0 || thrHor < endingValue)
                            {
                                break;
                            }

                            thrHor -= step;
                        }

                        // Rounded in the same way as the 8-bit case.
                        thresholdHorizontal = (int)(thrHor + 0.5);
                        thresholdVertical = (int)(thrVer + 0.5);

                        break;
                    }
                // Float data may hold negative values and any range. The extremes start at
                // float.MinValue, the most negative float, and at float.MaxValue.
                case PixelType.Gray32Float:
                    {
                        float* inpHorPtr = (float*)inputDataArray[0].GetDataBuffer().ToPointer();
                        float* inpVerPtr = (float*)inputDataArray[1].GetDataBuffer().ToPointer();
                        byte* maskPtr = (byte*)inputDataArray[2].GetDataBuffer().ToPointer();

                        double sumHorizontal = 0.0;
                        double sumVertical = 0.0;
                        double count = 0.0;

                        double meanHorizontal = 0.0;
                        double meanVertical = 0.0;

                        float maxHorizontal = float.MinValue;
                        float maxVertical = float.MinValue;

                        float minHorizontal = float.MaxValue;
                        float minVertical = float.MaxValue;

                        Action<int> sumValues = new Action<int>(j =>
                        {
                            int start = j * stratumSize;
                            int end = j == threadCount - 1 ? imageSize : start + stratumSize;

                            double localSumHorizontal = 0.0;
                            double localSumVertical = 0.0;
                            double localCount = 0.0;
                            float localMaxHorizontal = float.MinValue;
                            float localMaxVertical = float.MinValue;
                            float localMinHorizontal = float.MaxValue;
                            float localMinVertical = float.MaxValue;

                            for (int i = start; i < end; i++)
                            {
                                if (maskPtr[i] != 0)
                                {
                                    float valueHor = inpHorPtr[i];
                                    float valueVer = inpVerPtr[i];

                                    // Float values are added into double sums, which keeps more
                                    // precision over many pixels than float accumulation would.
                                    localSumHorizontal += valueHor;
                                    localSumVertical += valueVer;

                                    localCount += 1.0;

                                    if (valueHor > localMaxHorizontal)
                                    {
                                        localMaxHorizontal = valueHor;
                                    }

                                    if (valueVer > localMaxVertical)
                                    {
                                        localMaxVertical = valueVer;
                                    }

                                    if (valueHor < localMinHorizontal)
                                    {
                                        localMinHorizontal = valueHor;
                                    }

                                    if (valueVer < localMinVertical)
                                    {
                                        localMinVertical = valueVer;
                                    }
                                }
                            }

                            lock (lobj)
                            {
                                sumHorizontal += localSumHorizontal;
                                sumVertical += localSumVertical;
                                count += localCount;

                                if (localMaxHorizontal > maxHorizontal)
                                {
                                    maxHorizontal = localMaxHorizontal;
                                }

                                if (localMaxVertical > maxVertical)
                                {
                                    maxVertical = localMaxVertical;
                                }

                                if (localMinHorizontal < minHorizontal)
                                {
                                    minHorizontal = localMinHorizontal;
                                }

                                if (localMinVertical < minVertical)
                                {
                                    minVertical = localMinVertical;
                                }
                            }
                        });
                        Parallel.For(0, threadCount, sumValues);

                        if (count == 0.0)
                        {
                            return;
                        }

                        double num = 0.0;
                        double de1 = 0.0;
                        double de2 = 0.0;

                        meanHorizontal = sumHorizontal / count;
                        meanVertical = sumVertical / count;

                        Action<int> sumProducts = new Action<int>(j =>
                        {
                            int start = j * stratumSize;
                            int end = j == threadCount - 1 ? imageSize : start + stratumSize;

                            double localNum = 0.0;
                            double localDe1 = 0.0;
                            double localDe2 = 0.0;

                            for (int i = start; i < end; i++)
                            {
                                if (maskPtr[i] != 0)
                                {
                                    float valueHor = inpHorPtr[i];
                                    float valueVer = inpVerPtr[i];

                                    // The float-minus-double subtraction is done in double, so
                                    // centring keeps the full precision of the sums.
                                    double dif1 = valueHor - meanHorizontal;
                                    double dif2 = valueVer - meanVertical;

                                    localNum += dif1 * dif2;
                                    localDe1 += dif1 * dif1;
                                    localDe2 += dif2 * dif2;
                                }
                            }

                            lock (lobj)
                            {
                                num += localNum;
                                de1 += localDe1;
                                de2 += localDe2;
                            }
                        });
                        Parallel.For(0, threadCount, sumProducts);

                        if (de1 - de2 == 0.0)
                        {
                            return;
                        }

                        double aDouble = 2.0 * num / (de1 - de2);

                        double theta = Math.Atan(aDouble);

                        if (theta < 0)
                        {
                            theta += Math.PI;
                        }

                        if (theta < 0)
                        {
                            return;
                        }

                        theta /= 2.0;

                        aDouble = Math.Tan(theta);

                        if (aDouble == 0)
                        {
                            return;
                        }

                        double bDouble = meanVertical - aDouble * meanHorizontal;

                        double thrHor = 0.0;
                        double thrVer = 0.0;

                        // The float extremes are promoted to double. Example: maxHorizontal 0.9
                        // with a = 1.2 and b = 0.05 gives 1.13, above maxVertical 1.0, so the
                        // start is (1.0 − 0.05) / 1.2 ≈ 0.79.
                        double startingValue = maxHorizontal * aDouble + bDouble > maxVertical ? (maxVertical - bDouble) / aDouble : (double)maxHorizontal;
                        double endingValue = minHorizontal * aDouble + bDouble < minVertical ? (minVertical - bDouble) / aDouble : (double)minHorizontal;

                        double step = (startingValue - endingValue) / 200.0;

                        thrHor = startingValue - step;

                        while (true)
                        {
                            count = 0.0;
                            meanHorizontal = 0.0;
                            meanVertical = 0.0;

                            thrVer = thrHor * aDouble + bDouble;

                            Action<int> calculateMean = new Action<int>(j =>
                            {
                                int start = j * stratumSize;
                                int end = j == threadCount - 1 ? imageSize : start + stratumSize;

                                double localMeanHorizontal = 0.0;
                                double localMeanVertical = 0.0;
                                double localCount = 0.0;

                                for (int i = start; i < end; i++)
                                {
                                    if (maskPtr[i] != 0)
                                    {
                                        float valueHor = inpHorPtr[i];
                                        float valueVer = inpVerPtr[i];

                                        if (valueHor < thrHor || valueVer < thrVer)
                                        {
                                            // The > 0f test also drops negative values, so only
                                            // pixels that are positive in both channels enter the
                                            // below-threshold set.
                                            if (valueHor > 0f && valueVer > 0f)
                                            {
                                                localMeanHorizontal += valueHor;
                                                localMeanVertical += valueVer;

                                                localCount += 1.0;
                                            }
                                        }
                                    }
                                }

                                lock (lobj)
                                {
                                    meanHorizontal += localMeanHorizontal;
                                    meanVertical += localMeanVertical;
                                    count += localCount;
                                }
                            });
                            Parallel.For(0, threadCount, calculateMean);

                            if (count == 0.0)
                            {
                                return;
                            }

                            meanVertical = meanVertical / count;
                            meanHorizontal = meanHorizontal / count;

                            double numer = 0.0;
                            double denoma = 0.0;
                            double denomb = 0.0;

                            Action<int> localValues = new Action<int>(j =>
                            {
                                int start = j * stratumSize;
                                int end = j == threadCount - 1 ? imageSize : start + stratumSize;

                                double localNumer = 0.0;
                                double localDenoma = 0.0;
                                double localDenomb = 0.0;

                                for (int i = start; i < end; i++)
                                {
                                    if (maskPtr[i] != 0)
                                    {
                                        float valueHor = inpHorPtr[i];
                                        float valueVer = inpVerPtr[i];

                                        if (valueHor < thrHor || valueVer < thrVer)
                                        {
                                            if (valueHor > 0f && valueVer > 0f)
                                            {
                                                double valueHorDouble = valueHor;
                                                double valueVerDouble = valueVer;
                                                valueHorDouble -= meanHorizontal;
                                                valueVerDouble -= meanVertical;

                                                localNumer += valueHorDouble * valueVerDouble;
                                                localDenoma += valueHorDouble * valueHorDouble;
                                                localDenomb += valueVerDouble * valueVerDouble;
                                            }
                                        }
                                    }
                                }

                                lock (lobj)
                                {
                                    numer += localNumer;
                                    denoma += localDenoma;
                                    denomb += localDenomb;
                                }
                            });
                            Parallel.For(0, threadCount, localValues);

                            if (denoma <= 0.0 || denomb <= 0.0)
                            {
                                return;
                            }

                            // Same coefficient as in the integer cases, computed on the float
                            // values promoted to double.
                            double pearsonMain = numer / Math.Sqrt(denoma * denomb);

                            if (pearsonMain < 0 || thrHor < endingValue)
                            {
                                break;
                            }

                            thrHor -= step;
                        }

                        // Rounding to int keeps only whole intensity units: for data scaled to
                        // 0–1, a threshold of 0.62 is stored as 1 and 0.3 is stored as 0.
                        thresholdHorizontal = (int)(thrHor + 0.5);
                        thresholdVertical = (int)(thrVer + 0.5);

                        break;
                    }
                // Each complex pixel is first reduced to one float by Abs(), and every pass then
                // works on those floats exactly as in the float case.
                case PixelType.Gray64ComplexFloat:
                    {
                        // The pointers step by whole Gray64ComplexFloatPixel elements, while
                        // imageSize comes from GetBytesPerPixel of channel 0, so both must
                        // describe the same element size.
                        Gray64ComplexFloatPixel* inpHorPtr = (Gray64ComplexFloatPixel*)inputDataArray[0].GetDataBuffer().ToPointer();
                        Gray64ComplexFloatPixel* inpVerPtr = (Gray64ComplexFloatPixel*)inputDataArray[1].GetDataBuffer().ToPointer();
                        byte* maskPtr = (byte*)inputDataArray[2].GetDataBuffer().ToPointer();

                        double sumHorizontal = 0.0;
                        double sumVertical = 0.0;
                        double count = 0.0;

                        double meanHorizontal = 0.0;
                        double meanVertical = 0.0;

                        float maxHorizontal = float.MinValue;
                        float maxVertical = float.MinValue;

                        float minHorizontal = float.MaxValue;
                        float minVertical = float.MaxValue;

                        Action<int> sumValues = new Action<int>(j =>
                        {
                            int start = j * stratumSize;
                            int end = j == threadCount - 1 ? imageSize : start + stratumSize;

                            double localSumHorizontal = 0.0;
                            double localSumVertical = 0.0;
                            double localCount = 0.0;
                            float localMaxHorizontal = float.MinValue;
                            float localMaxVertical = float.MinValue;
                            float localMinHorizontal = float.MaxValue;
                            float localMinVertical = float.MaxValue;

                            for (int i = start; i < end; i++)
                            {
                                if (maskPtr[i] != 0)
                                {
                                    // Abs() is evaluated again in every pass rather than stored,
                                    // so the passes agree only while the buffers are not modified
                                    // during the run.
                                    float valueHor = inpHorPtr[i].Abs();
                                    float valueVer = inpVerPtr[i].Abs();

                                    localSumHorizontal += valueHor;
                                    localSumVertical += valueVer;

                                    localCount += 1.0;

                                    if (valueHor > localMaxHorizontal)
                                    {
                                        localMaxHorizontal = valueHor;
                                    }

                                    if (valueVer > localMaxVertical)
                                    {
                                        localMaxVertical = valueVer;
                                    }

                                    if (valueHor < localMinHorizontal)
                                    {
                                        localMinHorizontal = valueHor;
                                    }

                                    if (valueVer < localMinVertical)
                                    {
                                        localMinVertical = valueVer;
                                    }
                                }
                            }

                            lock (lobj)
                            {
                                sumHorizontal += localSumHorizontal;
                                sumVertical += localSumVertical;
                                count += localCount;

                                if (localMaxHorizontal > maxHorizontal)
                                {
                                    maxHorizontal = localMaxHorizontal;
                                }

                                if (localMaxVertical > maxVertical)
                                {
                                    maxVertical = localMaxVertical;
                                }

                                if (localMinHorizontal < minHorizontal)
                                {
                                    minHorizontal = localMinHorizontal;
                                }

                                if (localMinVertical < minVertical)
                                {
                                    minVertical = localMinVertical;
                                }
                            }
                        });
                        Parallel.For(0, threadCount, sumValues);

                        if (count == 0.0)
                        {
                            return;
                        }

                        double num = 0.0;
                        double de1 = 0.0;
                        double de2 = 0.0;

                        meanHorizontal = sumHorizontal / count;
                        meanVertical = sumVertical / count;

                        Action<int> sumProducts = new Action<int>(j =>
                        {
                            int start = j * stratumSize;
                            int end = j == threadCount - 1 ? imageSize : start + stratumSize;

                            double localNum = 0.0;
                            double localDe1 = 0.0;
                            double localDe2 = 0.0;

                            for (int i = start; i < end; i++)
                            {
                                if (maskPtr[i] != 0)
                                {
                                    float valueHor = inpHorPtr[i].Abs();
                                    float valueVer = inpVerPtr[i].Abs();

                                    // Deviations are taken on the Abs() results, so the fitted
                                    // line lives in the space of those converted values.
                                    double dif1 = valueHor - meanHorizontal;
                                    double dif2 = valueVer - meanVertical;

                                    localNum += dif1 * dif2;
                                    localDe1 += dif1 * dif1;
                                    localDe2 += dif2 * dif2;
                                }
                            }

                            lock (lobj)
                            {
                                num += localNum;
                                de1 += localDe1;
                                de2 += localDe2;
                            }
                        });
                        Parallel.For(0, threadCount, sumProducts);

                        if (de1 - de2 == 0.0)
                        {
                            return;
                        }

                        double aDouble = 2.0 * num / (de1 - de2);

                        double theta = Math.Atan(aDouble);

                        if (theta < 0)
                        {
                            theta += Math.PI;
                        }

                        if (theta < 0)
                        {
                            return;
                        }

                        theta /= 2.0;

                        aDouble = Math.Tan(theta);

                        if (aDouble == 0)
                        {
                            return;
                        }

                        double bDouble = meanVertical - aDouble * meanHorizontal;

                        double thrHor = 0.0;
                        double thrVer = 0.0;

                        // The start and end come from the extremes of the converted values, not
                        // from the raw complex components.
                        double startingValue = maxHorizontal * aDouble + bDouble > maxVertical ? (maxVertical - bDouble) / aDouble : (double)maxHorizontal;
                        double endingValue = minHorizontal * aDouble + bDouble < minVertical ? (minVertical - bDouble) / aDouble : (double)minHorizontal;

                        double step = (startingValue - endingValue) / 200.0;

                        thrHor = startingValue - step;

                        while (true)
                        {
                            count = 0.0;
                            meanHorizontal = 0.0;
                            meanVertical = 0.0;

                            thrVer = thrHor * aDouble + bDouble;

                            Action<int> calculateMean = new Action<int>(j =>
                            {
                                int start = j * stratumSize;
                                int end = j == threadCount - 1 ? imageSize : start + stratumSize;

                                double localMeanHorizontal = 0.0;
                                double localMeanVertical = 0.0;
                                double localCount = 0.0;

                                for (int i = start; i < end; i++)
                                {
                                    if (maskPtr[i] != 0)
                                    {
                                        float valueHor = inpHorPtr[i].Abs();
                                        float valueVer = inpVerPtr[i].Abs();

                                        if (valueHor < thrHor || valueVer < thrVer)
                                        {
                                            // Pixels whose converted value is zero in either
                                            // channel are excluded, matching the nonzero rule of
                                            // the other cases.
                                            if (valueHor > 0f && valueVer > 0f)
                                            {
                                                localMeanHorizontal += valueHor;
                                                localMeanVertical += valueVer;

                                                localCount += 1.0;
                                            }
                                        }
                                    }
                                }

                                lock (lobj)
                                {
                                    meanHorizontal += localMeanHorizontal;
                                    meanVertical += localMeanVertical;
                                    count += localCount;
                                }
                            });
                            Parallel.For(0, threadCount, calculateMean);

                            if (count == 0.0)
                            {
                                return;
                            }

                            meanVertical = meanVertical / count;
                            meanHorizontal = meanHorizontal / count;

                            double numer = 0.0;
                            double denoma = 0.0;
                            double denomb = 0.0;

                            Action<int> localValues = new Action<int>(j =>
                            {
                                int start = j * stratumSize;
                                int end = j == threadCount - 1 ? imageSize : start + stratumSize;

                                double localNumer = 0.0;
                                double localDenoma = 0.0;
                                double localDenomb = 0.0;

                                for (int i = start; i < end; i++)
                                {
                                    if (maskPtr[i] != 0)
                                    {
                                        float valueHor = inpHorPtr[i].Abs();
                                        float valueVer = inpVerPtr[i].Abs();

                                        if (valueHor < thrHor || valueVer < thrVer)
                                        {
                                            if (valueHor > 0f && valueVer > 0f)
                                            {
                                                double valueHorDouble = valueHor;
                                                double valueVerDouble = valueVer;
                                                valueHorDouble -= meanHorizontal;
                                                valueVerDouble -= meanVertical;

                                                localNumer += valueHorDouble * valueVerDouble;
                                                localDenoma += valueHorDouble * valueHorDouble;
                                                localDenomb += valueVerDouble * valueVerDouble;
                                            }
                                        }
                                    }
                                }

                                lock (lobj)
                                {
                                    numer += localNumer;
                                    denoma += localDenoma;
                                    denomb += localDenomb;
                                }
                            });
                            Parallel.For(0, threadCount, localValues);

                            if (denoma <= 0.0 || denomb <= 0.0)
                            {
                                return;
                            }

                            double pearsonMain = numer / Math.Sqrt(denoma * denomb);

                            if (pearsonMain < 0 || thrHor < endingValue)
                            {
                                break;
                            }

                            thrHor -= step;
                        }

                        // Rounded like the other cases; the thresholds refer to the Abs() values,
                        // not to the raw complex components.
                        thresholdHorizontal = (int)(thrHor + 0.5);
                        thresholdVertical = (int)(thrVer + 0.5);

                        break;
                    }
                // Pixel types outside the four cases throw. SupportsInputPixelType lists the same
                // four, so callers that check it first do not reach this branch.
                default:
                    throw new NotImplementedException();
            }
        }

        /// <summary>
        /// Must list exactly the pixel types handled in ExecuteOnData's switch; any other type
        /// would reach the throwing default branch.
        /// </summary>
        public override Boolean SupportsInputPixelType( PixelType pixelType )
        {
            return pixelType == PixelType.Gray8 ||
                pixelType == PixelType.Gray16 ||
                pixelType == PixelType.Gray32Float ||
                pixelType == PixelType.Gray64ComplexFloat;
        }

        /// <summary>
        /// Runs the computation on the current inputs and stores the result in the threshold fields
        /// read by the public properties.
        /// </summary>
        public override void Execute()
        {
            // Wraps both calls in an ImageDataLock on InputArray, which is disposed when the using
            // block ends, including when ExecuteOnData throws.
            using (new ImageDataLock(InputArray))
            {
                // Selected scatter regions switch to the overload that takes them; a null
                // ScatterRegions or one with no selected regions falls back to the mask-only
                // computation.
                if( ScatterRegions != null && ScatterRegions.HasSelectedRegions )
                {
                    // ToDataArray must yield the horizontal channel, the vertical channel and the
                    // mask in that order, matching the indexes ExecuteOnData reads.
                    ExecuteOnData(InputArray.ToDataArray(), ref thresholdHorizontal, ref thresholdVertical, ScatterRegions);
                }
                else
                {
                    // The fields are passed by ref, so on an early exit inside ExecuteOnData they
                    // keep the values from the previous run.
                    ExecuteOnData(InputArray.ToDataArray(), ref thresholdHorizontal, ref thresholdVertical); 
                }
            }
        }
        #endregion;
    }
}
