using System;
using System.Threading;
using Xunit;
using Zenlelio.Micro.Processing.Components;

namespace Tests.Processing
{
    /// <summary>
    /// CancellationAdapter (histogram equalization): a cancel wait handle seen as a cancellation token.
    /// </summary>
    public class CancellationAdapterTests
    {
        [Fact]
        public void DisposingWithoutCloseEndsTheMonitorAndCancelsTheToken()
        {
            using (var cancelHandle = new ManualResetEvent(false))
            {
                var adapter = new CancellationAdapter(cancelHandle);
                var token = adapter.Token;

                ((IDisposable)adapter).Dispose();

                Assert.True(token.IsCancellationRequested);
            }
        }
    }
}
