/*
 * Opens every matching image file in a folder, waits until its pyramid is built, runs a region
 * analysis with the configured setting and mode, and saves the results embedded in that same file.
 * A static flag shared by all instances guards execution. The run also requires licensing, a
 * setting and an existing folder. Progress is reported per file, and cancellation is honoured
 * between files. The setting and folder persist through the XML load and save overrides.
 */
namespace Zenlelio.Micro.Analyzing.Processing
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Windows;
    using System.Threading;
    using Zenlelio.Micro.Analyzing.Regions;
    using Zenlelio.Micro.Document;
    using CyriTix;
    using Zenlelio.Micro.Processing;
    using Zenlelio.Micro.Reflection;
    using Zenlelio.Micro.Utilities;


    public class AnalyzeBatch : ImageProcessingFunction
    {
        private const string ImageAnalysisSettingXmlElementName = "ImageAnalysisSetting";
        private ImageAnalysisSetting imageAnalysisSetting = null;
        /// <summary>
        /// This event is created for each file before opening and is set by
        /// OnPyramidHandlerCompleted; between files it is null.
        /// </summary>
        private ManualResetEvent finishedEvent = null;

        /// <summary>
        /// Because this flag is static, a second run of any AnalyzeBatch instance returns at once
        /// while one is active. It is reset in the finally block.
        /// </summary>
        private static bool InstanceLock { get; set; }

        private string imageFolder = string.Empty;
        private AnalyzerModes analyzerMode;

        public AnalyzeBatch()
        {
            UseDirtyHandling = false;
            AnalyzerMode = AnalyzerModes.SegmentAndMeasure;
            var specialFolder = SpecialFolder.Documents;
            imageFolder = ApplicationEnvironment.Instance.GetFolderPath(specialFolder);
        }

        public ImageAnalysisSetting ImageAnalysisSetting
        {
            get
            {
                return imageAnalysisSetting;
            }
            set
            {
                imageAnalysisSetting = value;
            }
        }

        [FunctionProperty]
        public string ImageFolder
        {
            get
            {
                return imageFolder;
            }
            set
            {
                imageFolder = value;
            }
        }

        [FunctionProperty]
        public AnalyzerModes AnalyzerMode
        {
            get
            {
                return analyzerMode;
            }
            set
            {
                analyzerMode = value;
            }
        }

        /// <summary>
        /// Empty storage leaves all values unchanged. Otherwise the setting and its Name are
        /// replaced only when a setting element exists, while ImageFolder is always overwritten and
        /// becomes empty if its element is absent.
        /// </summary>
        protected override void LoadFromXmlCore(IXStorage st)
        {
            if (st == null)
            {
                throw new ArgumentNullException("st");
            }
            if (st.IsEmpty)
            {
                return;
            }
            var imageAnalysisSetting = st.LoadElementData<ImageAnalysisSetting>(ImageAnalysisSettingXmlElementName);
            if (imageAnalysisSetting != null)
            {
                ImageAnalysisSetting = imageAnalysisSetting;
                ImageAnalysisSetting.Name = st.GetElementValue("Name", string.Empty);
            }
            ImageFolder = st.GetElementValue("ImageFolder", string.Empty);
        }

        /// <summary>
        /// ImageFolder is always written. The setting and Name are omitted when no setting is
        /// assigned, so a later load keeps the current setting.
        /// </summary>
        protected override void SaveToXmlCore(IXStorage st)
        {
            if (st == null)
            {
                throw new ArgumentNullException("st");
            }
            st.SetElementValue("ImageFolder", ImageFolder);
            if (ImageAnalysisSetting == null)
            {
                return;
            }
            st.SaveElementData(ImageAnalysisSettingXmlElementName, ImageAnalysisSetting);
            st.SetElementValue("Name", ImageAnalysisSetting.Name);
        }

        protected override void PreExecuteOverride()
        {
            base.PreExecuteOverride();
        }

        protected override void PostExecuteOverride()
        {
            base.PostExecuteOverride();
        }

        protected override void ExecuteCore()
        {
            if(InstanceLock)
            {
                return;
            }

            InstanceLock = true;
            try
            {
                // The licensing, setting and folder checks return without error, so a skipped run
                // is not reported as a failure.
                if (!ZENLicensor.Instance.IsEnabledImageAnalysis)
                {
                    return;
                }

                if (ImageAnalysisSetting == null)
                {
                    return;
                }

                if (!Directory.Exists(ImageFolder))
                {
                    return;
                }

                var imageAnalysisSetting1 = ImageAnalysisSetting;
                var exportName = "*.czi";
                // The folder is enumerated twice, once here for the count and again in the loop.
                // The Math.Min clamp keeps progress at or below the count if the second pass finds
                // more files.
                var exportNames = Directory.EnumerateFiles(ImageFolder, exportName, SearchOption.TopDirectoryOnly);
                var fileNames = new List<string>(exportNames);
                var fileCount = (double) (fileNames.Count);
                var fileIndex = 0.0;
                foreach (var compressedFilePath in exportNames)
                {
                    var shouldCancel = ExecuteSite.CancellationPending;
                    if (shouldCancel)
                    {
                        break;
                    }

                    fileIndex = fileIndex + 1;
                    fileIndex = Math.Min(fileIndex, fileCount);
                    // Progress is reported before the file is processed, so the first file shows 1
                    // of n.
                    ExecuteSite.SetProgress(fileIndex, fileCount, null);

                    var finalImageDocument = new ImageDocument();
                    if (null == finalImageDocument)
                    {
                        return;
                    }
                    // Files that cannot be opened are skipped silently but still advance the
                    // progress.
                    if (finalImageDocument.CanOpen(compressedFilePath))
                    {
                        // The handler is attached and the event is created before Open, because
                        // the pyramid completion is observed only through them. The loop then
                        // pumps dispatcher events every 10 ms until the event is set.
                        var pyramidHandler = new PyramidHandler(new MultipleResolutionRecursivePyramid());
                        pyramidHandler.PyramidImageCompleted += OnPyramidHandlerCompleted;
                        pyramidHandler.AttachTo(finalImageDocument);

                        finishedEvent = new ManualResetEvent(false);
                        finishedEvent.Reset();

                        finalImageDocument.Open(compressedFilePath);

                        while (!finishedEvent.WaitOne(10))
                        {
                            DispatcherHelper.DoEvents();
                        }
                        finishedEvent = null;

                        // The handler is detached and disposed once the pyramid is done, so no
                        // handler outlives this document.
                        pyramidHandler.PyramidImageCompleted -= OnPyramidHandlerCompleted;
                        pyramidHandler.Dispose();

                        // Files whose channels fail the setting's phase check are closed and
                        // skipped without analysis.
                        var isOk = ImageAnalysisSettingHelper.PhaseChannelCheck(imageAnalysisSetting1, ImageAnalysisSettingHelper.GetChannelSettingCollection(finalImageDocument), null);
                        if (!isOk)
                        {
                            finalImageDocument.Close();
                            continue;
                        }

                        try
                        {
                            var analyzer = new Analyzer();
                            analyzer.Input = finalImageDocument;
                            analyzer.MaskDocument = null;
                            analyzer.ImageAnalysisSetting = imageAnalysisSetting1;
                            analyzer.AnalyzerMode = AnalyzerMode;
                            analyzer.AnalyzerResultSinkType = AnalyzerResultSinkType.Embed;

                            var isAsync = false;
                            if (isAsync)
                            {
                                analyzer.ExecuteAsync();
                            }
                            else
                            {
                                analyzer.Execute();
                            }

                            // Any fault recorded by the analyzer is raised before the save, so
                            // only a clean run writes the embedded results into the opened file;
                            // the finally block closes the document in every case.
                            ProcessingExceptionHelper.ThrowIfFaulted("AnalyzeBatch", analyzer);

                            finalImageDocument.Save();
                        }
                        catch (Exception)
                        {
                            throw;
                        }
                        finally
                        {
                            finalImageDocument.Close();
                        }
                    }
                }
            }
            catch (Exception)
            {
                throw;
            }
            finally
            {
                InstanceLock = false;
            }
        }

        /// <summary>
        /// Runs when the pyramid completes. finishedEvent must already exist at this point, which
        /// is guaranteed by creating it before Open.
        /// </summary>
        private void OnPyramidHandlerCompleted(object sender, PyramidImageFinishedEventArgs e)
        {
            finishedEvent.Set();
        }
    }
}
