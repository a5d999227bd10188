/*
 * Loads a one-dataset exeml document through ExemlCollection and checks its values, its derived
 * emission color, freezing and cloning, and change notification. AssertEgfp holds the expected
 * values. The load test runs it on the parsed document and again on the document parsed back from
 * the collection's own XML output.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml;
using Purl.Net.Exeml;
using Xunit;

namespace Tests.Core005
{
    /// <summary>
    /// Dye spectra (exeml documents) load, write back and freeze as the dye database uses them.
    /// </summary>
    public class ExemlTests
    {
        /// <summary>
        /// One EGFP dataset with an emitter class, name and formula, an emission spectrum given as
        /// a range with three luminescence values, and an extinction spectrum with explicit
        /// wavelengths and absorbances; it has no excitation and no extinction experiment.
        /// </summary>
        private const string Document =
            "<exeml xmlns='http://purl.org/NET/exeml/1.0' xmlns:xlink='http://www.w3.org/1999/xlink' version='1.0'>" +
            "<metadata xmlns:dc='http://purl.org/dc/elements/1.1/'><dc:title>Dyes</dc:title>" +
            "<dc:identifier>urn:uuid:0f8fad5b-d9cb-469f-a165-70867728950e</dc:identifier><dc:date>2020-01-01T00:00:00Z</dc:date>" +
            "<dc:creator>Lab</dc:creator></metadata>" +
            "<dataset id='EGFP'><emitter class='fluorescent protein'><names><name type='trivial'>EGFP</name></names>" +
            "<formulae><formula type='text/plain'>C1238H1914N330O371S9</formula></formulae></emitter>" +
            "<spectra><emission><experiment><excitation-wavelength>488</excitation-wavelength></experiment>" +
            "<data><wavelength-range from='500' to='560'/><luminescence>0.2 1 0.3</luminescence></data></emission>" +
            "<extinction><data><wavelength>400 450 505</wavelength>" +
            "<absorbance type='molar extinction coefficient'>100 200 50</absorbance></data></extinction></spectra></dataset>" +
            "</exeml>";

        [Fact]
        public void DocumentLoadsAndWritesBackUnchanged()
        {
            var collection = ExemlCollection.Deserialize(Document, false);
            AssertEgfp(collection);

            var text = new StringWriter();
            using (var writer = XmlWriter.Create(text))
            {
                collection.WriteElement(writer);
            }

            // Parsing the written XML back makes the round trip check the values, not just that
            // writing succeeded.
            AssertEgfp(ExemlCollection.Deserialize(text.ToString(), false));
        }

        [Fact]
        public void EmissionColorOfAGreenDyeIsGreen()
        {
            var color = ExemlCollection.Deserialize(Document, false)["EGFP"].EmissionColor;

            // The emission peak is at 530, so green must be saturated at 1.0 to six decimals while
            // red and blue stay below it.
            Assert.Equal(1.0, color.Green, 6);
            Assert.True(color.Red < 1.0 && color.Blue < 1.0);
        }

        [Fact]
        public void FrozenDataSetRefusesChangesButItsCloneAccepts()
        {
            var dataSet = ExemlCollection.Deserialize(Document, false)["EGFP"];
            dataSet.Freeze();

            Assert.True(dataSet.Emission.Data.IsFrozen);
            Assert.Throws<InvalidOperationException>(() => dataSet.Emission.Data.Add(600, 0.1));
            // Freezing the data set also freezes its nested parts, the emission data and the
            // emitter.
            Assert.Throws<InvalidOperationException>(() => dataSet.Emitter.AddName("short", "GFP"));

            // The clone can be changed, and its names are separate: the frozen original still has
            // one name.
            var copy = (ExemlDataSet)dataSet.Clone();
            copy.Emitter.AddName("short", "GFP");
            Assert.Equal(2, copy.Emitter.Names.Count);
            Assert.Single(dataSet.Emitter.Names);
        }

        [Fact]
        public void ChangeInsideADataSetReachesTheCollection()
        {
            var collection = ExemlCollection.Deserialize(Document, false);
            int changes = 0;
            collection.Changed += (s, e) => changes++;

            // A change deep inside the emission data must raise Changed on the owning collection.
            collection["EGFP"].Emission.Data.Add(600, 0.1);

            Assert.True(changes > 0);
        }

        private static void AssertEgfp(ExemlCollection collection)
        {
            Assert.Equal("Dyes", collection.Metadata.Title);
            Assert.Equal(new Guid("0f8fad5b-d9cb-469f-a165-70867728950e"), collection.Metadata.Identifier);
            Assert.Equal(new[] { "Lab" }, collection.Metadata.Creator.ToArray());

            var dataSet = Assert.Single(collection);
            Assert.Equal("EGFP", dataSet.Id);
            Assert.Equal("EGFP", dataSet.DisplayName);
            Assert.Equal("fluorescent protein", dataSet.Emitter.Class);
            Assert.Equal("C1238H1914N330O371S9", dataSet.Emitter.Formulae.Single().TextContent);

            Assert.Equal(488, dataSet.EmissionExperiment.ExcitationWavelength);
            // The range 500 to 560 with three values is split into even steps of (560 - 500) / (3
            // - 1) = 30, giving 500, 530 and 560.
            Assert.Equal(new[] { 500.0, 530.0, 560.0 }, dataSet.EmissionSpectrum.Select(p => p.X).ToArray());
            // The largest luminescence value, 1, is the second one, so the maximum lies at 530.
            Assert.Equal(530, dataSet.EmissionSpectrum.Maximum.X);
            Assert.Null(dataSet.Excitation);

            Assert.Equal(new[] { 100.0, 200.0, 50.0 }, dataSet.ExtinctionSpectrum.Select(p => p.Y).ToArray());
            Assert.Null(dataSet.ExtinctionExperiment);
        }
    }
}
