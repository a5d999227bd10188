using System;
using CyriTix;
using Xunit;
using Zenlelio.Micro.Analyzing.Parameters;
using Zenlelio.Micro.Analyzing.ViewModels;

namespace Tests.Analyzing
{
    /// <summary>
    /// The histogram threshold parameter hands picks and the automatic threshold to its viewer,
    /// the interactive threshold editor that the analysis wizard attaches to it.
    /// </summary>
    public class ThresholdInteractiveViewModelTests
    {
        private static AnalysisParameterThresholdHistogram NewParameter(out ThresholdInteractiveViewModel editor)
        {
            var parameter = new AnalysisParameterThresholdHistogram("ThresholdHistogram1");
            editor = new ThresholdInteractiveViewModel(parameter);
            parameter.ViewModel = editor;
            parameter.PixelType = PixelType.Gray8;
            return parameter;
        }

        [Fact]
        public void PicksWidenTheRangeByTheToleranceAndUndoGoesBack()
        {
            ThresholdInteractiveViewModel editor;
            var parameter = NewParameter(out editor);
            parameter.PickTolerance = 3;

            // A pick measured 100..110 (what the histogram view model stores before PixelClicked).
            parameter.SelectedValueLower1 = 100;
            parameter.SelectedValueUpper1 = 110;
            parameter.PixelClicked();
            Assert.Equal(97, parameter.ValueLower1);
            Assert.Equal(113, parameter.ValueUpper1);

            // A second pick at 120..253 widens the range and stays within 0..255.
            parameter.SelectedValueLower1 = 120;
            parameter.SelectedValueUpper1 = 253;
            parameter.PixelClicked();
            Assert.Equal(97, parameter.ValueLower1);
            Assert.Equal(255, parameter.ValueUpper1);

            editor.Undo();
            Assert.Equal(97, parameter.ValueLower1);
            Assert.Equal(113, parameter.ValueUpper1);
            editor.Redo();
            Assert.Equal(255, parameter.ValueUpper1);
        }

        /// <summary>
        /// In an application domain of its own: Mono now and then failed the analyzer's type loads in the
        /// test host's domain, where other tests leave threads that load the library's types.
        /// </summary>
        [Fact]
        public void AutomaticThresholdSplitsTwoPeaks()
        {
            AppDomain domain = AppDomain.CreateDomain("ThresholdInteractiveViewModelTests", null, new AppDomainSetup { ApplicationBase = AppDomain.CurrentDomain.BaseDirectory });
            try
            {
                ((AutomaticThresholdRun)domain.CreateInstanceAndUnwrap(typeof(AutomaticThresholdRun).Assembly.FullName, typeof(AutomaticThresholdRun).FullName)).Run();
            }
            finally
            {
                AppDomain.Unload(domain);
            }
        }

        public sealed class AutomaticThresholdRun : MarshalByRefObject
        {
            public void Run()
            {
                ThresholdInteractiveViewModel editor;
                var parameter = NewParameter(out editor);
                parameter.AutomaticThresholdMethod = AutomaticThresholdMethod.Otsu;

                // Dark background around 40, bright objects around 200 (256 bins over 0..255).
                var bins = new uint[256];
                for (int i = 30; i <= 50; i++) bins[i] = 1000;
                for (int i = 190; i <= 210; i++) bins[i] = 300;
                var histogram = new ChannelHistogram();
                histogram.UpdateFromArray(bins, bins, bins, 0, 255, 0, 255, PixelType.Gray8);
                editor.UpdateHistogram(histogram);

                parameter.ApplyAutoThreshold();

                Assert.InRange(parameter.ValueLower1, 51, 190);
                Assert.Equal(210, parameter.ValueUpper1);
                Assert.True(parameter.GetIsValid(false));
            }
        }
    }
}
