/*
 * Registers an Analyzer variant as a function. Its constructor switches the result sink to file
 * output and presets the target folder, the "batch_" file base name and non-appending writes. All
 * analysis logic is inherited.
 */
namespace Zenlelio.Micro.Analyzing.Processing
{
    using Zenlelio.Micro.Processing;
    using Zenlelio.Micro.Reflection;

    [FunctionAttribute("AnalyzerToFile", "AnalyzerToFile function")]
    [ImageProcessingAttribute(AffectedImageParts.Unspecified, SupportedImageTypes = SupportedImageTypes.IImage, CanProcessMultiBlockImages = false, CanExecuteAsync = false, CanUseDirtyHandling = false, CanProcessInPlace = true, CanProcessRois = false)]
    public class AnalyzerToFile : Analyzer
    {
        public AnalyzerToFile()
        {
            AnalyzerResultSinkType = AnalyzerResultSinkType.File;
            FolderPath = "D:\\MeasureData";
            FileBaseName = "batch_";
            AppendData = false;
        }
    }
}
