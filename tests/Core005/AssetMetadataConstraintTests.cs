using Xunit;
using Zenlelio.Micro.Document;

namespace Tests.Core005
{
    /// <summary>
    /// A constraint string whose pattern is no regular expression is refused like other bad input.
    /// </summary>
    public class AssetMetadataConstraintTests
    {
        [Fact]
        public void TryParseOfAnInvalidPatternGivesNull()
        {
            Assert.Null(AssetMetadataConstraint.TryParse("Status≛(Open"));
        }
    }
}
