/*
 * Collects 2D processing items from producers and groups them on a single consumer loop until a
 * group holds one complete scan, then hands that group to a callback. Producers call
 * AddProcessingItem, and one task runs ConsumeItems. The loop ends when CompleteAdding has been
 * called and the queue is drained, or when the token is cancelled. Items are bucketed by the outer
 * dimensions, meaning all dimensions except the inner ones. A bucket is complete once it holds as
 * many items as the expected bounds span in the inner dimensions other than X and Y.
 */
namespace Zenlelio.Micro.Acquisition.Processing
{
    using Diagnostics;
    using System;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading;

    using CyriTix;
    using Zenlelio.Micro.Reflection;

    internal sealed class GroupByBounds : IGroupProcessingItems
    {
        private static readonly ILog2 defaultLogger = Log4NetWrapper.GetLogger(typeof(GroupByBounds));

        private readonly int expectedBlockCount;
        private readonly ImageDimension[] innerDimensions;
        private readonly BlockingCollection<IProcessingItem> inputQueue;

        private readonly ILog2 logger;

        public GroupByBounds(ILog2 logger, SubsetBounds expectedRange, ImageDimension[] innerDimensions)
        {
            if (expectedRange == null)
            {
                throw new ArgumentNullException("expectedRange");
            }

            if (innerDimensions == null)
            {
                throw new ArgumentNullException("innerDimensions");
            }

            // A null logger falls back to the class default.
            this.logger = logger ?? defaultLogger;
            this.innerDimensions = innerDimensions;
            this.expectedBlockCount = this.CalculateExpectedBlockCount(expectedRange);
            this.inputQueue = new BlockingCollection<IProcessingItem>();
        }

        public void AddProcessingItem(IProcessingItem item)
        {
            // Two-dimensional items already cover X and Y, which is why
            // CalculateExpectedBlockCount leaves those out.
            if (item.Bounds.Dimensionality > 2)
            {
                var parameterName = "item";
                throw new ArgumentException("This filter accepts only 2D processing items.", parameterName);
            }
            
            // Throws once CompleteAdding has been called, as BlockingCollection does.
            this.inputQueue.Add(item);
        }

        public void ConsumeItems(CancellationToken token, Action<IProcessingItem[], CancellationToken> consumeImage)
        {
            try
            {
                var collector = new ProcessingItemCollector(this.GetOuterDimensions());
                // Blocks until an item arrives. The loop ends normally after CompleteAdding once
                // the queue is empty, and throws OperationCanceledException on cancellation.
                foreach (var item in this.inputQueue.GetConsumingEnumerable(token))
                {
                    var bucket = collector.AddItem(item);
                    if (this.IsComplete(bucket))
                    {
                        // The callback runs synchronously on this thread, so a slow callback holds
                        // up grouping.
                        consumeImage(bucket.ToArray(), token);
                        // Removed after dispatch so that a later item at the same outer position
                        // starts a new group.
                        collector.RemoveBucket(bucket);
                    }
                }
            }
            catch (OperationCanceledException)
            {
                // Buckets that are still incomplete are never passed on, whether the loop ends
                // here or normally.
                this.logger.DebugFormat("Consumer stopped.");
            }
            finally
            {
                this.logger.DebugFormat("Returning from ConsumeItems.");
            }
        }

        public void CompleteAdding()
        {
            this.inputQueue.CompleteAdding();
        }

        public void Dispose()
        {
            this.inputQueue.Dispose();
        }

        private int CalculateExpectedBlockCount(SubsetBounds expectedRange)
        {
            if (expectedRange == null)
            {
                throw new InvalidOperationException("No expected range.");
            }

            // X and Y are excluded because each item already spans them.
            var dimensions = this.GetInnerDimensions().Except(new[] { ImageDimension.X, ImageDimension.Y });
            var result = 1;
            // Example: inner dimensions C and Z with sizes 2 and 5 give 10. If no dimension is
            // valid, the result stays 1, so every single item completes a group.
            foreach (var d in dimensions.Where(expectedRange.GetValid))
            {
                // checked makes an overflowing product throw OverflowException from the
                // constructor.
                result = checked(result * expectedRange.GetSize(d));
            }

            return result;
        }

        [NotNull]
        private IEnumerable<ImageDimension> GetInnerDimensions()
        {
            return this.innerDimensions;
        }

        [NotNull]
        private ImageDimension[] GetOuterDimensions()
        {
            var innerDimensions = this.GetInnerDimensions();
            // Every dimension except Unspecified and the inner ones.
            var result = Enum.GetValues(typeof(ImageDimension))
                             .Cast<ImageDimension>()
                             .Where(d => d != ImageDimension.None)
                             .Except(innerDimensions)
                             .ToArray();
            return result;
        }

        private bool IsComplete(ICollection<IProcessingItem> bucket)
        {
            // Uses greater than or equal, so a bucket that goes past the expected count still
            // counts as complete.
            return bucket.Count >= this.expectedBlockCount;
        }
    }
}
