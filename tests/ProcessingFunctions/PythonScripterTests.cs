/*
 * Tests two script paths: the static text substitution that writes an edited assignment back into
 * script text, and a tile-analysis script run through an internal analyzer function reached by
 * reflection, whose collected regions are then read. The second test writes the script file, sets
 * the feature manager's processing list and fills an 8 x 8 image before Execute, and deletes the
 * file before reading the results.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using CyriTix;
using Xunit;
using Zenlelio.Micro.Analyzing;
using Zenlelio.Micro.Analyzing.Regions;
using Zenlelio.Micro.Analyzing.Script;

namespace Tests.ProcessingFunctions
{
    /// <summary>
    /// The measure feedback editor writes a changed assignment back into the script text with
    /// PythonScripter.SubstituteText.
    /// </summary>
    public class PythonScripterTests
    {
        [Fact]
        public void SubstitutingTheLastLineReplacesOnlyThatLine()
        {
            // The offset 6 is where "b = 2" begins in "a = 1\nb = 2": five characters of the first
            // line plus the newline.
            string text = PythonScripter.SubstituteText("a = 1\nb = 2", "b = 3", 0, 6);

            // Only the second line changes; the first line and the newline before it stay as they
            // were.
            Assert.Equal("a = 1\nb = 3", text);
        }

        [Fact]
        public void RegionsThatTheTileScriptReturnsAreCollected()
        {
            // AnalyzerScript (internal) runs the script's AnalyzeTile on each tile; MeasureFeedback
            // runs it with no output image.
            string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".py");
            // The hidden part defines AnalyzeTile, which adds one region named 'found'; the marker
            // line closes the hidden part and leaves the public part empty.
            File.WriteAllText(file, "def AnalyzeTile(ap):\r\n    ap.RegionsCollection.Add('found')\r\n## public section\r\n");
            FeatureManager.Instance.ProcList = new PythonScripterItems();
            var document = new ImageDocument();
            document.Initialize(PixelType.Gray8, 8, 8);
            // Zeros all 64 bytes of the 8 x 8 Gray8 block through its raw data pointer.
            Marshal.Copy(new byte[64], 0, document.SubBlocks[0].BeginImageDataAccess().GetPtr(), 64);
            // The analyzer type is internal, so it is looked up by name in the assembly of
            // PythonScripterItems and created through its non-public constructor.
            Type type = typeof(PythonScripterItems).Assembly.GetType("Zenlelio.Micro.Analyzing.Processing.AnalyzerScript", true);
            object function = Activator.CreateInstance(type, true);
            type.GetProperty("Input").SetValue(function, document);
            type.GetProperty("FileName").SetValue(function, file);
            type.GetMethod("Execute", Type.EmptyTypes).Invoke(function, null);
            File.Delete(file);

            var regions = (Regions2dCollection)type.GetProperty("RegionsCollection").GetValue(function);
            // Assert.Single fails unless exactly one region was collected.
            Assert.Equal("found", Assert.Single(regions).Name);
        }
    }
}
