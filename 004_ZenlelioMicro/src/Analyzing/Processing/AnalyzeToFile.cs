/*
 * Analyzes the single input image with the configured setting and mode, and sends the measurements
 * to files in a data folder under a chosen base name. The folder is created when it is missing. A
 * static flag blocks overlapping runs across instances. Execution returns quietly when licensing,
 * a setting or an input is missing. The setting, folder and base name persist through the XML load
 * and save overrides.
 */
namespace Zenlelio.Micro.Analyzing.Processing
{
    using System;
    using System.IO;
    using Zenlelio.Micro.Analyzing.Regions;
    using Zenlelio.Micro.Document;
    using CyriTix;
    using Zenlelio.Micro.Processing;
    using Zenlelio.Micro.Reflection;

    public class AnalyzeToFile : ImageProcessingFunction
    {
        private const string ImageAnalysisSettingXmlElementName = "ImageAnalysisSetting";
        private ImageAnalysisSetting imageAnalysisSetting = null;
        private string baseName;

        /// <summary>
        /// Shared by all instances: while one run is active, ExecuteCore of any other instance
        /// returns immediately. The flag is cleared in finally even when the analysis throws.
        /// </summary>
        private static bool InstanceLock { get; set; }

        private string dataFolder = string.Empty;
        private AnalyzerModes analyzerMode;

        /// <summary>
        /// Defaults are segment-and-measure mode and the user's documents folder as the data
        /// folder; BaseName starts out null.
        /// </summary>
        public AnalyzeToFile()
        {
            UseDirtyHandling = false;
            AnalyzerMode = AnalyzerModes.SegmentAndMeasure;
            var specialFolder = SpecialFolder.Documents;
            dataFolder = ApplicationEnvironment.Instance.GetFolderPath(specialFolder);
        }

        /// <summary>
        /// Backed by InputImages[0]. Assigning null clears the whole list, and assigning the same
        /// image again does nothing.
        /// </summary>
        [FunctionProperty(FunctionPropertyCategories.PrimaryInputImage)]
        public IImage Input
        {
            get
            {
                return (InputImages.Count > 0) ? InputImages[0] : null;
            }
            set
            {
                if (value == null)
                {
                    InputImages.Clear();
                }
                else
                {
                    // OnInputChanged fires only when the first image is actually added or
                    // replaced, never when the list is cleared.
                    if (InputImages.Count == 0)
                    {
                        InputImages.Add(value);
                        OnInputChanged();
                    }
                    else if (InputImages[0] != value)
                    {
                        InputImages[0] = value;
                        OnInputChanged();
                    }
                }
            }
        }

        /// <summary>
        /// A hook for subclasses; the base implementation does nothing.
        /// </summary>
        protected virtual void OnInputChanged()
        {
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
        public string DataFolder
        {
            get
            {
                return dataFolder;
            }
            set
            {
                dataFolder = value;
            }
        }

        [FunctionProperty]
        public string BaseName
        {
            get
            {
                return baseName;
            }
            set
            {
                baseName = value;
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
        /// Empty storage leaves everything as it is. Otherwise DataFolder and BaseName are always
        /// overwritten, becoming empty when their elements are absent, and the setting with its
        /// Name is replaced only when it was stored.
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
            DataFolder = st.GetElementValue("DataFolder", string.Empty);
            BaseName = st.GetElementValue("BaseName", string.Empty);
        }

        /// <summary>
        /// The folder and base name are always stored; the setting and Name are stored only when a
        /// setting is assigned.
        /// </summary>
        protected override void SaveToXmlCore(IXStorage st)
        {
            if (st == null)
            {
                throw new ArgumentNullException("st");
            }
            st.SetElementValue("DataFolder", DataFolder);
            st.SetElementValue("BaseName", BaseName);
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
                // The licensing, setting and input checks return without error, so a skipped run
                // is not reported as a failure.
                if (!ZENLicensor.Instance.IsEnabledImageAnalysis)
                {
                    return;
                }

                if (ImageAnalysisSetting == null)
                {
                    return;
                }

                if (Input == null)
                {
                    return;
                }

                // If the folder cannot be created, the exception from CreateDirectory ends the run
                // before any analysis starts.
                if (!Directory.Exists(DataFolder))
                {
                    try
                    {
                        Directory.CreateDirectory(DataFolder);
                    }
                    catch (Exception)
                    {
                        throw;
                    }
                }

                var imageAnalysisSetting1 = ImageAnalysisSetting;
                try
                {
                    var analyzer = new Analyzer();
                    analyzer.Input = Input;
                    analyzer.MaskDocument = null;
                    analyzer.ImageAnalysisSetting = imageAnalysisSetting1;
                    analyzer.AnalyzerMode = AnalyzerMode;
                    // With the file sink, the analyzer writes its results under DataFolder using
                    // BaseName instead of embedding them in the input.
                    analyzer.AnalyzerResultSinkType = AnalyzerResultSinkType.File;
                    analyzer.FolderPath = DataFolder;
                    analyzer.FileBaseName = BaseName;
                    var isAsync = false;
                    if (isAsync)
                    {
                        analyzer.ExecuteAsync();
                    }
                    else
                    {
                        analyzer.Execute();
                    }
                    // Raises any fault the analyzer recorded during Execute, tagged with this
                    // function's name, so a failed analysis does not pass silently.
                    ProcessingExceptionHelper.ThrowIfFaulted("AnalyzeToFile", analyzer);
                }
                catch (Exception)
                {
                    throw;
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
    }
}
