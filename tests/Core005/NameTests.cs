/*
 * Deserializes a minimal collection whose one dataset names its emitter without a type attribute,
 * and checks that this name loads with its text and the type "trivial".
 */
using Purl.Net.Exeml;
using Xunit;

namespace Tests.Core005
{
    public class NameTests
    {
        [Fact]
        public void ANameWithoutTypeLoadsAsTrivialName()
        {
            var collection = ExemlCollection.Deserialize(
                "<exeml xmlns='http://purl.org/NET/exeml/1.0' version='1.0'><metadata xmlns:dc='http://purl.org/dc/elements/1.1/'>" +
                "<dc:title>Dyes</dc:title><dc:identifier>urn:uuid:0f8fad5b-d9cb-469f-a165-70867728950e</dc:identifier>" +
                "<dc:date>2020-01-01T00:00:00Z</dc:date><dc:creator>Lab</dc:creator></metadata>" +
                "<dataset id='EGFP'><emitter class='fluorescent protein'><names><name>EGFP</name></names></emitter><spectra/></dataset></exeml>", false);

            // Assert.Single also fails if loading drops the name or adds a second one.
            var name = Assert.Single(collection["EGFP"].Emitter.Names);
            Assert.Equal("EGFP", name.Value);
            Assert.Equal("trivial", name.NameType);
        }
    }
}
