using Xunit;
using Zenlelio.Micro.Processing.DataStructures;

namespace Tests.Processing
{
    /// <summary>
    /// KDTree (tile neighbours in stitching): a deleted key is gone for every query.
    /// </summary>
    public class KDTreeTests
    {
        [Fact]
        public void RangeLeavesOutADeletedKey()
        {
            var tree = new KDTree<string>(2);
            tree.Insert(new[] { 1.0, 1.0 }, "a");
            tree.Insert(new[] { 2.0, 2.0 }, "b");
            tree.Delete(new[] { 1.0, 1.0 });

            Assert.Equal(new[] { "b" }, tree.Range(new[] { 0.0, 0.0 }, new[] { 3.0, 3.0 }));
        }
    }
}
