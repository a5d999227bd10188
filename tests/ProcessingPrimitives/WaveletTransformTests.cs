/*
 * Sends a fixed 16-sample row through three pairs of wavelet decomposition and reconstruction:
 * decimated, stationary and dual-tree q-shift. Each test builds an analysis and a synthesis
 * MallatFilter for the same wavelet. GenerateIndizes builds a lookup table from the half kernel
 * length, the row length and a border mode. The rebuilt samples must match the input to three
 * decimal places.
 */
using System;
using CyriTix.Primitives;
using Xunit;
using Zenlelio.Micro.Processing;

namespace Zenlelio.Micro.Tests.ProcessingPrimitives
{
    /// <summary>
    /// The row transforms that Denoise's wavelet decomposition and reconstruction run: a
    /// decomposition followed by the reconstruction gives back the row.
    /// </summary>
    public class WaveletTransformTests
    {
        /// <summary>
        /// Sixteen samples split evenly into two bands of 8 at one level of the decimated
        /// transform.
        /// </summary>
        private static readonly float[] Row = { 3, 7, 1, 0, 9, 4, 4, 2, 8, 5, 6, 1, 0, 2, 7, 3 };

        [Theory]
        [InlineData(Wavelet.Haar)]
        [InlineData(Wavelet.Daubechies2)]
        public unsafe void DecimatedTransformReconstructsTheRow(Wavelet wavelet)
        {
            var analysis = new MallatFilter(wavelet, false);
            var synthesis = new MallatFilter(wavelet, true);
            // The half kernel length sets how far the index table reaches past each end, and
            // Periodic wraps those indices around the 16 samples.
            var lookup = WaveletHelper.GenerateIndizes(analysis.Kernel.Length >> 1, Row.Length, Row.Length, BorderMode.Periodic, WaveletHelper.IndexMode.FullArray);
            // The decimated coefficients take exactly as many floats as the row.
            var coefficients = new float[Row.Length];
            var rebuilt = new float[Row.Length];
            fixed (float* pRow = Row, pCoefficients = coefficients, pRebuilt = rebuilt)
            {
                WaveletHelper.MallatDecomposition(pRow, pCoefficients, Row.Length, 0, lookup, analysis);
                // as WaveletReconstruction2d/3d hand it on: the bank odd/even sorted, the table of one band's half
                MallatFilter.OddEvenSort(synthesis.Kernel, synthesis.Kernel.Length);
                // Reconstruction uses a table over Row.Length / 2 = 8 entries with Reflect
                // borders, while the analysis table is Periodic over 16.
                var halfLookup = WaveletHelper.GenerateIndizes(synthesis.Kernel.Length >> 1, Row.Length / 2, Row.Length / 2, BorderMode.Reflect, WaveletHelper.IndexMode.FullArray);
                WaveletHelper.MallatReconstruction(pCoefficients, pRebuilt, Row.Length, 0, halfLookup, synthesis);
            }

            for (int i = 0; i < Row.Length; i++)
            {
                Assert.Equal(Row[i], rebuilt[i], 3);
            }
        }

        [Fact]
        public unsafe void StationaryTransformReconstructsTheRow()
        {
            var analysis = new MallatFilter(Wavelet.Daubechies2, false);
            var synthesis = new MallatFilter(Wavelet.Daubechies2, true);
            var lookup = WaveletHelper.GenerateIndizes(analysis.Kernel.Length >> 1, Row.Length, Row.Length, BorderMode.Periodic, WaveletHelper.IndexMode.FullArray);
            // The stationary transform keeps both bands at full length, so it needs 2 * 16 = 32
            // floats.
            var coefficients = new float[2 * Row.Length];
            var rebuilt = new float[Row.Length];
            fixed (float* pRow = Row, pCoefficients = coefficients, pRebuilt = rebuilt)
            {
                WaveletHelper.MallatDecompositionStationary(pRow, pCoefficients, Row.Length, 0, lookup, analysis);
                // Here the synthesis kernel is not odd/even sorted and the analysis table is
                // reused, unlike the decimated path above.
                WaveletHelper.MallatReconstructionStationary(pCoefficients, pRebuilt, Row.Length, 0, lookup, synthesis);
            }

            for (int i = 0; i < Row.Length; i++)
            {
                Assert.Equal(Row[i], rebuilt[i], 3);
            }
        }
            /// <summary>
            /// Runs once for each of the two dual-tree filter banks.
            /// </summary>
            [Theory]
        [InlineData(Wavelet.DualTreeComplex10)]
        [InlineData(Wavelet.DualTreeComplex14)]
        public unsafe void QShiftTransformReconstructsBothTrees(Wavelet wavelet)
        {
            // 32 floats: two trees of 16 samples, interleaved
            var rows = new float[2 * Row.Length];
            for (int i = 0; i < Row.Length; i++)
            {
                // Even entries carry Row forward and odd entries carry it reversed, so the two
                // trees differ. For example, rows[2] = Row[1] = 7 and rows[3] = Row[14] = 7, while
                // rows[5] = Row[13] = 2 and rows[4] = Row[2] = 1.
                rows[2 * i] = Row[i];
                rows[2 * i + 1] = Row[Row.Length - 1 - i];
            }

            var analysis = new MallatFilter(wavelet, false);
            var synthesis = new MallatFilter(wavelet, true);
            // The table is built for all 32 interleaved floats, with QuarterArray mode in place of
            // FullArray.
            var lookup = WaveletHelper.GenerateIndizes(analysis.Kernel.Length >> 1, rows.Length, rows.Length, BorderMode.Periodic, WaveletHelper.IndexMode.QuarterArray);
            var coefficients = new float[rows.Length];
            var rebuilt = new float[rows.Length];
            fixed (float* pRows = rows, pCoefficients = coefficients, pRebuilt = rebuilt)
            {
                WaveletHelper.DualTreeQShiftDecomposition(pRows, pCoefficients, rows.Length, 0, lookup, analysis);
                WaveletHelper.DualTreeQShiftReconstruction(pCoefficients, pRebuilt, rows.Length, 0, lookup, synthesis);
            }

            // All 32 entries are compared, so both trees must be rebuilt in their own slots.
            for (int i = 0; i < rows.Length; i++)
            {
                Assert.Equal(rows[i], rebuilt[i], 3);
            }
        }
    }
}
