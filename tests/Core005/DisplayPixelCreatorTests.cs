/*
 * Checks that DisplayPixelCreator.UpdatePixelsAsync, given a token that is already cancelled,
 * reports to its callback with true.
 */
using System.Threading;
using System.Windows;
using CyriTix;
using CyriTix.View;
using Xunit;

namespace Tests.Core005
{
    public class DisplayPixelCreatorTests
    {
        [Fact]
        public void AnUpdateCancelledBeforeItStartsReportsDone()
        {
            bool? cancelled = null;

            // new CancellationToken(true) is cancelled from the start, and the callback records
            // the flag it receives.
            DisplayPixelCreator.UpdatePixelsAsync(null, new Int32Rect(0, 0, 2, 2), new ImageDocument().CreateAccessor(),
                null, null, new CancellationToken(true), c => cancelled = c);

            Assert.True(cancelled);
        }
    }
}
