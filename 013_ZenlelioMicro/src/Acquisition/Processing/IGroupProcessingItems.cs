/*
 * Buffers added processing items and passes them as arrays, together with the cancellation token,
 * to a consumer callback; CompleteAdding marks the end of input.
 */
using System;
using System.Threading;

namespace Zenlelio.Micro.Acquisition.Processing
{
    internal interface IGroupProcessingItems
    {
        void AddProcessingItem(IProcessingItem item);
        void ConsumeItems(CancellationToken token, Action<IProcessingItem[], CancellationToken> consumeImage);
        void CompleteAdding();
    }
}
