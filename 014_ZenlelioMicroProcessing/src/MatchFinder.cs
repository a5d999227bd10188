/*
 * Splits the overlap list of the shared tile-overlap manager into chunks and runs one pairwise
 * correlation per overlap on the thread pool. Each result is written back into its Overlap as a
 * 3x4 matrix and a confidence. SetParameters must be called before ComputePairwiseDisplacements,
 * because every work item reads the border mode, comparer, padding, maximal shift and Sobel flag
 * from fields. ComputePairwiseDisplacementsChunked sets chunk boundaries from a per-overlap byte
 * estimate, a free-memory budget and the thread limit. DoChunkedComputationForLastChunk reserves
 * memory per item, queues it and blocks until every item of the chunk has signalled, and
 * cancellation is checked only between overlaps, never inside a running chunk.
 */
using Zenlelio.Micro.Diagnostics;
using CyriTix;
using CyriTix.Primitives;
using Zenlelio.Micro.Processing.Internal;
using Zenlelio.Micro.Processing.Numerics;
using Zenlelio.Micro.Processing.Primitives;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime;
using System.Runtime.ExceptionServices;
using System.Threading;
using Zenlelio.Micro.Utilities;
using Zenlelio.Micro.Processing.Ipp;

#pragma warning disable 1634, 1691

namespace Zenlelio.Micro.Processing
{
    /// <summary>
    /// This class takes a transformationTileOverlapManager and compute the overlapping matches.
    /// </summary>
    internal class MatchFinder : IMatchFinder
    {
        /// <summary>Instance of the logger for this class</summary>
        protected static readonly ILog2 log = Log4NetWrapper.GetLogger(typeof(MatchFinder));

        /// <summary>
        /// The shift of the overlapping subblocks is calculated and set within the Overlaps.
        /// </summary>
        private readonly TransformationTileOverlapManager transformationTileOverlapManager;

        /// <summary> Holds the mode for which out of bounds values should be treated.</summary>
        private BorderMode borderMode;

        /// <summary>
        /// Selects the pairwise finder: NormalizedCorrelationIpp uses the IPP finder, and any other
        /// value uses the FFT finder, with Normalized for NormalizedCorrelation and PhaseOnly
        /// otherwise.
        /// </summary>
        private StitchingComparer comparer;

        /// <summary> Holds how much percent the auto expanding should be done.</summary>
        private int paddingPercentage;

        /// <summary> Holds the maximal shift vector for the stitching calculation. </summary>
        private Vector maximalShift;

        /// <summary> Holds whether sobel should be used before computing the shifts.</summary>
        private bool doSobel;

        /// <summary> Holds the first exception of the running chunk, rethrown on the scheduling thread.</summary>
        private Exception workItemException;

        /// <summary>
        /// Constructor
        /// </summary>
        public MatchFinder(TransformationTileOverlapManager transformationTileOverlapManager)
        {
            // The manager is shared by all work items; each item writes only to the Matrix and
            // Confidence of its own overlap, and the memory-recovery path calls MakeSpace on tile
            // subblocks through it.
            this.transformationTileOverlapManager = transformationTileOverlapManager;
        }

        /// <summary>
        /// Computes the (cosine based) pairwise displacements using a chunked multithreaded algorithm.
        /// </summary>
        /// <param name="percentage">The percentage this main stitching process should receive.</param>
        public void ComputePairwiseDisplacements(float percentage, bool allowShowIndeterminateProgress,
            IFunctionExecuteSite functionExecuteSite,
            int maxThreadCount, ref double accumulatedSubfunctionProgress)
        {
            // accumulatedSubfunctionProgress is advanced once per finished chunk and keeps the
            // value of the last finished chunk if cancellation stops the loop.
            ComputePairwiseDisplacementsChunked(percentage, allowShowIndeterminateProgress, functionExecuteSite,
                maxThreadCount, ref accumulatedSubfunctionProgress);
        }

        /// <summary>
        /// This method sets the parameters for the pairwise match finders i.e. the gradient filters or sobel2d
        /// filters.
        /// </summary>
        /// <param name="borderMode">The border mode</param>
        /// <param name="comparer">Which filtering should be done before matching</param>
        /// <param name="paddingPercentage">How many percent of the image should be filled around the borders</param>
        /// <param name="maximalShift">Whats the maximum shift between images in percent</param>
        /// <param name="doSobel">Wheter should use sobel2d or gradients</param>
        public void SetParameters(BorderMode borderMode, StitchingComparer comparer, int paddingPercentage,
            Vector maximalShift, bool doSobel)
        {
            // These values are only stored here and are read by ExecutePairwiseMatchFinder when
            // each work item starts, so all items of a run see whatever was set before they began.
            this.borderMode = borderMode;
            this.comparer = comparer;
            this.paddingPercentage = paddingPercentage;
            this.maximalShift = maximalShift;
            this.doSobel = doSobel;
        }

        /// <summary>
        /// This method performs the chunked computation for all the overlaps of the current chunk
        /// in parallel using a thread pool and waiting after the scheduling until all of them have ended.
        /// Normally this computation is multithreaded, when the debugging is done it would definitly beneficial
        /// to call the functions not in a multithreaded way.
        /// </summary>
        /// <param name="doDebugging">If you would set this to true you could debug a less obfuscated version of stitching</param>
        private void DoChunkedComputationForLastChunk(IList<Overlap> overlapChunk, bool doDebugging = false)
        {
            // One state container is shared by every item of this chunk and is disposed only after
            // all of them have signalled.
            ThreadDataStates<StitchingDataState> threadStates = new ThreadDataStates<StitchingDataState>();

            // One unsignalled handle per overlap: the handle at position i is set by the work item
            // for overlapChunk[i] in its finally block, whether the computation succeeded or
            // threw, or by the scheduling loop when it gives up before starting that item.
            ManualResetEvent[] waitHandles = new ManualResetEvent[overlapChunk.Count];

            for (int i = 0; i < waitHandles.Length; i++)
            {
                waitHandles[i] = new ManualResetEvent(false);
            }

            // The loop ends when every overlap of the chunk has been started, or when a
            // reservation fails again while no other item of the chunk is running; otherwise a
            // failed reservation retries the same overlap instead of skipping it.
            bool failedWithNothingRunning = false;
            int index = 0;
            while (index <= overlapChunk.Count - 1)
            {
                try
                {
                    // For the debugging this is not multithreaded even when scheduled, so we
                    // can work on this either singlethreaded in the debugger.
                    DisplacementComputationData displacementComputationData = new DisplacementComputationData();
                    displacementComputationData.Overlap = overlapChunk[index];
                    displacementComputationData.WaitHandle = waitHandles[index];
                    displacementComputationData.NumberOfOverlaps = transformationTileOverlapManager.Overlaps.Count;
                    displacementComputationData.ThreadDataStates = threadStates;
                    var estimatedMemory = GetMemoryEstimationForThisOverlap(overlapChunk[index]);
                    // Incremented before the fail point is created, so the catch block undoes it
                    // with index-- when the reservation throws.
                    index++;
                    // Reserves the estimate in whole megabytes, at least 1; for example 41,600,000
                    // bytes gives 41,600,000/1024/1024 = 39 after integer division. The
                    // constructor throws InsufficientMemoryException if the memory cannot be
                    // granted.
                    displacementComputationData.MemoryFailPoint = new
                        MemoryFailPoint(Math.Max(1, estimatedMemory / 1024 / 1024));
                    failedWithNothingRunning = false;
                    // In debug mode the item runs on this thread and sets its own handle before
                    // returning, so the final wait returns at once for it.
                    if (doDebugging)
                    {
                        ExecutePairwiseMatchFinder(displacementComputationData);
                    }
                    else
                    {
                        // Ownership of the fail point passes to the queued item, which disposes it
                        // in its finally block.
                        ThreadPool.QueueUserWorkItem(ExecutePairwiseMatchFinder, displacementComputationData);
                    }
                }
                catch (InsufficientMemoryException)
                {
                    // Step back so the overlap whose reservation failed is tried again after
                    // memory has been freed.
                    index--;

                    bool othersRunning = false;
                    for (int j = 0; j < index; j++)
                    {
                        if (!waitHandles[j].WaitOne(0))
                        {
                            othersRunning = true;
                        }
                    }
                    if (!othersRunning && failedWithNothingRunning)
                    {
                        Interlocked.CompareExchange(ref workItemException,
                            new ImageProcessingException("MatchFinder", "Too little Memory available"), null);
                        for (int j = index; j < waitHandles.Length; j++)
                        {
                            waitHandles[j].Set();
                        }
                        break;
                    }
                    failedWithNothingRunning = !othersRunning;

                    // Collecting twice around WaitForPendingFinalizers lets objects released by
                    // finalizers be reclaimed in the second pass.
                    GC.Collect();
                    GC.WaitForPendingFinalizers();
                    GC.Collect();

                    // try to free memory by removing some currently not used images
                    foreach (Overlap overlap in transformationTileOverlapManager.Overlaps)
                    {
                        // Linear search with Equals: overlaps of this chunk keep their subblocks,
                        // and every other overlap has MakeSpace called on both of its tiles'
                        // subblocks.
                        bool found = false;
                        for (int i = 0; i <= overlapChunk.Count - 1; i++)
                        {
                            if (overlapChunk[i].Equals(overlap))
                            {
                                found = true;
                            }
                        }
                        if (!found)
                        {
                            var fixedSub = transformationTileOverlapManager.Tiles[overlap.IndexTile1].Subblock;
                            var movingSub = transformationTileOverlapManager.Tiles[overlap.IndexTile2].Subblock;
                            fixedSub.MakeSpace();
                            movingSub.MakeSpace();
                        }
                    }

                    log.Debug("Stitching: Insufficient Memory Exception, waiting with thread start");
                    // Gives running items time to finish and dispose their fail points before the
                    // same reservation is tried again.
                    Thread.Sleep(500);
                }
            }

            // Blocks until every item of the chunk has set its handle, so the whole chunk's
            // results are written before the caller continues.
            waitHandles.WaitAll();

            foreach (ManualResetEvent waitHandle in waitHandles)
            {
                waitHandle.Close();
            }

            threadStates.Dispose();

            Exception pending = Interlocked.Exchange(ref workItemException, null);
            if (pending != null)
            {
                ExceptionDispatchInfo.Capture(pending).Throw();
            }
        }

        /// <summary>
        /// Helper function for estimate how much memory this overlap computation will need.
        /// This needs a lot of improvement for better estimations. Use for example performance tools
        /// to measure it in standalone mode.
        /// </summary>
        private static int GetMemoryEstimationForThisOverlap(Overlap overlap)
        {
            // Bytes for the fixed overlap area only; the moving bounds do not enter the estimate.
            // For example, a 1000 x 800 overlap gives 1000*800*13*4 = 41,600,000 bytes.
            long estimate = (long)overlap.FixedBounds.SizeX *
                   overlap.FixedBounds.SizeY *
                   13 * // 8 (positions)  + 2 (1 Byte each) + 1 * 3 (third varination in borders)
                   4; // sizeOf(int)
            return (int)Math.Min(int.MaxValue, estimate);
        }

        /// <summary>
        /// This method executes the Match Finder for the specified overlap within a thread.
        /// </summary>
        /// <param name="obj">Contains image subblock pairs and synchronization parameters
        /// - Parameter should be of type DisplacementComputationData</param>
        private void ExecutePairwiseMatchFinder(object obj)
        {
            // Any argument that is not DisplacementComputationData is ignored; in that case no
            // handle is set and no fail point is disposed.
            var data = obj as DisplacementComputationData;
            if (data != null)
            {
                try
                {
                    try
                    {
                        Overlap overlap = data.Overlap;
                        if (overlap != null)
                        {
                            PairwiseMatchFinder pairwiseMatchFinder = null;

                            // Both branches follow the same order: construct the finder on the two
                            // tiles' subblocks, call SetParameters with the overlap's fixed and
                            // moving bounds, then call ComputeTransformationMatrix before the
                            // results are read below.
                            if (comparer == StitchingComparer.NormalizedCorrelationIpp)
                            {
                                Stopwatch stopwatch = new Stopwatch();
                                stopwatch.Start();

                                pairwiseMatchFinder =
                                    new CorrelationIppPairwiseMatchFinder(
                                        transformationTileOverlapManager.Tiles[overlap.IndexTile1].Subblock,
                                        transformationTileOverlapManager.Tiles[overlap.IndexTile2].Subblock);

                                pairwiseMatchFinder.SetParameters(borderMode, FftCorrelationNormalization.Normalized,
                                    paddingPercentage, maximalShift, overlap.FixedBounds, overlap.MovingBounds,
                                    doSobel);

                                pairwiseMatchFinder.ComputeTransformationMatrix();
                                stopwatch.Stop();
                            }
                            else
                            {
                                Stopwatch cfwatch = new Stopwatch();
                                cfwatch.Start();

                                // PhaseOnly is the default, so every comparer value other than the
                                // two normalized ones uses phase-only FFT correlation.
                                FftCorrelationNormalization normalization = FftCorrelationNormalization.PhaseOnly;
                                if (comparer == StitchingComparer.NormalizedCorrelation)
                                {
                                    normalization = FftCorrelationNormalization.Normalized;
                                }

                                pairwiseMatchFinder =
                                    new CorrelationFftPairwiseMatchFinder(
                                        transformationTileOverlapManager.Tiles[overlap.IndexTile1].Subblock,
                                        transformationTileOverlapManager.Tiles[overlap.IndexTile2].Subblock);

                                pairwiseMatchFinder.SetParameters(borderMode, normalization, paddingPercentage,
                                    maximalShift, overlap.FixedBounds, overlap.MovingBounds, doSobel);

                                pairwiseMatchFinder.ComputeTransformationMatrix();
                                cfwatch.Stop();
                            }

                            // Copies the twelve entries of the finder's 3x4 result into a new
                            // matrix created for the overlap.
                            overlap.Matrix = new Matrix(3, 4);
                            overlap.Matrix[0, 0] = pairwiseMatchFinder.GetTransformationMatrix()[0, 0];
                            overlap.Matrix[0, 1] = pairwiseMatchFinder.GetTransformationMatrix()[0, 1];
                            overlap.Matrix[0, 2] = pairwiseMatchFinder.GetTransformationMatrix()[0, 2];
                            overlap.Matrix[0, 3] = pairwiseMatchFinder.GetTransformationMatrix()[0, 3];
                            overlap.Matrix[1, 0] = pairwiseMatchFinder.GetTransformationMatrix()[1, 0];
                            overlap.Matrix[1, 1] = pairwiseMatchFinder.GetTransformationMatrix()[1, 1];
                            overlap.Matrix[1, 2] = pairwiseMatchFinder.GetTransformationMatrix()[1, 2];
                            overlap.Matrix[1, 3] = pairwiseMatchFinder.GetTransformationMatrix()[1, 3];
                            overlap.Matrix[2, 0] = pairwiseMatchFinder.GetTransformationMatrix()[2, 0];
                            overlap.Matrix[2, 1] = pairwiseMatchFinder.GetTransformationMatrix()[2, 1];
                            overlap.Matrix[2, 2] = pairwiseMatchFinder.GetTransformationMatrix()[2, 2];
                            overlap.Matrix[2, 3] = pairwiseMatchFinder.GetTransformationMatrix()[2, 3];

                            // Only this overlap's Matrix and Confidence are written, so the items
                            // of one chunk never write the same fields.
                            overlap.Confidence = pairwiseMatchFinder.GetConfidence();
                        }
                    }
                    catch (OutOfMemoryException)
                    {
                        // Only OutOfMemoryException is translated; other exceptions reach the
                        // catch below unchanged, and the finally block runs in every case.
                        throw new ImageProcessingException("MatchFinder", "Too little Memory available");
                    }
                }
                catch (Exception ex)
                {
                    // Kept for the scheduling thread, which rethrows it after the chunk's wait.
                    Interlocked.CompareExchange(ref workItemException, ex, null);
                }
                finally
                {
                    // Signalled in finally so that DoChunkedComputationForLastChunk never waits
                    // forever on an item that threw.
                    if (data.WaitHandle != null)
                    {
                        data.WaitHandle.Set();
                    }

                    // Releases the reservation made before the item was queued, so later
                    // reservations in the scheduling loop can succeed.
                    if (data.MemoryFailPoint != null)
                    {
                        data.MemoryFailPoint.Dispose();
                    }
                }
            }
        }

        /// <summary>
        /// Byte budget compared against the chunk's summed estimate; it is read again for every
        /// overlap, so the limit follows the current free memory. For example, 10 GB available
        /// gives an 8 GB budget.
        /// </summary>
        private static double GetAvailableMemory()
        {
            double availableMemory = MemoryInfo.CurrentAvailablePhysicalOrVirtualMemory;

            // The current thread gets 80% of the memory, atleast approximately.
            availableMemory = 0.8 * availableMemory;

            return availableMemory;
        }

        /// <summary>
        /// Computes the (cosine based) pairwise displacements using a chunked multithreaded algorithm.
        /// </summary>
        private void ComputePairwiseDisplacementsChunked(float percentage, bool allowShowingIndeterminateProgress,
            IFunctionExecuteSite iFunctionExecuteSite, int maxThreadCount, ref double accumulatedSubfunctionProgress)
        {
            // Overlaps collected since the last chunk ran; the list is cleared after each run and
            // reused.
            IList<Overlap> overlapChunk = new List<Overlap>();
            // Sum in bytes of the estimates of the collected overlaps, reset to 0 when a chunk
            // runs from the first branch.
            long estimatedMemory = 0;
            // Number of overlaps whose chunk has finished; the progress text shows this value, so
            // the text does not change while a chunk is being collected.
            float alreadyComputed = 0;
            int totalOverlaps = transformationTileOverlapManager.Overlaps.Count;

            string progressStringFormat = Localizer.Instance.GetString("Stitching_CalculateOverlapsProgressFormat",
                "Calculating overlaps ({0:F0}/{1})");

            // Each overlap takes exactly one of three branches: run the chunk now because the
            // memory or thread limit is reached, run it because this is the last overlap, or just
            // collect it.
            foreach (Overlap overlap in transformationTileOverlapManager.Overlaps)
            {
                // Checked once per overlap; returning here drops the collected overlaps that have
                // not yet run, and their Matrix and Confidence stay untouched.
                if (iFunctionExecuteSite.CancellationPending)
                {
                    return;
                }

                iFunctionExecuteSite.SetProgress(accumulatedSubfunctionProgress, 100.0,
                    string.Format(progressStringFormat, alreadyComputed, totalOverlaps));

                double availableMemory = GetAvailableMemory();
                estimatedMemory += GetMemoryEstimationForThisOverlap(overlap);
                // The current overlap is added before the chunk runs, so a chunk can hold
                // maxThreadCount + 1 overlaps. For example, with maxThreadCount 4, overlaps one to
                // four are collected and the fifth triggers a run of five.
                if (estimatedMemory >= availableMemory || overlapChunk.Count >= maxThreadCount)
                {
                    overlapChunk.Add(overlap);
                    log.Debug("Stitching: next chunk will need " + estimatedMemory + " of memory.");
                    estimatedMemory = 0;
                    // The new progress is computed from this saved value, so the NaN set below
                    // never enters the sum.
                    double currentpercentage = accumulatedSubfunctionProgress;
                    // Only when the whole overlap list fits into this single first chunk does the
                    // ref value hold NaN while that chunk runs; it is replaced by the computed
                    // value afterwards.
                    if (allowShowingIndeterminateProgress && alreadyComputed == 0 &&
                        alreadyComputed + overlapChunk.Count == transformationTileOverlapManager.Overlaps.Count)
                    {
                        accumulatedSubfunctionProgress = Double.NaN;
                    }
                    DoChunkedComputationForLastChunk(overlapChunk);
                    alreadyComputed += overlapChunk.Count;
                    // Adds this chunk's share of percentage; for example, 5 of 20 overlaps with
                    // percentage 0.5 adds 100 * 5 / 20 * 0.5 = 12.5.
                    accumulatedSubfunctionProgress = currentpercentage + 100f * overlapChunk.Count /
                                                     transformationTileOverlapManager.Overlaps.Count * percentage;
                    overlapChunk.Clear();
                    log.Info("Stitching: next chunk done, total done " + alreadyComputed + "/" +
                             transformationTileOverlapManager.Overlaps.Count + " = " +
                             100f * alreadyComputed / transformationTileOverlapManager.Overlaps.Count + " out of " +
                             percentage + " in percent");
                }
                else if (alreadyComputed + overlapChunk.Count + 1 == transformationTileOverlapManager.Overlaps.Count)
                {
                    // Reached when the current overlap is the last one not yet run: it is added
                    // and the remaining chunk runs even though neither limit was hit.
                    overlapChunk.Add(overlap);
                    log.Debug("Stitching: next chunk will need " + estimatedMemory + " of memory.");
                    double currentpercentage = accumulatedSubfunctionProgress;
                    if (allowShowingIndeterminateProgress && alreadyComputed == 0 &&
                        alreadyComputed + overlapChunk.Count == transformationTileOverlapManager.Overlaps.Count)
                    {
                        accumulatedSubfunctionProgress = Double.NaN;
                    }
                    DoChunkedComputationForLastChunk(overlapChunk);
                    alreadyComputed += overlapChunk.Count;
                    accumulatedSubfunctionProgress = currentpercentage + 100f * overlapChunk.Count /
                                                     transformationTileOverlapManager.Overlaps.Count * percentage;
                    overlapChunk.Clear();
                    log.Info("Stitching: last chunk done, total done " + alreadyComputed + "/" +
                             transformationTileOverlapManager.Overlaps.Count + " = " +
                             100f * alreadyComputed / transformationTileOverlapManager.Overlaps.Count + " out of " +
                             percentage + " in ercent");
                    // The last overlap has been handled, so the loop ends here.
                    break;
                }
                else
                {
                    // Neither limit is reached and more overlaps follow, so the overlap waits in
                    // the chunk with its estimate already counted in estimatedMemory.
                    overlapChunk.Add(overlap);
                }
            }
        }
    }
}
