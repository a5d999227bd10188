/*
 * Checks that a frozen emitter's provider list rejects additions with InvalidOperationException,
 * even while the list is still empty.
 */
using System;
using Purl.Net.Exeml;
using Xunit;

namespace Tests.Core005
{
    public class EmitterTests
    {
        [Fact]
        public void AFrozenEmitterRefusesProvidersToAnEmptyList()
        {
            var emitter = new Emitter("fluorescent protein");
            Assert.Empty(emitter.Providers);
            emitter.Freeze();

            Assert.Throws<InvalidOperationException>(() => emitter.Providers.Add("Lab"));
        }
    }
}
