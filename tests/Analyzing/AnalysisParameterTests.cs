/*
 * Checks analysis parameters and measurement features as the segmenters and stored settings use
 * them. A colour threshold parameter is handed to ThresholdHistogramParameter and its ranges are
 * read back. A user-defined feature is saved to an XStorage and loaded into a new collection. The
 * Python code that a text parameter generates is run by an IronPython engine against a small
 * region class.
 */
using IronPython.Hosting;
using IronPython.Runtime.Types;
using Xunit;
using Zenlelio.Micro;
using Zenlelio.Micro.Analyzing;
using Zenlelio.Micro.Analyzing.Parameters;
using Zenlelio.Micro.Analyzing.Processing;

namespace Tests.Analyzing
{
    /// <summary>
    /// Analysis parameters and measurement features as the segmenters and the stored settings use them.
    /// </summary>
    public class AnalysisParameterTests
    {
        /// <summary>
        /// The rc of a generated script: a region class's parameters.
        /// </summary>
        public class RegionClassStandIn
        {
            /// <summary>
            /// The generated script adds its parameter through rc.Parameters, which the test then
            /// indexes by name, so the collection is created up front.
            /// </summary>
            public AnalysisParameters Parameters { get; } = new AnalysisParameters();
        }

        [Fact]
        public void ColourThresholdKeepsTheSecondComponentsRange()
        {
            var parameter = new AnalysisParameterThresholdHistogram("ThresholdHistogram1");
            parameter.ValueLower2 = 40;
            parameter.ValueUpper2 = 90;
            var threshold = new ThresholdHistogramParameter();
            threshold.SetParameters(parameter, true);

            double lower1, upper1, lower2, upper2, lower3, upper3;
            // Only the second component's range is asserted from the set values; the first range
            // is expected to keep the parameter's own Minimum1 and Maximum1, since it was never
            // set.
            threshold.GetThresholds(null, null, null, out lower1, out upper1, out lower2, out upper2, out lower3, out upper3, false);

            Assert.Equal(40, lower2);
            Assert.Equal(90, upper2);
            Assert.Equal(parameter.Minimum1, lower1);
            Assert.Equal(parameter.Maximum1, upper1);
        }

        [Fact]
        public void UserDefinedFeatureKeepsItsNumericTypeAfterReload()
        {
            var features = new SelectedFeatures();
            // The feature is declared with return type double, and the reload must restore that
            // type instead of a default.
            features.AddFeature("HalfArea", "Feature.Area()/2", typeof(double), string.Empty, true);

            var st = new XStorage("Features");
            features.Features.SaveToXmlFeatures(st);
            var loaded = new MeasurementFeatureInfoCollection();
            loaded.LoadFromXmlFeatures(st);

            Assert.Equal(typeof(double), Assert.Single(loaded).ReturnValueType);
        }

        [Fact]
        public void PythonCodeOfAnInteractiveTextParameterRuns()
        {
            var parameter = new AnalysisParameterText("Note") { Text = "abc", IsInteractive = true };
            var rc = new RegionClassStandIn();
            var engine = Python.CreateEngine();
            var scope = engine.CreateScope();
            // The generated script refers to the type by the name AnalysisParameterText, so the
            // scope exposes it as a Python type next to rc.
            scope.SetVariable("AnalysisParameterText", DynamicHelpers.GetPythonTypeFromType(typeof(AnalysisParameterText)));
            scope.SetVariable("rc", rc);

            engine.Execute(parameter.GeneratePythonCode(), scope);

            var added = Assert.IsType<AnalysisParameterText>(rc.Parameters["Note"]);
            Assert.Equal("abc", added.Text);
            Assert.True(added.IsInteractive);
        }
    }
}
