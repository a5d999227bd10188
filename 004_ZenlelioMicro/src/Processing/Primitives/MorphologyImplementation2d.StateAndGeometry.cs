/*
 * Runs binary morphology over bit-packed image lines and keeps the per-tile results that stitching
 * needs. Binary2dManager drives Binary2dKernel sweeps. Each sweep takes a fresh input/output line
 * pair from the rewritable buffer and a sweep area from WorkArea2dGeometry, which shrinks that
 * area on every edge backed by neighbour border data. Simple and octagon elements repeat until a
 * count or the line callback ends the loop, while hit-miss sequences for thinning or skeleton by
 * zones are parsed from a text command and applied once or iterated. The packed result is then
 * unpacked into the output image, and ultimate-erosion maxima and convergence flags go to
 * MorphologyState, whose public members all lock on the state object so several callers can share
 * it.
 */
using System;
using System.Collections.Generic;
using CyriTix.Primitives;
using Zenlelio.Micro.Processing.Primitives;

namespace Zenlelio.Micro.Processing.Primitives
{
    internal partial class MorphologyImplementation2d
    {
        private partial class Binary2dManager : Morph2dManager
        {
            /// <summary>
            /// Repeats one erosion or dilation until TerminateIterateOneStructureElementSweep
            /// reports that the count is reached or the callback has stopped it. Every sweep asks
            /// the buffer and the geometry for new state, so the buffer swaps input and output and
            /// the sweep area shrinks once per sweep, not once per iteration.
            /// </summary>
            private unsafe void IterateOneStructureElementSweep(
                                    int count, bool dilate,
                                    StructureBasic structure, WorkArea2dGeometry geometry,
                                    ReWritable2dBuffer rewritable2dBuffer,
                                    uint*[] auxlines, BinaryLineCallBack lineCallBack)
            {
                // Counts whole iterations: an octagon iteration makes two kernel sweeps but adds
                // only one here, so count is always compared against iterations.
                int iterationCount = 0;

                // The octagon is built from two alternating elements, created once here and reused
                // in every iteration instead of being allocated per sweep.
                StructureBasic octagonFirstMove = structure.IsOctagon ? new StructureBasic(5) : null;
                StructureBasic octagonSecondMove = structure.IsOctagon ? new StructureBasic(4) : null;

                while (!TerminateIterateOneStructureElementSweep(count, iterationCount, lineCallBack))
                {
                    if (!structure.IsOctagon)
                    {
                        uint*[] inputlines, outputlines;
                        // The output of the previous sweep becomes this sweep's input, so the call
                        // must come before the kernel runs and exactly once per sweep.
                        rewritable2dBuffer.GetNewSweepBuffers(out inputlines, out outputlines);

                        int cstart, cend;
                        PackedLineDescriptor prldBinary;
                        bool[] edges;
                        // Contracts the sweep area by one pixel on each non-fixed edge and returns
                        // the row range cstart..cend together with a descriptor limited to the
                        // contracted column range.
                        geometry.GetNewPackedLineRangeDescriptorAndEdges(out cstart, out cend, out prldBinary, out edges);

                        // OneShot tells the callback that this single sweep completes the
                        // iteration, unlike the paired TwoShot triggers used for the octagon.
                        SetTrigger(lineCallBack, LineCallBack.Trigger.OneShot);

                        Binary2dKernel.KernelOperatorBinary2d(structure, dilate, prldBinary, inputlines, outputlines, auxlines, cstart, cend, edges, lineCallBack);
                        FinishIteration(lineCallBack);
                    }
                    else
                    {
                        uint*[] inputlines, outputlines;
                        rewritable2dBuffer.GetNewSweepBuffers(out inputlines, out outputlines);

                        int cstart, cend;
                        PackedLineDescriptor prldBinary;
                        bool[] edges;
                        geometry.GetNewPackedLineRangeDescriptorAndEdges(out cstart, out cend, out prldBinary, out edges);

                        // The first half of the octagon pair; the callback sees TwoShotFirst here
                        // and TwoShotSecond below, so it can treat the two sweeps as one step.
                        SetTrigger(lineCallBack, LineCallBack.Trigger.TwoShotFirst);

                        Binary2dKernel.KernelOperatorBinary2d(
                            octagonFirstMove, dilate, prldBinary, inputlines, outputlines,
                            auxlines, cstart, cend, edges, lineCallBack);
                        FinishIteration(lineCallBack);

                        // The second half needs its own buffer swap and geometry contraction,
                        // because it reads the first half's output and loses one more border
                        // pixel.
                        rewritable2dBuffer.GetNewSweepBuffers(out inputlines, out outputlines);

                        geometry.GetNewPackedLineRangeDescriptorAndEdges(out cstart, out cend, out prldBinary, out edges);

                        SetTrigger(lineCallBack, LineCallBack.Trigger.TwoShotSecond);

                        Binary2dKernel.KernelOperatorBinary2d(
                            octagonSecondMove, dilate, prldBinary, inputlines,
                            outputlines, auxlines, cstart, cend, edges, lineCallBack);
                        FinishIteration(lineCallBack);

                    }
                    iterationCount++;
                }
            }

            /// <summary>
            /// Applies a hit-miss structure sequence selected by a text command. The passes bitmask
            /// chooses, per sequence, whether each structure is applied once or the whole sequence
            /// is repeated until TerminateIterateStructureHitMissSequenceSweep stops it.
            /// </summary>
            private unsafe void IterateStructureHitMissSequenceSweep(
                int count, string operationHitMiss, WorkArea2dGeometry geometry,
                ReWritable2dBuffer rewritable2dBuffer, uint*[] auxlines, BinaryLineCallBack lineCallBack)
            {
                StructureHitMiss.HitMissOperation operation;
                bool pruning, axioVisionMode;
                int passes;
                HitMissArgumentsFromString(operationHitMiss, out operation, out pruning, out axioVisionMode, out passes);

                StructureHitMiss[] passSequence, passPreambleSequence, passPruningSequence;
                // Builds the three sequences; their order in the array below fixes which bit of
                // passes selects each one: bit 1 the main sequence, bit 2 the preamble sequence,
                // bit 4 the pruning sequence.
                StructureHitMiss.MakeSequences(operation, pruning, axioVisionMode, out passSequence, out passPreambleSequence, out passPruningSequence);
                StructureHitMiss[][] passDifferentSequences = { passSequence, passPreambleSequence, passPruningSequence };
                for (int i = 0; i <= 2; ++i)
                {
                    // mode walks 1, 2, 4 for i = 0, 1, 2. For example, "Skiz AV4" gives passes 3:
                    // with i = 0 the main sequence runs once per structure, with i = 1 the
                    // preamble sequence is iterated, and with i = 2 nothing runs.
                    int mode = 1 << i;
                    StructureHitMiss[] passStructures = passDifferentSequences[i];

                    // A masked value equals 1 only when i is 0, so this single pass without a
                    // callback can only apply to the first sequence.
                    if ((passes & mode) == 1)
                    {
                        foreach (StructureHitMiss structure in passStructures)
                        {
                            uint*[] inputlines, outputlines;
                            rewritable2dBuffer.GetNewSweepBuffers(out inputlines, out outputlines);

                            int cstart, cend;
                            PackedLineDescriptor pld;
                            bool[] edges;

                            geometry.GetNewPackedLineRangeDescriptorAndEdges(out cstart, out cend, out pld, out edges);
                            Binary2dKernel.KernelOperatorBinary2d(structure, pld, inputlines, outputlines, auxlines, cstart, cend, edges, null);
                        }
                    }
                    // Iterates the sequence in rounds, one sweep per structure, until the
                    // termination check succeeds.
                    if ((passes & mode) == 2 || (passes & mode) == 4)
                    {
                        // Without Converge no callback is passed, so the kernel does no comparison
                        // and termination rests on the iteration count alone.
                        BinaryLineCallBack convergenceCallback = Converge ? lineCallBack : null;
                        bool terminate;
                        int globalIteration = 0;
                        do
                        {
                            // Set new geometry for comparator function if we are converging.
                            if (convergenceCallback != null)
                            {
                                // The lookahead is the number of sweeps in one round, so the
                                // comparator geometry matches the area that remains after the
                                // whole round.
                                convergenceCallback.SetLookaheadGeometryForCompare(passStructures.Length, geometry);
                            }
                            // Perform all steps of one iteration
                            for (int j = 0; j < passStructures.Length; ++j)
                            {
                                // Marks the first and last sweep of a round for the callback. With
                                // a one-structure sequence j = 0 is tested first, so that sweep
                                // gets HitMissFirst and never HitMissLast.
                                LineCallBack.Trigger trigger = (j == 0) ? LineCallBack.Trigger.HitMissFirst : ((j == (passStructures.Length - 1)) ? LineCallBack.Trigger.HitMissLast : LineCallBack.Trigger.Normal);
                                SetTrigger(convergenceCallback, trigger);

                                uint*[] inputlines, outputlines;
                                rewritable2dBuffer.GetNewSweepBuffers(out inputlines, out outputlines);

                                int cstart, cend;
                                PackedLineDescriptor pld;
                                bool[] edges;

                                geometry.GetNewPackedLineRangeDescriptorAndEdges(out cstart, out cend, out pld, out edges);
                                Binary2dKernel.KernelOperatorBinary2d(passStructures[j], pld, inputlines, outputlines, auxlines, cstart, cend, edges, convergenceCallback);
                            }
                            ++globalIteration;
                            // globalIteration counts whole rounds over the sequence, not single
                            // structure sweeps.
                            terminate = TerminateIterateStructureHitMissSequenceSweep(count, globalIteration, convergenceCallback);
                        } while (!terminate);
                    }
                }
            }

            /// <summary>
            /// Parses a space-separated command into the hit-miss operation, its flags and the
            /// passes bitmask used by IterateStructureHitMissSequenceSweep.
            /// </summary>
            private static void HitMissArgumentsFromString(
                string operationString, out StructureHitMiss.HitMissOperation operation,
                out bool pruning, out bool axioVisionMode, out int passes)
            {
                // Defaults that hold for every token not matched below; passes 0 would make the
                // caller apply nothing.
                operation = StructureHitMiss.HitMissOperation.Skiz;
                pruning = false;
                axioVisionMode = false;
                passes = 0;
                // Tokens are positional. A "Thin" command needs at least four tokens, because
                // indexes 1 to 3 are read without checking the length, and indexing past the array
                // raises IndexOutOfRangeException.
                string[] operationComponents = operationString.Split(' ');
                int componentCount = operationComponents.Length;
                if (operationComponents[0] == "Thin")
                {
                    // Any other second token leaves the operation at its Skiz default while still
                    // reading the Thin flags.
                    switch (operationComponents[1])
                    {
                        case "Arc":
                            operation = StructureHitMiss.HitMissOperation.Arcelli;
                            break;
                        case "Lev":
                            operation = StructureHitMiss.HitMissOperation.Levialdi;
                            break;
                    }
                    pruning = operationComponents[2] == "Pru";
                    axioVisionMode = operationComponents[3] == "AV4";
                    // An optional fifth token picks the sequences: "First" gives 2, "Second" gives
                    // 4, and anything else or no token gives 6. For example, "Thin Lev Pru AV4"
                    // yields Levialdi with pruning, AV4 mode and passes 6.
                    passes = componentCount > 4 ? (operationComponents[4] == "First" ? 2 : (operationComponents[4] == "Second" ? 4 : 6)) : 6;
                }
                else if (operationComponents[0] == "Skiz")
                {
                    operation = StructureHitMiss.HitMissOperation.Skiz;
                    axioVisionMode = operationComponents[1] == "AV4";
                    // "Skiz AV4 Preamble" gives 1, "First" gives 2, and any other third token or
                    // none gives 3; a Skiz command needs at least two tokens.
                    passes = componentCount > 2 ? (operationComponents[2] == "Preamble" ? 1 : (operationComponents[2] == "First" ? 2 : 3)) : 3;
                }
                else
                {
                    throw new ArgumentException("No such morphology operation", operationString);
                }
            }

            /// <summary>
            /// Writes the packed output lines into the destination image one pixel at a time,
            /// covering only the rows and columns of the geometry's current moving bounds.
            /// </summary>
            private unsafe void UnpackImage(ReWritable2dBuffer rewritable2dBuffer, WorkArea2dGeometry geometry, EmbdPtr destination)
            {
                int cstart, cend;
                PackedLineDescriptor pld;
                EmbdPtr[] outlines = rewritable2dBuffer.GetOutputLines();
                // Reads the current bounds without contracting them, unlike the per-sweep calls,
                // so the caller must set the geometry beforehand, for example with
                // SetPackedGeometryForTarget.
                geometry.GetPackedLineRangeDescriptor(out cstart, out cend, out pld);

                int firstValidWord, firstValidBit, lastValidWord, lastValidBit;
                pld.FirstAndLastWordAndBit(out firstValidWord, out firstValidBit, out lastValidWord, out lastValidBit);

                int bordersize = geometry.GetBorderSize();
                for (int c = cstart; c <= cend; ++c)
                {
                    uint* line = (outlines[c] as EmbdPtrPackedBin).Get();
                    // Packed rows include the top border while destination rows do not, so
                    // subtracting bordersize maps packed row bordersize to destination row 0.
                    EmbdPtr destline = destination.Read(c - bordersize);
                    UnpackLine(line, destline, firstValidWord, firstValidBit, lastValidWord, lastValidBit);
                }
            }

            /// <summary>
            /// Unpacks the bits from firstValidWord/firstValidBit through
            /// lastValidWord/lastValidBit inclusive. Bit positions count from the most significant
            /// end of a word, so bit b is tested with mask 1u &lt;&lt; (31 - b). Each pixel is
            /// written through WriteMinMaxInc.
            /// </summary>
            private static unsafe void UnpackLine(uint* outLine, EmbdPtr destLine, int firstValidWord, int firstValidBit, int lastValidWord, int lastValidBit)
            {
                uint dataWord, dataBit;
                int i;

                // If the range lies inside one word, only bits firstValidBit..lastValidBit of it
                // are read; firstValidBit 3 and lastValidBit 5 read masks 1u<<28, 1u<<27 and
                // 1u<<26.
                if (lastValidWord == firstValidWord)
                {
                    dataWord = outLine[firstValidWord];
                    dataBit = (1u << (31 - firstValidBit));
                    for (i = firstValidBit; i <= lastValidBit; ++i)
                    {
                        destLine.WriteMinMaxInc((dataWord & dataBit) != 0);
                        dataBit >>= 1;
                    }
                }
                else
                {
                    // A multi-word range is a partial first word from firstValidBit to its end,
                    // then full middle words, then the last word from bit 0 to lastValidBit.
                    dataWord = outLine[firstValidWord];
                    dataBit = (1u << (31 - firstValidBit));
                    for (i = firstValidBit; i < WSIZE; ++i)
                    {
                        destLine.WriteMinMaxInc((dataWord & dataBit) != 0);
                        dataBit >>= 1;
                    }
                    // The middle-word loop does nothing when the last word follows the first word
                    // directly.
                    for (int w = firstValidWord + 1; w < lastValidWord; ++w)
                    {
                        dataWord = outLine[w];
                        dataBit = (1u << 31);
                        for (i = 0; i < WSIZE; ++i)
                        {
                            destLine.WriteMinMaxInc((dataWord & dataBit) != 0);
                            dataBit >>= 1;
                        }
                    }
                    dataWord = outLine[lastValidWord];
                    dataBit = (1u << 31);
                    for (i = 0; i <= lastValidBit; ++i)
                    {
                        destLine.WriteMinMaxInc((dataWord & dataBit) != 0);
                        dataBit >>= 1;
                    }
                }
            }

            /// <summary>
            /// Stores the result of an ultimate-erosion run. A single image writes its maxima
            /// directly to Output. A tile hands its maxima, plateau points and convergence to
            /// MorphologyState for later stitching and then unpacks its pixels.
            /// </summary>
            private void SaveUltimateErosionState(ReWritable2dBuffer rewritable2dBuffer, WorkArea2dGeometry geometry, UltErodeLineCallBack ultimateErodeCallBack, EmbdPtr outputData)
            {
                if (IsSingleImage)
                {
                    if (!Converge)
                    {
                        // Without convergence, solids left in the buffer after the last iteration
                        // still hold maxima, so they are collected before the image is unpacked
                        // and the maxima are written.
                        ultimateErodeCallBack.ComputeTopLevelMaximaFromSolids(rewritable2dBuffer, geometry);
                        UnpackImage(rewritable2dBuffer, geometry, outputData);
                        UltimateErodeMaximaToOutput(ultimateErodeCallBack.GetMaximumPointsList(), Output, false);
                    }
                    else
                    {
                        // In converge mode the callback has already collected the maxima during
                        // the sweeps, so only the maxima are emitted with the flag set to true,
                        // and the image is not unpacked in this branch.
                        UltimateErodeMaximaToOutput(ultimateErodeCallBack.GetMaximumPointsList(), Output, true);
                    }
                }
                else
                {
                    // reset the geometry of the buffer to border + width + border
                    geometry.SetPackedGeometryForTarget();

                    // Collection from remaining solids happens only on the last leap. On earlier
                    // leaps the solids stay in the tile, and later leaps continue with them.
                    if (!Converge && IsLastLeap)
                    {
                        // Then we have to compute top level maxima from solids that are still in the buffer.
                        ultimateErodeCallBack.ComputeTopLevelMaximaFromSolids(rewritable2dBuffer, geometry);
                    }
                    // unpack the image to the very end, so that unmarked small point connections can be removed during
                    // stitching (it happens in-place in the buffer)
                    State.AppendMaximumAndPlateuPointsToTile(TileContext, ultimateErodeCallBack.GetMaximumPointsList(),ultimateErodeCallBack.GetPlateauPointsList(), ultimateErodeCallBack.GetBigsidePointsList(), ultimateErodeCallBack.GetDebugSavedUpperPointsList());
                    // The top points are kept per tile, so the next leap on the same tile can read
                    // them back through GetTopPointsOfPreviousLeap.
                    State.SetTopPointsOfPreviousLeap(TileContext, ultimateErodeCallBack.GetTopPointsOfPreviousLeap());
                    // A tile is marked converged only when Converge is set and the callback
                    // confirms it; a tile that has not converged keeps its previous flag.
                    if (Converge && ultimateErodeCallBack.IsConverged())
                    {
                        State.SetTileAsConverged(TileContext);
                    }

                    UnpackImage(rewritable2dBuffer, geometry, outputData);
                }
            }
        }

        internal partial class MorphologyState
        {
            /// <summary>
            /// Tile grid size, fixed by the first tile context that allocates localTileDataArray
            /// and used as bounds by every loop over the array.
            /// </summary>
            private int tileCountX, tileCountY;
            /// <summary>
            /// Indexed [x, y]; it is created lazily in AccessLocalTileData and stays null until
            /// some tile is accessed while HasActiveTileData is true.
            /// </summary>
            private LocalTileData[,] localTileDataArray;
            private bool hasActiveTileData, successfulSingleImage;

            /// <summary>
            /// Each access locks on this instance. Monitor is re-entrant, so members that already
            /// hold the lock can read this property without blocking.
            /// </summary>
            public bool HasActiveTileData
            {
                get
                {
                    bool lockTaken = false;
                    bool result;
                    { System.Threading.Monitor.Enter(this, ref lockTaken);
                    try { result = hasActiveTileData; }
                    finally { if (lockTaken) { System.Threading.Monitor.Exit(this); } } }
                    return result;
                }
                set
                {
                    bool lockTaken = false;
                    { System.Threading.Monitor.Enter(this, ref lockTaken);
                    try { hasActiveTileData = value; }
                    finally { if (lockTaken) { System.Threading.Monitor.Exit(this); } } }
                }
            }

            public bool SuccessfulSingleImage
            {
                get
                {
                    bool lockTaken = false;
                    bool result;
                    { System.Threading.Monitor.Enter(this, ref lockTaken);
                    try { result = successfulSingleImage; }
                    finally { if (lockTaken) { System.Threading.Monitor.Exit(this); } } }
                    return result;
                }
                set
                {
                    bool lockTaken = false;
                    { System.Threading.Monitor.Enter(this, ref lockTaken);
                    try { successfulSingleImage = value; }
                    finally { if (lockTaken) { System.Threading.Monitor.Exit(this); } } }
                }
            }

            /// <summary>
            /// True only when tile data is active and every tile's flag is set; it is false when
            /// there is no tile array, and the search stops at the first tile that has not
            /// converged.
            /// </summary>
            public bool AreAllTilesConverged()
            {
                bool lockTaken = false;
                bool result;
                try
                {
                    System.Threading.Monitor.Enter(this, ref lockTaken);
                    if (!HasActiveTileData || localTileDataArray == null)
                        result = false;
                    else
                    {
                        bool notConverged = false;
                        for (int i = 0; i < tileCountX; ++i)
                        {
                            for (int j = 0; j < tileCountY; ++j)
                            {
                                // The assignment inside the condition records the flag, and the
                                // break after the inner loop uses it to leave the outer loop as
                                // well.
                                if (notConverged = !localTileDataArray[i, j].IsConverged) break;
                            }
                            if (notConverged) break;
                        }
                        result = (!notConverged);
                    }
                }
                finally
                {
                    if (lockTaken) { System.Threading.Monitor.Exit(this); }
                }
                return result;
            }

            /// <summary>
            /// Resets every tile's flag so a new convergence round starts from false; does nothing
            /// before the array exists.
            /// </summary>
            public void ClearConvergedForAllTiles()
            {
                bool lockTaken = false;
                try
                {
                    System.Threading.Monitor.Enter(this, ref lockTaken);
                    if (localTileDataArray != null)
                    {
                        for (int i = 0; i < tileCountX; ++i)
                        {
                            for (int j = 0; j < tileCountY; ++j)
                            {
                                localTileDataArray[i, j].IsConverged = false;
                            }
                        }
                    }
                }
                finally
                {
                    if (lockTaken) { System.Threading.Monitor.Exit(this); }
                }
            }

            /// <summary>
            /// Returns a snapshot copied under the lock, so later flag changes do not show in the
            /// returned array; returns null before the array exists.
            /// </summary>
            public bool[,] ConvergedFlagsOfAllTiles()
            {
                bool[,] flags = null;
                bool lockTaken = false;
                try
                {
                    System.Threading.Monitor.Enter(this, ref lockTaken);
                    if (localTileDataArray != null)
                    {
                        flags = new bool[tileCountX, tileCountY];
                        for (int i = 0; i < tileCountX; ++i)
                        {
                            for (int j = 0; j < tileCountY; ++j)
                            {
                                flags[i, j] = localTileDataArray[i, j].IsConverged;
                            }
                        }
                    }
                }
                finally
                {
                    if (lockTaken) { System.Threading.Monitor.Exit(this); }
                }
                return flags;
            }

            /// <summary>
            /// Sets the flag for the tile in the context; if tile data is inactive,
            /// AccessLocalTileData returns null and the call does nothing.
            /// </summary>
            public void SetTileAsConverged(TileContext tileContext)
            {
                bool lockTaken = false;
                try
                {
                    System.Threading.Monitor.Enter(this, ref lockTaken);
                    LocalTileData localTileData = AccessLocalTileData(tileContext);
                    if (localTileData != null)
                    {
                        localTileData.IsConverged = true;
                    }
                }
                finally
                {
                    if (lockTaken) { System.Threading.Monitor.Exit(this); }
                }
            }

            /// <summary>
            /// Like SetTileAsConverged, but it can also clear the flag.
            /// </summary>
            public void PutTileConvergedFlag(bool converged, TileContext tileContext)
            {
                bool lockTaken = false;
                try
                {
                    System.Threading.Monitor.Enter(this, ref lockTaken);
                    LocalTileData localTileData = AccessLocalTileData(tileContext);
                    if (localTileData != null)
                    {
                        localTileData.IsConverged = converged;
                    }
                }
                finally
                {
                    if (lockTaken) { System.Threading.Monitor.Exit(this); }
                }
            }

            /// <summary>
            /// Returns false both when the tile has not converged and when no tile data is active.
            /// </summary>
            public bool IsTileAlreadyConverged(TileContext tileContext)
            {
                bool lockTaken = false;
                bool result;
                try
                {
                    System.Threading.Monitor.Enter(this, ref lockTaken);
                    LocalTileData localTileData = AccessLocalTileData(tileContext);
                    result = localTileData != null && localTileData.IsConverged;
                }
                finally
                {
                    if (lockTaken) { System.Threading.Monitor.Exit(this); }
                }
                return result;
            }

            /// <summary>
            /// Appends the tile's points to its stored lists, so repeated calls across leaps add
            /// up. The arrays are added by reference, not copied.
            /// </summary>
            public void AppendMaximumAndPlateuPointsToTile(TileContext tileContext, List<ushort[]> maximumPoints, List<ushort[]> plateauPoints, List<ushort[]> bigsidePoints, List<ushort[]> debugSavedUpperPoints)
            {
                bool lockTaken = false;
                try
                {
                    System.Threading.Monitor.Enter(this, ref lockTaken);
                    LocalTileData localTileData = AccessLocalTileData(tileContext);
                    foreach (ushort[] point in maximumPoints)
                    {
                        localTileData.MaximumPoints.Add(point);
                    }
                    foreach (ushort[] point in plateauPoints)
                    {
                        localTileData.PlateauPoints.Add(point);
                    }
                    foreach (ushort[] point in bigsidePoints)
                    {
                        localTileData.BigsidePoints.Add(point);
                    }
                    foreach (ushort[] point in debugSavedUpperPoints)
                    {
                        localTileData.DebugSavedUpperPoints.Add(point);
                    }
                }
                finally
                {
                    if (lockTaken) { System.Threading.Monitor.Exit(this); }
                }
            }

            /// <summary>
            /// Replaces the stored lists with the given list objects, for use during stitching.
            /// Indexes outside the grid, or inactive tile data, make the call do nothing.
            /// </summary>
            public void ReplaceMaximumAndPlateuPointsOfTile(int tileIndexX, int tileIndexY, List<ushort[]> maximumPoints, List<ushort[]> plateauPoints)
            {
                bool lockTaken = false;
                try
                {
                    System.Threading.Monitor.Enter(this, ref lockTaken);
                    LocalTileData localTileData = AccessLocalTileData(tileIndexX, tileIndexY);
                    if (localTileData != null)
                    {
                        localTileData.MaximumPoints = maximumPoints;
                        localTileData.PlateauPoints = plateauPoints;
                    }
                }
                finally
                {
                    if (lockTaken) { System.Threading.Monitor.Exit(this); }
                }
            }

            /// <summary>
            /// Records whether a tile still has marked points; AreThereStillMarkedPointsInAnyTile
            /// combines these flags.
            /// </summary>
            public void SetAreThereAnyMarkedPoints(int tileIndexX, int tileIndexY, bool flag)
            {
                bool lockTaken = false;
                try
                {
                    System.Threading.Monitor.Enter(this, ref lockTaken);
                    LocalTileData localTileData = AccessLocalTileData(tileIndexX, tileIndexY);
                    if (localTileData != null)
                    {
                        localTileData.AreThereAnyMarkedPoints = flag;
                    }
                }
                finally
                {
                    if (lockTaken) { System.Threading.Monitor.Exit(this); }
                }
            }

            /// <summary>
            /// ORs the marked-points flag over the whole grid with no early exit. The outer loop
            /// runs over rows, so the array is indexed [x, y] as [j, i].
            /// </summary>
            public bool AreThereStillMarkedPointsInAnyTile()
            {
                bool or = false;
                bool lockTaken = false;
                bool result;
                try
                {
                    System.Threading.Monitor.Enter(this, ref lockTaken);
                    for (int i = 0; i < tileCountY; ++i)
                    {
                        for (int j = 0; j < tileCountX; ++j)
                        {
                            bool thisTileHasMarkedPoints = localTileDataArray[j, i].AreThereAnyMarkedPoints;
                            or = or || thisTileHasMarkedPoints;
                        }
                    }
                    result = or;
                }
                finally
                {
                    if (lockTaken) { System.Threading.Monitor.Exit(this); }
                }
                return result;
            }

            /// <summary>
            /// Returns the array stored for the tile by SetTopPointsOfPreviousLeap, or null if none
            /// was stored.
            /// </summary>
            public ushort[] GetTopPointsOfPreviousLeap(TileContext tileContext)
            {
                ushort[] result = null;
                bool lockTaken = false;
                try
                {
                    System.Threading.Monitor.Enter(this, ref lockTaken);
                    LocalTileData localTileData = AccessLocalTileData(tileContext);
                    result = localTileData.TopPointsOfLastLeap;
                }
                finally
                {
                    if (lockTaken) { System.Threading.Monitor.Exit(this); }
                }
                return result;
            }

            /// <summary>
            /// Stores the array reference itself and overwrites whatever the previous leap left.
            /// </summary>
            public void SetTopPointsOfPreviousLeap(TileContext tileContext, ushort[] topPoints)
            {
                bool lockTaken = false;
                try
                {
                    System.Threading.Monitor.Enter(this, ref lockTaken);
                    LocalTileData localTileData = AccessLocalTileData(tileContext);
                    localTileData.TopPointsOfLastLeap = topPoints;
                }
                finally
                {
                    if (lockTaken) { System.Threading.Monitor.Exit(this); }
                }
            }

            /// <summary>
            /// Returns the stored list itself, not a copy, so callers that change it change the
            /// tile's state outside the lock. The finally block still releases the lock after the
            /// return.
            /// </summary>
            public List<ushort[]> GetPlateauPoints(int tileIndexX, int tileIndexY)
            {
                bool lockTaken = false;
                try
                {
                    System.Threading.Monitor.Enter(this, ref lockTaken);
                    LocalTileData localTileData = AccessLocalTileData(tileIndexX, tileIndexY);
                    return localTileData == null ? null : localTileData.PlateauPoints;
                }
                finally
                {
                    if (lockTaken) { System.Threading.Monitor.Exit(this); }
                }
            }

            public List<ushort[]> GetBigsidePoints(int tileIndexX, int tileIndexY)
            {
                bool lockTaken = false;
                try
                {
                    System.Threading.Monitor.Enter(this, ref lockTaken);
                    LocalTileData localTileData = AccessLocalTileData(tileIndexX, tileIndexY);
                    return localTileData == null ? null : localTileData.BigsidePoints;
                }
                finally
                {
                    if (lockTaken) { System.Threading.Monitor.Exit(this); }
                }
            }

            public List<ushort[]> GetMaximumPoints(int tileIndexX, int tileIndexY)
            {
                bool lockTaken = false;
                try
                {
                    System.Threading.Monitor.Enter(this, ref lockTaken);
                    LocalTileData localTileData = AccessLocalTileData(tileIndexX, tileIndexY);
                    return localTileData == null ? null : localTileData.MaximumPoints;
                }
                finally
                {
                    if (lockTaken) { System.Threading.Monitor.Exit(this); }
                }
            }

            /// <summary>
            /// Returns 0 by 0 for an index outside the grid or while tile data is inactive;
            /// otherwise it returns the input size recorded when the tile was first accessed.
            /// </summary>
            public void GetTileSize(int tileIndexX, int tileIndexY, out int sizeX, out int sizeY)
            {
                bool lockTaken = false;
                try
                {
                    System.Threading.Monitor.Enter(this, ref lockTaken);
                    sizeX = sizeY = 0;
                    LocalTileData localTileData = AccessLocalTileData(tileIndexX, tileIndexY);
                    if (localTileData != null)
                    {
                        sizeX = localTileData.SizeX;
                        sizeY = localTileData.SizeY;
                    }
                }
                finally
                {
                    if (lockTaken) { System.Threading.Monitor.Exit(this); }
                }
            }

            public void GetTileCount(out int countX, out int countY)
            {
                bool lockTaken = false;
                try
                {
                    System.Threading.Monitor.Enter(this, ref lockTaken);
                    countX = tileCountX;
                    countY = tileCountY;
                }
                finally
                {
                    if (lockTaken) { System.Threading.Monitor.Exit(this); }
                }
            }

            /// <summary>
            /// Must be called while holding the lock. Returns null when tile data is inactive. On
            /// first use it allocates the grid from this context's CountX and CountY, and later
            /// contexts never resize it.
            /// </summary>
            private LocalTileData AccessLocalTileData(TileContext tileContext)
            {
                if (HasActiveTileData)
                {
                    if (localTileDataArray == null)
                    {
                        tileCountX = tileContext.CountX;
                        tileCountY = tileContext.CountY;
                        localTileDataArray = new LocalTileData[tileCountX, tileCountY];
                        for (int deltaX = 0; deltaX < tileCountX; ++deltaX)
                            for (int deltaY = 0; deltaY < tileCountY; ++deltaY)
                                localTileDataArray[deltaX, deltaY] = new LocalTileData();
                    }
                    // The context's indexes are used without a bounds check, unlike the
                    // index-based overload below.
                    LocalTileData localTileData = localTileDataArray[tileContext.IndexX, tileContext.IndexY];

                    // A negative size is taken as not yet recorded and is filled from the tile's
                    // InputRect.Width and Height, so the first access fixes the size.
                    if (localTileData.SizeX < 0 || localTileData.SizeY < 0)
                    {
                        localTileData.SizeX = tileContext.InputRect.Width;
                        localTileData.SizeY = tileContext.InputRect.Height;
                    }

                    return localTileData;
                }
                return null;
            }

            /// <summary>
            /// A bounds-checked lookup that never allocates; it returns null for indexes outside
            /// the grid or before the array exists.
            /// </summary>
            private LocalTileData AccessLocalTileData(int tileIndexX, int tileIndexY)
            {
                return HasActiveTileData && localTileDataArray != null && tileIndexX >= 0 && tileIndexX < tileCountX &&
                    tileIndexY >= 0 && tileIndexY < tileCountY ? localTileDataArray[tileIndexX, tileIndexY] : null;
            }
        }

        /// <summary>
        /// Tracks where a sweep may write in the padded packed image. x0..y1 are the starting
        /// bounds. x0m..y1m are the moving bounds, which shrink on non-fixed edges with every
        /// sweep. fixedEdges is indexed 0 right, 1 top, 2 left, 3 bottom.
        /// </summary>
        private class WorkArea2dGeometry
        {
            private int x0, x1, y0, y1, width, height, bordersize, x0m, x1m, y0m, y1m;
            private bool[] fixedEdges;
            private PackedLineDescriptor packedLineDescriptor;

            /// <summary>
            /// A single image has no border and all four edges fixed, so its sweep area never
            /// shrinks. A tile fixes only the sides whose neighbour data is not valid, and uses the
            /// left border width for every side.
            /// </summary>
            public WorkArea2dGeometry(Image2dData input, bool isSingleImage)
            {
                bool[] sideBorded = new bool[4];
                int bordersize;
                if (isSingleImage)
                {
                    sideBorded[3] = sideBorded[2] = sideBorded[1] = sideBorded[0] = true;
                    bordersize = 0;
                }
                else
                {
                    // Only border.Left is used below as the size of all four sides, so a
                    // non-uniform border cannot be represented.
                    if (!input.border.IsUniform)
                    {
                        MorphologyError("Tile border is not uniform");
                        return;
                    }
                    sideBorded[0] = (!input.RightValid);
                    sideBorded[1] = (!input.TopValid);
                    sideBorded[2] = (!input.LeftValid);
                    sideBorded[3] = (!input.BottomValid);
                    bordersize = input.border.Left;
                }
                WorkArea2dGeometrySetup(input.Width, input.Height, bordersize, sideBorded);
            }

            private WorkArea2dGeometry() { }

            public int GetBorderSize()
            {
                return bordersize;
            }

            /// <summary>
            /// Restores the moving bounds to the starting bounds, so a new run of sweeps starts
            /// from the full area.
            /// </summary>
            public void Reset()
            {
                x0m = x0;
                x1m = x1;
                y0m = y0;
                y1m = y1;
            }

            /// <summary>
            /// Contracts before returning, so the first sweep after Reset already gets an area one
            /// pixel smaller on every non-fixed edge.
            /// </summary>
            public void GetNewSweepGeometry(out int x0, out int x1, out int y0, out int y1, out bool[] fixedEdges)
            {
                ContractSweepArea(1);

                x0 = x0m;
                x1 = x1m;
                y0 = y0m;
                y1 = y1m;
                fixedEdges = this.fixedEdges;
            }

            /// <summary>
            /// Contracts by lookahead in one step. This gives the area that lookahead single sweeps
            /// would leave, but it also changes this instance's moving bounds.
            /// </summary>
            public void MakeLookaheadSweepGeometry(int lookahead, out int x0, out int x1, out int y0, out int y1, out bool[] fixedEdges)
            {
                ContractSweepArea(lookahead);

                x0 = x0m;
                x1 = x1m;
                y0 = y0m;
                y1 = y1m;
                fixedEdges = this.fixedEdges;
            }

            public void GetSize(out int width, out int height, out int bordersize)
            {
                width = this.width;
                height = this.height;
                bordersize = this.bordersize;
            }

            /// <summary>
            /// Returns the packing of one padded line, width + 2*bordersize bits wide, over height
            /// + 2*bordersize lines.
            /// </summary>
            public void GetPackingParameters(out int numberOfWordsTotal, out int numberOfFullWords, out int numberRestBits, out int numberOfLines)
            {
                int toWords = width + 2 * bordersize;
                numberOfLines = height + 2 * bordersize;
                // Rounds up to whole words. For a WSIZE of 32, width 100 and border 2 give 104
                // bits: 4 words in total, 3 of them full, with 8 bits left over.
                numberOfWordsTotal = (toWords + WSIZE - 1) / WSIZE;
                numberOfFullWords = toWords / WSIZE;
                numberRestBits = toWords % WSIZE;
            }

            /// <summary>
            /// The per-sweep entry point: it contracts once, then limits the descriptor to the
            /// contracted columns and returns the row range.
            /// </summary>
            public void GetNewPackedLineRangeDescriptorAndEdges(out int y0, out int y1, out PackedLineDescriptor descriptor, out bool[] fixedEdges)
            {
                int x0, x1;
                GetNewSweepGeometry(out x0, out x1, out y0, out y1, out fixedEdges);
                packedLineDescriptor.SetLeftAndRightMargin(x0, x1);
                descriptor = packedLineDescriptor;
            }

            public void MakeLookaheadPackedLineRangeDescriptorAndEdges(int lookahead, out int y0, out int y1, out PackedLineDescriptor descriptor, out bool[] fixedEdges)
            {
                int x0, x1;
                MakeLookaheadSweepGeometry(lookahead, out x0, out x1, out y0, out y1, out fixedEdges);
                packedLineDescriptor.SetLeftAndRightMargin(x0, x1);
                descriptor = packedLineDescriptor;
            }

            /// <summary>
            /// Sets the moving bounds to the tile's own pixels and drops the border. Width 100 with
            /// border 8 gives columns 8..107, so UnpackImage writes destination rows starting at 0.
            /// </summary>
            public void SetPackedGeometryForTarget()
            {
                x0m = bordersize;
                x1m = bordersize + width - 1;
                y0m = bordersize;
                y1m = bordersize + height - 1;
                packedLineDescriptor.SetLeftAndRightMargin(x0m, x1m);
            }

            /// <summary>
            /// Reads the moving bounds as they stand, without contracting, so it can be called
            /// repeatedly without changing the geometry.
            /// </summary>
            public void GetPackedLineRangeDescriptor(out int y0, out int y1, out PackedLineDescriptor descriptor)
            {
                y0 = y0m;
                y1 = y1m;
                descriptor = packedLineDescriptor;
            }

            /// <summary>
            /// Copies the bounds and gives the edge flags their own array; the packed line
            /// descriptor is not copied.
            /// </summary>
            public WorkArea2dGeometry CloneForGray()
            {
                var clone = new WorkArea2dGeometry();

                clone.width = width;
                clone.height = height;
                clone.bordersize = bordersize;
                clone.x0 = x0;
                clone.x1 = x1;
                clone.y0 = y0;
                clone.y1 = y1;
                clone.x0m = x0m;
                clone.x1m = x1m;
                clone.y0m = y0m;
                clone.y1m = y1m;
                clone.fixedEdges = fixedEdges.Clone() as bool[];

                return clone;
            }

            /// <summary>
            /// Returns a copy whose moving bounds are already shrunk by numberOfIterations sweeps,
            /// leaving this instance untouched. The out values are discarded because only the
            /// clone's changed state is needed.
            /// </summary>
            public WorkArea2dGeometry LookaheadIterations(int numberOfIterations)
            {
                var clone = new WorkArea2dGeometry();
                clone.width = width;
                clone.height = height;
                clone.bordersize = bordersize;
                clone.x0 = x0;
                clone.x1 = x1;
                // this. is required because the locals y0, y1 and fixedEdges declared further down
                // are in scope for the whole method body.
                clone.y0 = this.y0;
                clone.y1 = this.y1;
                clone.x0m = x0m;
                clone.x1m = x1m;
                clone.y0m = y0m;
                clone.y1m = y1m;
                clone.fixedEdges = this.fixedEdges.Clone() as bool[];
                // A fresh descriptor of the same pixel length, so setting the clone's margins does
                // not change this instance's descriptor.
                clone.packedLineDescriptor = new PackedLineDescriptor(packedLineDescriptor.PixelLength);

                int y0, y1;
                PackedLineDescriptor descriptor;
                bool[] fixedEdges;
                clone.MakeLookaheadPackedLineRangeDescriptorAndEdges(numberOfIterations, out y0, out y1, out descriptor, out fixedEdges);
                return clone;
            }

            /// <summary>
            /// Sets the starting bounds: a fixed side starts at the image edge inside the border,
            /// and a side with neighbour data starts at the outer edge of the border. With width
            /// 100 and border 8, fixed left and open right give x0 = 8 and x1 = 115.
            /// </summary>
            private void WorkArea2dGeometrySetup(int width, int height, int bordersize, bool[] fixedEdges)
            {
                this.width = width;
                this.height = height;
                this.bordersize = bordersize;
                this.fixedEdges = fixedEdges;
                x0 = this.fixedEdges[2] ? this.bordersize : 0;
                x1 = this.fixedEdges[0] ? this.bordersize + this.width - 1 : this.bordersize + this.width + this.bordersize - 1;
                y0 = this.fixedEdges[1] ? this.bordersize : 0;
                y1 = this.fixedEdges[3] ? this.bordersize + this.height - 1 : this.bordersize + this.height + this.bordersize - 1;
                Reset();
                packedLineDescriptor = new PackedLineDescriptor(this.width + 2 * this.bordersize);
            }

            /// <summary>
            /// Moves each non-fixed bound inward by decrement, so the border width limits how many
            /// sweeps a tile can take before its own pixels fall outside the area.
            /// </summary>
            private void ContractSweepArea(int decrement)
            {
                if (!fixedEdges[2])
                {
                    x0m += decrement;
                }
                if (!fixedEdges[0])
                {
                    x1m -= decrement;
                }
                if (!fixedEdges[1])
                {
                    y0m += decrement;
                }
                if (!fixedEdges[3])
                {
                    y1m -= decrement;
                }
            }
        }
    }
}
