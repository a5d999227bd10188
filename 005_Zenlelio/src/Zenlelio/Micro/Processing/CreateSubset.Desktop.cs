/*
 * Copies the blocks selected by a subset into the output document, overlapping reading, copying
 * and memory release. A producer task opens each block's data and feeds it into a bounded queue.
 * PLINQ workers copy the blocks from that queue. If the image looks too large for physical memory,
 * each worker passes its source and result blocks to a second task that frees them.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using CyriTix;
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.Processing
{
    /// <summary>
    /// Creates a copy of a part of an image
    /// </summary>
    [Function("CreateSubsetKeepStructure", "Creates a subset of an image")]
    [ImageProcessing(1, 1, AffectedImageParts.ImageBounds, CanProcessMultiBlockImages = true, SupportedImageTypes = SupportedImageTypes.ImageDocument, CanProcessInPlace = false)]
    public sealed class CreateSubset : CreateSubsetBase
    {
        protected override void CopyCore(IEnumerable<ImageSubBlock> blocks, SubsetInfo subsetInfo, ImageDocument outputImageDocument)
        {
            bool finishedProcessing = false;
            // Capacity MaxThreadCount makes the producer block once that many opened blocks are
            // waiting. This limits how much block data is open ahead of the copy workers.
            using (var subblocksToProcess = new BlockingCollection<ImageSubBlock>(MaxThreadCount))
            using (var enumerationTask = Task.Factory.StartNew(() =>
                {
                    try
                    {
                        foreach (ImageSubBlock block in blocks)
                        {
                            if (CancellationPending) break;
                            block.BeginImageDataAccess();
                            subblocksToProcess.Add(block);
                        }
                    }
                    finally
                    {
                        // Done in finally so the parallel consumer's enumeration ends even when
                        // the loop breaks on cancellation or throws. Without it, ForAll would wait
                        // forever.
                        subblocksToProcess.CompleteAdding();
                    }
                }))
            using (var subblocksToFree = new BlockingCollection<ImageSubBlock>(MaxThreadCount))
            using (var memoryManagementTask = Task.Factory.StartNew(() =>
                {
                    foreach (ImageSubBlock block in subblocksToFree.GetConsumingEnumerable())
                    {
                        // finishedProcessing is set only after ForAll returns, so blocks still
                        // queued at that point may be left without MakeSpace.
                        if (finishedProcessing) break;
                        // After cancellation the loop keeps draining the queue without freeing
                        // anything, so producers calling Add are not blocked.
                        if (CancellationPending) continue;
                        block.MakeSpace(2);
                    }
                }))
            {
                // Source plus copy are estimated at twice the input. For example, blocks totalling
                // 6 GB give 12 GB, which exceeds 8 GB of physical memory and enables low-memory
                // mode.
                double totalImageSizeBytes = blocks.Sum(block => block.TotalMemorySize) * 2.0;
                bool isInLowMemoryMode = totalImageSizeBytes > new MemoryInfo().TotalPhysicalMemory;

                subblocksToProcess
                    .GetConsumingEnumerable()
                    .AsParallel()
                    .WithDegreeOfParallelism(MaxThreadCount)
                    .ForAll((subblock) =>
                    {
                        if (CancellationPending)
                        {
                            return;
                        }

                        ImageSubBlock outputBlock = Copy(subblock, subsetInfo, outputImageDocument);
                        if (isInLowMemoryMode)
                        {
                            subblocksToFree.Add(subblock);
                            subblocksToFree.Add(outputBlock);
                        }
                    });

                // finish everything
                subblocksToFree.CompleteAdding();
                // The free queue is completed first so the memory task's consuming loop can end,
                // and only then are both tasks awaited.
                finishedProcessing = true;
                Task.WaitAll(enumerationTask, memoryManagementTask);
            }
        }
    }
}
