/*
 * Runs a segment-only analysis on a sub-image for interactive use and packs the embedded results
 * into an Analyzer2dResult. For the run, the caller's analysis setting is swapped for a clone that
 * carries the given ROI, and the original is restored afterwards. The regions produced are then
 * written back to the caller's instance and bound to that restored setting.
 */
namespace Zenlelio.Micro.Analyzing.Processing
{
    using System.Windows;

    using Zenlelio.Micro.Analyzing.Regions;
    using CyriTix;

    internal class WAnalyzer
    {
        /// <summary>
        /// One Analyzer is reused across calls, and every call resets its mode, parallel flag and
        /// sink before analyzing.
        /// </summary>
        private Analyzer analyzer = new Analyzer();

        public Analyzer Analyzer
        {
            get
            {
                return analyzer;
            }
        }

        public Analyzer2dResult AnalyzeInteractive(ImageAccessor inputSubImage, ImageAccessor maskSubImage, Int32Rect roi, IAnalyzer2d analyzerInstance)
        {
            var imageAnalysisSetting = analyzerInstance.AnalyzerData.ImageAnalysisSetting;
            // Cloning keeps the ROI written below out of the caller's setting, and the original is
            // put back after the run.
            var cloneSetting = analyzerInstance.AnalyzerData.ImageAnalysisSetting.Clone() as ImageAnalysisSetting;
            analyzerInstance.AnalyzerData.ImageAnalysisSetting = cloneSetting;
            AnalyzerResultWriterEmbed analyzerResultWriterEmbed;
            Analyzer2dResult result;
            try
            {
                var measureFrame = cloneSetting.MeasureFrame;
                measureFrame.Roi = roi;

                analyzer.AnalyzerMode = AnalyzerModes.SegmentOnly;
                analyzer.ExecuteParallel = false;
                analyzer.AnalyzerResultSinkType = AnalyzerResultSinkType.Embed;

                analyzer.UpdateParticleAndTileSize(inputSubImage);

                analyzer.FeaturePrepareType = ImageAnalysisSettingHelper.GetFeaturePrepareType(cloneSetting);
                analyzerResultWriterEmbed = new AnalyzerResultWriterEmbed();
                analyzer.Analyze(inputSubImage, maskSubImage, analyzerResultWriterEmbed, analyzerInstance, true, true);
                result = new Analyzer2dResult();
                result.RegionsCollection = analyzerResultWriterEmbed.RegionsCollection;
                result.RegionInstanceCollection = analyzerResultWriterEmbed.RegionInstanceCollection;
                result.TableDocumentCollection = analyzerResultWriterEmbed.TableDocumentCollection;
                result.ShapesData = analyzerResultWriterEmbed.GetShapesData(cloneSetting);
            }
            finally
            {
                analyzerInstance.AnalyzerData.ImageAnalysisSetting = imageAnalysisSetting;
            }

            // A null region collection means nothing was produced, so the instance's previous
            // regions and region instances are cleared instead of kept.
            if (analyzerResultWriterEmbed.RegionsCollection != null)
            {
                analyzerInstance.AnalyzerData.RegionsCollection = analyzerResultWriterEmbed.RegionsCollection;
                analyzerInstance.AnalyzerData.Region2dInstanceCollection = analyzerResultWriterEmbed.RegionInstanceCollection;
                foreach (var re in analyzerResultWriterEmbed.RegionsCollection)
                {
                    re.ImageAnalysisSetting = analyzerInstance.AnalyzerData.ImageAnalysisSetting;
                }
            }
            else
            {
                analyzerInstance.AnalyzerData.RemoveAllRegions();
                analyzerInstance.AnalyzerData.Region2dInstanceCollection.Clear();
            }

            // The writer is closed only after every collection and the shape data have been read
            // into the result.
            analyzerResultWriterEmbed.Close();

            return result;
        }
    }
}
