/*
 * Records, for ultimate erosion on bit-packed lines, which pixels each erosion pass removed and
 * whether the pass changed anything. For each line, UltimateErosionHandling picks the saved-point
 * set for the current trigger mode and updates that mode's convergence flag from a masked word
 * comparison of input and output. It also stores the changed columns of rows inside the target
 * rectangle, relative to the rectangle's corner. ComputeTopLevelMaximaFromSolids then combines the
 * lower saved points with the solid points left in the buffer and appends maxima, plateau and side
 * arrays to lists that the getters return. FirstValidWord, FirstValidBit, FirstMask,
 * LastValidWord, LastValidBit and LastMask must describe the current line before any comparison
 * runs.
 */
#region

using System.Collections.Generic;
using System.Runtime.CompilerServices;

#endregion

namespace Zenlelio.Micro.Processing.Primitives
{
    internal partial class MorphologyImplementation2d
    {
        private unsafe partial class UltErodeLineCallBack : BinaryLineCallBack
        {
            /// <summary>
            /// Does nothing while savedPointsLower is null. Otherwise it passes the buffer's solid
            /// points and the target size to savedPointsLower; X1t - X0t + 1 means a rectangle
            /// spanning columns 10 to 19 is 10 wide. Each call appends exactly one array to each of
            /// the three lists, so entry i of every list comes from the same call.
            /// </summary>
            public void ComputeTopLevelMaximaFromSolids(ReWritable2dBuffer rewritable2dBuffer, WorkArea2dGeometry geometry)
            {
                if (savedPointsLower != null)
                {
                    var lowerSolid = ExtractSolidPoints(rewritable2dBuffer, geometry);
                    var width = X1t - X0t + 1;
                    var height = Y1t - Y0t + 1;

                    TmSparseImagePoints plateauPoints;
                    TmSparseImagePoints bigsidePoints;
                    var maximaPoints = savedPointsLower.ComputeMaximumPointsAndSidePlateauPoints(lowerSolid, width, height, out plateauPoints, out bigsidePoints);

                    maximumPointsList.Add(maximaPoints.GetRawData());
                    plateauPointsList.Add(plateauPoints.GetRawData());
                    bigsidePointsList.Add(bigsidePoints.GetRawData());
                }
            }

            /// <summary>
            /// OneShot and TwoShotSecond both report HasConverged. Every other trigger mode,
            /// TwoShotFirst included, answers false, so a loop that asks between the two shots of a
            /// pass never sees convergence.
            /// </summary>
            public override bool IsConverged()
            {
                var isConverged = false;

                switch (TriggerMode)
                {
                    case LineCallBack.Trigger.OneShot:
                        isConverged = HasConverged;
                        break;

                    case LineCallBack.Trigger.TwoShotSecond:
                        isConverged = HasConverged;
                        break;
                }

                return isConverged;
            }

            /// <summary>
            /// The getters return the live lists rather than copies, so later calls to
            /// ComputeTopLevelMaximaFromSolids keep growing a list a caller already holds.
            /// </summary>
            public List<ushort[]> GetMaximumPointsList()
            {
                return maximumPointsList;
            }

            public List<ushort[]> GetPlateauPointsList()
            {
                return plateauPointsList;
            }

            public List<ushort[]> GetBigsidePointsList()
            {
                return bigsidePointsList;
            }

            public List<ushort[]> GetDebugSavedUpperPointsList()
            {
                return debugSavedUpperPointsList;
            }

            /// <summary>
            /// Runs once per line pair. The switch chooses where changed points go and which
            /// convergence flag to update. Each flag is ANDed line by line, so a single differing
            /// line makes it false for the rest of the pass. With Converge false the flag is forced
            /// to false, so no pass can end iteration by convergence.
            /// </summary>
            void UltimateErosionHandling(int y, uint* input, uint* output)
            {
                TmSparseImagePoints savedPoints = null;

                switch (TriggerMode)
                {
                    case LineCallBack.Trigger.OneShot:
                        savedPoints = savedPointsUpper;

                        // can only be true if HasConverged is true as well
                        HasConverged = Converge ? HasConverged && CompareLinesForConvergence(input, output) : false;

                        break;

                    case LineCallBack.Trigger.TwoShotFirst:
                        savedPoints = savedPointsFirstShot;

                        // can only be true if FirstConverged is true as well
                        HasConvergedFirst = Converge ? HasConvergedFirst && CompareLinesForConvergence(input, output) : false;

                        break;

                    case LineCallBack.Trigger.TwoShotSecond:
                        savedPoints = savedPointsSecondShot;


                        // can only be true if SecondConverged is true as well
                        HasConvergedSecond = Converge ? HasConvergedSecond && CompareLinesForConvergence(input, output) : false;

                        break;
                }

                // Rows outside the target rectangle still update the flag above but record no
                // points. Point rows are numbered from Y0t: with Y0t = 5, line y = 7 opens row 2.
                if (y >= Y0t && y <= Y1t)
                {
                    savedPoints.OpenNewLine(y - Y0t);
                    CompareLinesAndSaveChangedPositions(input, output, X0t, X1t, ref savedPoints);
                    savedPoints.CloseNewLine();
                }

                return;
            }

            /// <summary>
            /// Returns true only when no bit inside the valid range differs. equal turns true as
            /// soon as any masked XOR word is nonzero, and the method returns its negation. Bits
            /// outside FirstMask in the first word and outside LastMask in the last word are
            /// ignored. When the range fits in one word, both masks apply to that word.
            /// </summary>
            bool CompareLinesForConvergence(uint* inpLine, uint* resLine)
            {
                bool equal = false;

                uint tmp;
                if (LastValidWord == FirstValidWord)
                {
                    tmp = inpLine[FirstValidWord] ^ resLine[FirstValidWord];
                    equal = equal || (tmp & FirstMask & LastMask) != 0;
                }
                else
                {
                    tmp = inpLine[FirstValidWord] ^ resLine[FirstValidWord];
                    equal = equal || (tmp & FirstMask) != 0;

                    for (int index = FirstValidWord + 1; index < LastValidWord; ++index)
                    {
                        tmp = inpLine[index] ^ resLine[index];
                        equal = equal || tmp != 0;
                    }

                    tmp = inpLine[LastValidWord] ^ resLine[LastValidWord];
                    equal = equal || (tmp & LastMask) != 0;
                }

                return !equal;
            }

            /// <summary>
            /// Passing a null input line skips the XOR, so every set bit of line between x0 and x1
            /// is recorded, not only the bits that changed.
            /// </summary>
            void SavePositionsOfLine(uint* line, int x0, int x1, ref TmSparseImagePoints savedPoints)
            {
                CompareLinesAndSaveChangedPositions(null, line, x0, x1, ref savedPoints);
            }

            /// <summary>
            /// Bits are numbered from the most significant end of each word. Bit index b of word w
            /// is column w * WSIZE + b and is tested with mask 1 &lt;&lt; (WSIZE - 1 - b). Words
            /// whose masked value is zero are skipped without a bit loop. Only columns x0 to x1 are
            /// stored, relative to x0 and in increasing order, into the line the caller opened.
            /// </summary>
            void CompareLinesAndSaveChangedPositions(uint* inpLine, uint* resLine, int x0, int x1, ref TmSparseImagePoints savedPoints)
            {
                uint tmp;
                uint mask;
                int basePos;
                int bIndex;
                int absPos;
                bool resOnly = inpLine == null;
                if (LastValidWord == FirstValidWord)
                {
                    tmp = resOnly ? resLine[FirstValidWord] : inpLine[FirstValidWord] ^ resLine[FirstValidWord];

                    tmp &= FirstMask;
                    tmp &= LastMask;

                    if (tmp != 0)
                    {
                        basePos = FirstValidWord * WSIZE;
                        // The first valid word starts at FirstValidBit, so the mask starts that
                        // many bits below the top. In the single-word case the loop also stops at
                        // LastValidBit.
                        mask = (uint)(1 << (WSIZE - 1 - FirstValidBit));

                        for (bIndex = FirstValidBit; bIndex <= LastValidBit; ++bIndex)
                        {
                            if ((tmp & mask) != 0)
                            {
                                absPos = basePos + bIndex;
                                if (absPos >= x0 && absPos <= x1)
                                {
                                    savedPoints.AddPointToLine(absPos - x0);
                                }
                            }

                            mask >>= 1;
                        }
                    }
                }
                else
                {
                    tmp = resOnly ? resLine[FirstValidWord] : inpLine[FirstValidWord] ^ resLine[FirstValidWord];
                    tmp &= FirstMask;

                    if (tmp != 0)
                    {
                        basePos = FirstValidWord * WSIZE;
                        mask = (uint)(1 << (WSIZE - 1 - FirstValidBit));

                        for (bIndex = FirstValidBit; bIndex < WSIZE; ++bIndex)
                        {
                            if ((tmp & mask) != 0)
                            {
                                absPos = basePos + bIndex;
                                if (absPos >= x0 && absPos <= x1)
                                {
                                    savedPoints.AddPointToLine(absPos - x0);
                                }
                            }

                            mask >>= 1;
                        }
                    }

                    // Interior words lie fully inside the valid range and need no mask.
                    for (int wIndex = FirstValidWord + 1; wIndex < LastValidWord; ++wIndex)
                    {
                        tmp = resOnly ? resLine[wIndex] : inpLine[wIndex] ^ resLine[wIndex];

                        if (tmp != 0)
                        {
                            basePos = wIndex * WSIZE;
                            mask = 1u << (WSIZE - 1);

                            for (bIndex = 0; bIndex < WSIZE; ++bIndex)
                            {
                                if ((tmp & mask) != 0)
                                {
                                    absPos = basePos + bIndex;
                                    if (absPos >= x0 && absPos <= x1)
                                    {
                                        savedPoints.AddPointToLine(absPos - x0);
                                    }
                                }

                                mask >>= 1;
                            }
                        }
                    }

                    tmp = resOnly ? resLine[LastValidWord] : inpLine[LastValidWord] ^ resLine[LastValidWord];
                    tmp &= LastMask;

                    if (tmp != 0)
                    {
                        basePos = LastValidWord * WSIZE;
                        // The last word is scanned from bit 0 up to LastValidBit; bits past that
                        // were already cleared by LastMask.
                        mask = 1u << (WSIZE - 1);

                        for (bIndex = 0; bIndex <= LastValidBit; ++bIndex)
                        {
                            if ((tmp & mask) != 0)
                            {
                                absPos = basePos + bIndex;
                                if (absPos >= x0 && absPos <= x1)
                                {
                                    savedPoints.AddPointToLine(absPos - x0);
                                }
                            }

                            mask >>= 1;
                        }
                    }
                }

                return;
            }
        }
    }
}
