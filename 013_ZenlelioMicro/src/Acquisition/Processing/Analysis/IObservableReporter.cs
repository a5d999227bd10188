/*
 * Reports an analyzer result onward, taking a cancellation token for the call.
 */
using System.Threading;

namespace Zenlelio.Micro.Acquisition.Processing.Analysis
{
    internal interface IObservableReporter
    {
        void ReportResults(IAnalyzerResult result, CancellationToken token);
    }
}
