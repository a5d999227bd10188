using System.Linq;
using Xunit;
using Zenlelio.Micro.Diagnostics;

namespace Tests.Core005
{
    /// <summary>
    /// The local event log keeps at most Capacity entries, dropping the oldest.
    /// </summary>
    public class LocalEventLogTests
    {
        [Fact]
        public void ALoweredCapacityTrimsTheLogOnTheNextAdd()
        {
            var log = LocalEventLog.CreateNew();
            for (int i = 0; i < 5; i++)
            {
                log.Add(LocalEventType.Info, "entry " + i, null, null, false);
            }

            log.Capacity = 2;
            log.Add(LocalEventType.Info, "last", null, null, false);

            Assert.Equal(new[] { "entry 4", "last" }, log.Items.Select(e => e.Text).ToArray());
        }
    }
}
