/*
 * Analyses a set of processing items and returns a result, taking a cancellation token.
 */
using System.Threading;

namespace Zenlelio.Micro.Acquisition.Processing.Analysis
{
    internal interface IAnalyzer
    {
        IAnalyzerResult Process(IProcessingItem[] items, CancellationToken token);
    }
}
