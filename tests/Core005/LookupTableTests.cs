/*
 * Checks that a grey lookup table of 256 entries runs from 0 to short.MaxValue in red, and that a
 * name search in a collection skips an unnamed table and returns null.
 */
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

        [Fact]
        public void FindPassesOverATableWithoutAName()
        {
            var grey = new LookupTable();
            grey.InitializeGrey(256);
            var tables = new LookupTableCollection { grey };

            Assert.Null(tables.Find("Fire"));
        }
    }
}
