/*
 * Checks that clearing a data set from an exeml collection detaches it, so a later change to its
 * emitter raises no Changed event on the collection.
 */
using Purl.Net.Exeml;
using Xunit;

namespace Tests.Core005
{
    public class FreezableKeyedCollectionTests
    {
        [Fact]
        public void ADataSetClearedFromTheCollectionNoLongerChangesIt()
        {
            var collection = new ExemlCollection();
            var dataSet = new ExemlDataSet();
            collection.Add(dataSet);
            collection.Clear();
            int changes = 0;
            collection.Changed += (s, e) => changes++;

            dataSet.Emitter.AddName("EGFP");

            Assert.Equal(0, changes);
        }
    }
}
