using CyriTix.View;
using Xunit;

namespace Tests.Core005
{
    public class LookupTableTests
    {
        [Fact]
        public void AGreyTableEndsAtFullIntensity()
        {
            var table = new LookupTable();
            table.InitializeGrey(256);

            Assert.Equal(0, table.GetRed(0));
            Assert.Equal(short.MaxValue, table.GetRed(255));
        }
    }
}
