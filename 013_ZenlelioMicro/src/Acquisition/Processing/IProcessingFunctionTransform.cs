/*
 * A transform step that maps an array of processing items to a new array, taking a cancellation
 * token.
 */
using System.Threading;

namespace Zenlelio.Micro.Acquisition.Processing
{
    internal interface IProcessingFunctionTransform
    {
        IProcessingItem[] Process(IProcessingItem[] image, CancellationToken token);
    }
}
