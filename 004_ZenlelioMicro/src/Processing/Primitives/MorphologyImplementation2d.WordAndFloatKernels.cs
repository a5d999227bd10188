/*
 * Computes, for each pixel of a middle row, the minimum or maximum over a small neighbourhood
 * taken from that row and the rows directly above and below, and writes it to a separate output
 * row at the same column. Every routine takes the same three input-row pointers and one result
 * pointer, so a caller can dispatch any shape the same way; shapes that ignore the top or bottom
 * row still accept those pointers. Left routines handle one column and read only it and its right
 * neighbour, and right routines read it and its left neighbour. Center routines loop over an
 * inclusive column range and read both neighbours, so a full row is the left call, then the center
 * call on the interior, then the right call. Columns missing at an edge are left out of the
 * reduction rather than padded.
 */
using System;
using System.Linq;

namespace Zenlelio.Micro.Processing.Primitives
{
    partial class MorphologyImplementation2d
    {
        static partial class Gray2dKernel
        {
            #region Gray kernel implementation u16/cs16
            #region Square Minimum
            /// <summary>
            /// Square 3x3 minimum over columns start..stop inclusive. It reuses per-column minima,
            /// so each pixel costs one new column of three reads instead of nine. It reads columns
            /// start-1 and stop+1, so start must be at least 1 and stop+1 must lie inside all three
            /// rows.
            /// </summary>
            unsafe static void SquarMinCenterWord(
                int start, int stop,
                ushort* top, ushort* mid, ushort* bot,
                ushort* result)
            {
                int j = start;
                ushort basis;

                // The column minima of start-1 and start are seeded before the loop. These reads
                // happen even when stop is below start and the loop body never runs.
                ushort minCurr = Math.Min(top[j - 1], bot[j - 1]);
                minCurr = Math.Min(minCurr, mid[j - 1]);

                ushort minNext = Math.Min(top[j], bot[j]);
                minNext = Math.Min(minNext, mid[j]);
                // At the top of each pass, minCurr holds the three-row minimum of column j-1 and
                // minNext holds that of column j. Example with column minima 5, 2 and 7 at j-1, j
                // and j+1: basis is 2, afternext is 7, result[j] is 2, and the window slides to
                // (2, 7) for j+1.
                for (j = start; j <= stop; j++)
                {
                    basis = Math.Min(minCurr, minNext);

                    // Only column j+1 is new in this pass, and its three values are the only reads
                    // of the iteration.
                    ushort afternext = Math.Min(top[j + 1], bot[j + 1]);
                    afternext = Math.Min(afternext, mid[j + 1]);

                    result[j] = Math.Min(basis, afternext);

                    // Shifts the window one column right; without this step every pixel would
                    // reuse the seed columns.
                    minCurr = minNext;
                    minNext = afternext;
                }
            }
            /// <summary>
            /// Square minimum for the last column, taken over the 2x3 block of columns index-1 and
            /// index with no right neighbour read. The index must be the row's last valid column
            /// and at least 1.
            /// </summary>
            unsafe static void SquarMinRightWord(int index,
                ushort* top, ushort* mid, ushort* bot,
                ushort* result)
            {
                var j = index;
                ushort min = Math.Min(top[j - 1], bot[j - 1]);
                min = Math.Min(min, mid[j - 1]);
                min = Math.Min(min, top[j]);
                min = Math.Min(min, bot[j]);
                result[j] = Math.Min(min, mid[j]);
            }
            #endregion

            #region Horizontal Maximum
            /// <summary>
            /// Horizontal maximum at the left edge. Only mid[index] and mid[index+1] count and top
            /// and bot are unused, so the row needs at least two columns for the index+1 read.
            /// </summary>
            unsafe static void HorizMaxLeftWord(int index,
                ushort* top, ushort* mid, ushort* bot,
                ushort* result)
            {
                var j = index;
                result[j] = Math.Max(mid[j], mid[j + 1]);
            }
            /// <summary>
            /// Horizontal 1x3 maximum along the middle row for columns start..stop inclusive; top
            /// and bot are ignored. Each column reads its neighbours from mid, so result must be a
            /// separate buffer, or mid[j-1] would already hold the maximum written for j-1.
            /// </summary>
            unsafe static void HorizMaxCenterWord(int start, int stop,
                ushort* top, ushort* mid, ushort* bot,
                ushort* result)
            {
                for (int j = start; j <= stop; j++)
                {
                    var max = Math.Max(mid[j - 1], mid[j]);
                    result[j] = Math.Max(max, mid[j + 1]);
                }
            }
            /// <summary>
            /// Right-edge horizontal maximum over mid[index-1] and mid[index].
            /// </summary>
            unsafe static void HorizMaxRightWord(int index,
                ushort* top, ushort* mid, ushort* bot,
                ushort* result)
            {
                var j = index;
                result[j] = Math.Max(mid[j - 1], mid[j]);
            }
            #endregion

            #region Diag1 Maximum
            /// <summary>
            /// The diagonal runs from upper right through the centre to lower left. At the left
            /// edge the lower-left neighbour bot[index-1] does not exist, so only the upper-right
            /// and centre pixels are compared.
            /// </summary>
            unsafe static void Diag1MaxLeftWord(int index,
                ushort* top, ushort* mid, ushort* bot,
                ushort* result)
            {
                var j = index;
                result[j] = Math.Max(top[j + 1], mid[j]);
            }
            /// <summary>
            /// For each column j the three samples are top[j+1], mid[j] and bot[j-1]. Example at j
            /// = 4 with top[5] = 30, mid[4] = 12 and bot[3] = 45 gives result[4] = 45.
            /// </summary>
            unsafe static void Diag1MaxCenterWord(int start, int stop,
                ushort* top, ushort* mid, ushort* bot,
                ushort* result)
            {
                for (int j = start; j <= stop; j++)
                {
                    var max = Math.Max(top[j + 1], mid[j]);
                    result[j] = Math.Max(max, bot[j - 1]);
                }
            }
            /// <summary>
            /// At the right edge top[index+1] is out of range, so only the lower-left bot[index-1]
            /// and the centre are used, mirroring the left routine.
            /// </summary>
            unsafe static void Diag1MaxRightWord(int index,
                ushort* top, ushort* mid, ushort* bot,
                ushort* result)
            {
                var j = index;
                result[j] = Math.Max(bot[j - 1], mid[j]);
            }
            #endregion

            #region Verti Maximum
            /// <summary>
            /// Vertical shapes read only column index, so the left, center and right variants
            /// compute the same top/mid/bot maximum. The edge forms exist to fit the common
            /// left/center/right calling pattern.
            /// </summary>
            unsafe static void VertiMaxLeftWord(int index,
                ushort* top, ushort* mid, ushort* bot,
                ushort* result)
            {
                var j = index;
                ushort max = Math.Max(top[j], mid[j]);
                result[j] = Math.Max(max, bot[j]);
            }
            /// <summary>
            /// Reads top, mid and bot at the same column j for every j in start..stop. No
            /// neighbouring columns are read, so any start and stop inside the row work, including
            /// 0.
            /// </summary>
            unsafe static void VertiMaxCenterWord(int start, int stop,
                ushort* top, ushort* mid, ushort* bot,
                ushort* result)
            {
                for (int j = start; j <= stop; j++)
                {
                    var max = Math.Max(top[j], mid[j]);
                    result[j] = Math.Max(max, bot[j]);
                }
            }
            unsafe static void VertiMaxRightWord(int index,
                ushort* top, ushort* mid, ushort* bot,
                ushort* result)
            {
                var j = index;
                ushort max = Math.Max(top[j], mid[j]);
                result[j] = Math.Max(max, bot[j]);
            }
            #endregion

            #region Diag2 Maximum
            /// <summary>
            /// The other diagonal runs from upper left to lower right. At the left edge the
            /// upper-left top[index-1] is missing, which leaves the lower-right bot[index+1] and
            /// the centre.
            /// </summary>
            unsafe static void Diag2MaxLeftWord(int index,
                ushort* top, ushort* mid, ushort* bot,
                ushort* result)
            {
                var j = index;
                result[j] = Math.Max(bot[j + 1], mid[j]);
            }
            /// <summary>
            /// Samples top[j-1], mid[j] and bot[j+1], the mirror of the Diag1 pattern.
            /// </summary>
            unsafe static void Diag2MaxCenterWord(int start, int stop,
                ushort* top, ushort* mid, ushort* bot,
                ushort* result)
            {
                for (int j = start; j <= stop; j++)
                {
                    var max = Math.Max(top[j - 1], mid[j]);
                    result[j] = Math.Max(max, bot[j + 1]);
                }
            }
            /// <summary>
            /// At the right edge bot[index+1] is missing, so the upper-left top[index-1] and the
            /// centre are kept.
            /// </summary>
            unsafe static void Diag2MaxRightWord(int index,
                ushort* top, ushort* mid, ushort* bot,
                ushort* result)
            {
                var j = index;
                result[j] = Math.Max(top[j - 1], mid[j]);
            }
            #endregion

            #region Cross Maximum
            /// <summary>
            /// Plus-shaped neighbourhood at the left edge: four of the five cross pixels, without
            /// the absent mid[index-1].
            /// </summary>
            unsafe static void CrossMaxLeftWord(int index,
                ushort* top, ushort* mid, ushort* bot,
                ushort* result)
            {
                var j = index;
                ushort max = Math.Max(top[j], bot[j]);
                max = Math.Max(max, mid[j]);
                result[j] = Math.Max(max, mid[j + 1]);
            }
            /// <summary>
            /// Five-pixel plus shape: top and bottom at column j plus three middle-row pixels.
            /// Unlike the square version, no work is shared between neighbouring columns, so each
            /// column does four comparisons.
            /// </summary>
            unsafe static void CrossMaxCenterWord(int start, int stop,
                ushort* top, ushort* mid, ushort* bot,
                ushort* result)
            {
                for (int j = start; j <= stop; j++)
                {
                    ushort max = Math.Max(top[j], bot[j]);
                    max = Math.Max(max, mid[j - 1]);
                    max = Math.Max(max, mid[j]);
                    result[j] = Math.Max(max, mid[j + 1]);
                }
            }
            /// <summary>
            /// The right-edge cross drops mid[index+1] and keeps top, bottom, left and centre.
            /// </summary>
            unsafe static void CrossMaxRightWord(int index,
                ushort* top, ushort* mid, ushort* bot,
                ushort* result)
            {
                var j = index;
                ushort max = Math.Max(top[j], bot[j]);
                max = Math.Max(max, mid[j - 1]);
                result[j] = Math.Max(max, mid[j]);
            }
            #endregion

            #region Square Maximum
            /// <summary>
            /// Left-edge square maximum over the 2x3 block of columns index and index+1, which is
            /// six values.
            /// </summary>
            unsafe static void SquarMaxLeftWord(int index,
                ushort* top, ushort* mid, ushort* bot,
                ushort* result)
            {
                var j = index;
                ushort max = Math.Max(top[j], bot[j]);
                max = Math.Max(max, mid[j]);
                max = Math.Max(max, top[j + 1]);
                max = Math.Max(max, bot[j + 1]);
                result[j] = Math.Max(max, mid[j + 1]);
            }
            /// <summary>
            /// Uses the same sliding column scheme as SquarMinCenterWord, with Max in place of Min.
            /// Example with column maxima 9, 4 and 6 at start-1, start and start+1: result[start]
            /// is 9, then the window becomes (4, 6) and the next result adds column start+2.
            /// </summary>
            unsafe static void SquarMaxCenterWord(int start, int stop,
                ushort* top, ushort* mid, ushort* bot,
                ushort* result)
            {
                int j = start;
                ushort basis;

                ushort maxCurr = Math.Max(top[j - 1], bot[j - 1]);
                maxCurr = Math.Max(maxCurr, mid[j - 1]);

                ushort maxNext = Math.Max(top[j], bot[j]);
                maxNext = Math.Max(maxNext, mid[j]);
                for (j = start; j <= stop; j++)
                {
                    basis = Math.Max(maxCurr, maxNext);

                    ushort afternext = Math.Max(top[j + 1], bot[j + 1]);
                    afternext = Math.Max(afternext, mid[j + 1]);

                    result[j] = Math.Max(basis, afternext);

                    // Keeping maxCurr and maxNext in step with j is what lets each pass read only
                    // column j+1.
                    maxCurr = maxNext;
                    maxNext = afternext;
                }
            }
            /// <summary>
            /// Right-edge square maximum over columns index-1 and index of all three rows.
            /// </summary>
            unsafe static void SquarMaxRightWord(int index,
                ushort* top, ushort* mid, ushort* bot,
                ushort* result)
            {
                var j = index;
                ushort max = Math.Max(top[j - 1], bot[j - 1]);
                max = Math.Max(max, mid[j - 1]);
                max = Math.Max(max, top[j]);
                max = Math.Max(max, bot[j]);
                result[j] = Math.Max(max, mid[j]);
            }
            #endregion
            #endregion
            #region Gray kernel implementation f32/32f
            #region Horizontal Minimum
            /// <summary>
            /// Float horizontal minimum at the left edge. For float, Math.Min returns NaN when
            /// either argument is NaN, so in all the float routines below a NaN pixel spreads to
            /// every output whose neighbourhood contains it.
            /// </summary>
            unsafe static void HorizMinLeftFloat(int index,
                float* top, float* mid, float* bot,
                float* result)
            {
                var j = index;
                result[j] = Math.Min(mid[j], mid[j + 1]);
            }
            /// <summary>
            /// Middle-row 1x3 minimum over start..stop inclusive. It needs start of at least 1,
            /// stop+1 inside the row, and result separate from mid.
            /// </summary>
            unsafe static void HorizMinCenterFloat(int start, int stop,
                float* top, float* mid, float* bot,
                float* result)
            {
                for (int j = start; j <= stop; j++)
                {
                    float min = Math.Min(mid[j - 1], mid[j]);
                    result[j] = Math.Min(min, mid[j + 1]);
                }
            }
            /// <summary>
            /// Minimum of the pixel and its left neighbour only, for the last column.
            /// </summary>
            unsafe static void HorizMinRightFloat(int index,
                float* top, float* mid, float* bot,
                float* result)
            {
                var j = index;
                result[j] = Math.Min(mid[j - 1], mid[j]);
            }
            #endregion

            #region Diag1 Minimum
            /// <summary>
            /// Left-edge anti-diagonal minimum over top[index+1] and mid[index]; bot[index-1] is
            /// outside the row.
            /// </summary>
            unsafe static void Diag1MinLeftFloat(int index,
                float* top, float* mid, float* bot,
                float* result)
            {
                var j = index;
                result[j] = Math.Min(top[j + 1], mid[j]);
            }
            /// <summary>
            /// Minimum over top[j+1], mid[j] and bot[j-1]. Example values top[j+1] = 0.8, mid[j] =
            /// 0.5 and bot[j-1] = 1.2 give 0.5.
            /// </summary>
            unsafe static void Diag1MinCenterFloat(int start, int stop,
                float* top, float* mid, float* bot,
                float* result)
            {
                for (int j = start; j <= stop; j++)
                {
                    var min = Math.Min(top[j + 1], mid[j]);
                    result[j] = Math.Min(min, bot[j - 1]);
                }
            }
            /// <summary>
            /// Right-edge counterpart that keeps only bot[index-1] and mid[index].
            /// </summary>
            unsafe static void Diag1MinRightFloat(int index,
                float* top, float* mid, float* bot,
                float* result)
            {
                var j = index;
                result[j] = Math.Min(bot[j - 1], mid[j]);
            }
            #endregion

            #region Verti Minimum
            /// <summary>
            /// As in the word versions, the vertical minimum reads only column index, so this body
            /// matches the center and right variants.
            /// </summary>
            unsafe static void VertiMinLeftFloat(int index,
                float* top, float* mid, float* bot,
                float* result)
            {
                var j = index;
                float min = Math.Min(top[j], mid[j]);
                result[j] = Math.Min(min, bot[j]);
            }
            /// <summary>
            /// Column-wise three-row minimum for every j in start..stop; no horizontal neighbours
            /// are read.
            /// </summary>
            unsafe static void VertiMinCenterFloat(int start, int stop,
                float* top, float* mid, float* bot,
                float* result)
            {
                for (int j = start; j <= stop; j++)
                {
                    var min = Math.Min(top[j], mid[j]);
                    result[j] = Math.Min(min, bot[j]);
                }
            }
            /// <summary>
            /// A vertical shape needs no special handling at the right edge, so the body equals the
            /// left variant.
            /// </summary>
            unsafe static void VertiMinRightFloat(int index,
                float* top, float* mid, float* bot,
                float* result)
            {
                var j = index;
                float min = Math.Min(top[j], mid[j]);
                result[j] = Math.Min(min, bot[j]);
            }
            #endregion

            #region Diag2 Minimum
            /// <summary>
            /// Left-edge main-diagonal minimum over the lower-right bot[index+1] and the centre,
            /// because top[index-1] is outside the row.
            /// </summary>
            unsafe static void Diag2MinLeftFloat(int index,
                float* top, float* mid, float* bot,
                float* result)
            {
                var j = index;
                result[j] = Math.Min(bot[j + 1], mid[j]);
            }
            /// <summary>
            /// Samples top[j-1], mid[j] and bot[j+1] at each column.
            /// </summary>
            unsafe static void Diag2MinCenterFloat(int start, int stop,
                float* top, float* mid, float* bot,
                float* result)
            {
                for (int j = start; j <= stop; j++)
                {
                    var min = Math.Min(top[j - 1], mid[j]);
                    result[j] = Math.Min(min, bot[j + 1]);
                }
            }
            /// <summary>
            /// The right edge keeps the upper-left top[index-1] and the centre.
            /// </summary>
            unsafe static void Diag2MinRightFloat(int index,
                float* top, float* mid, float* bot,
                float* result)
            {
                var j = index;
                result[j] = Math.Min(top[j - 1], mid[j]);
            }
            #endregion

            #region Cross Minimum
            /// <summary>
            /// Left-edge cross minimum over top, bottom, centre and right neighbour.
            /// </summary>
            unsafe static void CrossMinLeftFloat(int index,
                float* top, float* mid, float* bot,
                float* result)
            {
                var j = index;
                float min = Math.Min(top[j], bot[j]);
                min = Math.Min(min, mid[j]);
                result[j] = Math.Min(min, mid[j + 1]);
            }
            /// <summary>
            /// Full five-pixel plus-shaped minimum. It requires start of at least 1 and stop+1
            /// within the row.
            /// </summary>
            unsafe static void CrossMinCenterFloat(int start, int stop,
                float* top, float* mid, float* bot,
                float* result)
            {
                for (int j = start; j <= stop; j++)
                {
                    float min = Math.Min(top[j], bot[j]);
                    min = Math.Min(min, mid[j - 1]);
                    min = Math.Min(min, mid[j]);
                    result[j] = Math.Min(min, mid[j + 1]);
                }
            }
            /// <summary>
            /// Right-edge cross minimum without mid[index+1].
            /// </summary>
            unsafe static void CrossMinRightFloat(int index,
                float* top, float* mid, float* bot,
                float* result)
            {
                var j = index;
                float min = Math.Min(top[j], bot[j]);
                min = Math.Min(min, mid[j - 1]);
                result[j] = Math.Min(min, mid[j]);
            }
            #endregion

            #region Square Minimum
            /// <summary>
            /// Left-edge square minimum over columns index and index+1 in all three rows.
            /// </summary>
            unsafe static void SquarMinLeftFloat(int index,
                float* top, float* mid, float* bot,
                float* result)
            {
                var j = index;
                float min = Math.Min(top[j], bot[j]);
                min = Math.Min(min, mid[j]);
                min = Math.Min(min, top[j + 1]);
                min = Math.Min(min, bot[j + 1]);
                result[j] = Math.Min(min, mid[j + 1]);
            }
            /// <summary>
            /// Floating-point form of the sliding square minimum: two column minima are carried
            /// between iterations and one new column is reduced per pixel.
            /// </summary>
            unsafe static void SquarMinCenterFloat(int start, int stop,
                float* top, float* mid, float* bot,
                float* result)
            {
                int j = start;
                float basis;

                // Seeds columns start-1 and start before the loop; these reads happen even for an
                // empty range.
                float minCurr = Math.Min(top[j - 1], bot[j - 1]);
                minCurr = Math.Min(minCurr, mid[j - 1]);

                float minNext = Math.Min(top[j], bot[j]);
                minNext = Math.Min(minNext, mid[j]);
                for (j = start; j <= stop; j++)
                {
                    // Combines the two carried columns first, then folds in column j+1 below.
                    basis = Math.Min(minCurr, minNext);

                    float afternext = Math.Min(top[j + 1], bot[j + 1]);
                    afternext = Math.Min(afternext, mid[j + 1]);

                    result[j] = Math.Min(basis, afternext);

                    minCurr = minNext;
                    minNext = afternext;
                }
            }
            /// <summary>
            /// Right-edge square minimum over columns index-1 and index.
            /// </summary>
            unsafe static void SquarMinRightFloat(int index,
                float* top, float* mid, float* bot,
                float* result)
            {
                var j = index;
                float min = Math.Min(top[j - 1], bot[j - 1]);
                min = Math.Min(min, mid[j - 1]);
                min = Math.Min(min, top[j]);
                min = Math.Min(min, bot[j]);
                result[j] = Math.Min(min, mid[j]);
            }
            #endregion

            #region Horizontal Maximum
            /// <summary>
            /// Left-edge float horizontal maximum, read from mid only.
            /// </summary>
            unsafe static void HorizMaxLeftFloat(int index,
                float* top, float* mid, float* bot,
                float* result)
            {
                var j = index;
                result[j] = Math.Max(mid[j], mid[j + 1]);
            }
            /// <summary>
            /// Middle-row 1x3 maximum over start..stop; top and bot are unused.
            /// </summary>
            unsafe static void HorizMaxCenterFloat(int start, int stop,
                float* top, float* mid, float* bot,
                float* result)
            {
                for (int j = start; j <= stop; j++)
                {
                    float max = Math.Max(mid[j - 1], mid[j]);
                    result[j] = Math.Max(max, mid[j + 1]);
                }
            }
            /// <summary>
            /// For the last column, the maximum of mid[index-1] and mid[index].
            /// </summary>
            unsafe static void HorizMaxRightFloat(int index,
                float* top, float* mid, float* bot,
                float* result)
            {
                var j = index;
                result[j] = Math.Max(mid[j - 1], mid[j]);
            }
            #endregion

            #region Diag1 Maximum
            /// <summary>
            /// Left-edge anti-diagonal maximum, where only top[index+1] and the centre exist.
            /// </summary>
            unsafe static void Diag1MaxLeftFloat(int index,
                float* top, float* mid, float* bot,
                float* result)
            {
                var j = index;
                result[j] = Math.Max(top[j + 1], mid[j]);
            }
            /// <summary>
            /// Maximum over top[j+1], mid[j] and bot[j-1] for each j in the inclusive range.
            /// </summary>
            unsafe static void Diag1MaxCenterFloat(int start, int stop,
                float* top, float* mid, float* bot,
                float* result)
            {
                for (int j = start; j <= stop; j++)
                {
                    float max = Math.Max(top[j + 1], mid[j]);
                    result[j] = Math.Max(max, bot[j - 1]);
                }
            }
            /// <summary>
            /// The right edge keeps bot[index-1] and the centre.
            /// </summary>
            unsafe static void Diag1MaxRightFloat(int index,
                float* top, float* mid, float* bot,
                float* result)
            {
                var j = index;
                result[j] = Math.Max(bot[j - 1], mid[j]);
            }
            #endregion

            #region Verti Maximum
            /// <summary>
            /// The vertical maximum needs only column index, so this matches the center and right
            /// variants.
            /// </summary>
            unsafe static void VertiMaxLeftFloat(int index,
                float* top, float* mid, float* bot,
                float* result)
            {
                var j = index;
                float max = Math.Max(top[j], mid[j]);
                result[j] = Math.Max(max, bot[j]);
            }
            /// <summary>
            /// Three-row maximum per column, with no horizontal reads.
            /// </summary>
            unsafe static void VertiMaxCenterFloat(int start, int stop,
                float* top, float* mid, float* bot,
                float* result)
            {
                for (int j = start; j <= stop; j++)
                {
                    float max = Math.Max(top[j], mid[j]);
                    result[j] = Math.Max(max, bot[j]);
                }
            }
            unsafe static void VertiMaxRightFloat(int index,
                float* top, float* mid, float* bot,
                float* result)
            {
                var j = index;
                float max = Math.Max(top[j], mid[j]);
                result[j] = Math.Max(max, bot[j]);
            }
            #endregion

            #region Diag2 Maximum
            /// <summary>
            /// Left-edge main-diagonal maximum over bot[index+1] and the centre.
            /// </summary>
            unsafe static void Diag2MaxLeftFloat(int index,
                float* top, float* mid, float* bot,
                float* result)
            {
                var j = index;
                result[j] = Math.Max(bot[j + 1], mid[j]);
            }
            /// <summary>
            /// Maximum over top[j-1], mid[j] and bot[j+1].
            /// </summary>
            unsafe static void Diag2MaxCenterFloat(int start, int stop,
                float* top, float* mid, float* bot,
                float* result)
            {
                for (int j = start; j <= stop; j++)
                {
                    float max = Math.Max(top[j - 1], mid[j]);
                    result[j] = Math.Max(max, bot[j + 1]);
                }
            }
            /// <summary>
            /// The right edge keeps top[index-1] and the centre.
            /// </summary>
            unsafe static void Diag2MaxRightFloat(int index,
                float* top, float* mid, float* bot,
                float* result)
            {
                var j = index;
                result[j] = Math.Max(top[j - 1], mid[j]);
            }
            #endregion

            #region Cross Maximum
            /// <summary>
            /// Left-edge cross maximum over four pixels, without mid[index-1].
            /// </summary>
            unsafe static void CrossMaxLeftFloat(int index,
                float* top, float* mid, float* bot,
                float* result)
            {
                var j = index;
                float max = Math.Max(top[j], bot[j]);
                max = Math.Max(max, mid[j]);
                result[j] = Math.Max(max, mid[j + 1]);
            }
            /// <summary>
            /// Five-pixel plus maximum per column over start..stop.
            /// </summary>
            unsafe static void CrossMaxCenterFloat(int start, int stop,
                float* top, float* mid, float* bot,
                float* result)
            {
                for (int j = start; j <= stop; j++)
                {
                    float max = Math.Max(top[j], bot[j]);
                    max = Math.Max(max, mid[j - 1]);
                    max = Math.Max(max, mid[j]);
                    result[j] = Math.Max(max, mid[j + 1]);
                }
            }
            /// <summary>
            /// Right-edge cross maximum without mid[index+1].
            /// </summary>
            unsafe static void CrossMaxRightFloat(int index,
                float* top, float* mid, float* bot,
                float* result)
            {
                var j = index;
                float max = Math.Max(top[j], bot[j]);
                max = Math.Max(max, mid[j - 1]);
                result[j] = Math.Max(max, mid[j]);
            }
            #endregion

            #region Square Maximum
            /// <summary>
            /// Left-edge square maximum over columns index and index+1.
            /// </summary>
            unsafe static void SquarMaxLeftFloat(int index,
                float* top, float* mid, float* bot,
                float* result)
            {
                var j = index;
                float max = Math.Max(top[j], bot[j]);
                max = Math.Max(max, mid[j]);
                max = Math.Max(max, top[j + 1]);
                max = Math.Max(max, bot[j + 1]);
                result[j] = Math.Max(max, mid[j + 1]);
            }
            /// <summary>
            /// Sliding square maximum for float rows, using the same scheme as the word version.
            /// </summary>
            unsafe static void SquarMaxCenterFloat(int start, int stop,
                float* top, float* mid, float* bot,
                float* result)
            {
                int j = start;
                float basis;

                // Here minCurr and minNext hold column maxima, built with Math.Max, for columns
                // start-1 and start.
                float minCurr = Math.Max(top[j - 1], bot[j - 1]);
                minCurr = Math.Max(minCurr, mid[j - 1]);

                float minNext = Math.Max(top[j], bot[j]);
                minNext = Math.Max(minNext, mid[j]);
                for (j = start; j <= stop; j++)
                {
                    basis = Math.Max(minCurr, minNext);

                    float afternext = Math.Max(top[j + 1], bot[j + 1]);
                    afternext = Math.Max(afternext, mid[j + 1]);

                    // Example with column maxima 1.5, 3.0 and 2.0 at j-1, j and j+1: basis is 3.0,
                    // result[j] is 3.0, and the window moves to (3.0, 2.0).
                    result[j] = Math.Max(basis, afternext);

                    minCurr = minNext;
                    minNext = afternext;
                }
            }
            /// <summary>
            /// Right-edge square maximum over columns index-1 and index.
            /// </summary>
            unsafe static void SquarMaxRightFloat(int index,
                float* top, float* mid, float* bot,
                float* result)
            {
                var j = index;
                float max = Math.Max(top[j - 1], bot[j - 1]);
                max = Math.Max(max, mid[j - 1]);
                max = Math.Max(max, top[j]);
                max = Math.Max(max, bot[j]);
                result[j] = Math.Max(max, mid[j]);
            }
            #endregion
            #endregion
        }
    }
}
