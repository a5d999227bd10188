/*
 * Checks that normalizing a feedback script turns the dotted region reference ROIS.Physiology into
 * ROIS_Physiology, while a list of eleven quoted strings in the same script comes back character
 * for character.
 */
using System.Linq;
using Xunit;
using Zenlelio.Micro.Acquisition.Processing.Analysis;
using Zenlelio.Micro.Graphics;

namespace Tests.Acquisition
{
    /// <summary>
    /// Feedback scripts get their region names normalized before they run; the quoted strings in
    /// them come back as they were written.
    /// </summary>
    public class AnalysisObservableNameTests
    {
        [Fact]
        public void AScriptWithElevenQuotedStringsKeepsThemAll()
        {
            // Eleven words, so the script holds eleven quoted strings.
            var words = new[] { "alpha", "bravo", "charlie", "delta", "echo", "foxtrot", "golf", "hotel", "india", "juliett", "kilo" };
            string quoted = string.Join(", ", words.Select(w => "\"" + w + "\""));
            var layers = new GraphicLayerCollection();
            // The layer's usage, Physiology, is the region name the script reaches as
            // ROIS.Physiology.
            layers.Add(new GraphicLayer { Usage = "Physiology" });
            var analysisScript = new ImageAnalysisScript
            {
                InteractiveMeasurementSetting = new InteractiveMeasurementSetting { RoisLayers = layers, ChannelCount = 1 },
            };

            string[] normalized = AnalysisObservableName.NormalizeScripts(
                new[] { "n = ROIS.Physiology.Count\nnames = [" + quoted + "]" }, analysisScript);

            // Only the region reference changes; the quoted list must equal the input exactly.
            Assert.Equal("n = ROIS_Physiology.Count\nnames = [" + quoted + "]", normalized[0]);
        }
    }
}
