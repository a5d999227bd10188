/*
 * Defines a stored, reusable processing step that runs an image analysis setting on its single
 * input image, using the Embed sink. The setting and its name are persisted through the XML
 * storage overrides, so a saved step can be reloaded and run again. At run time ExecuteCore
 * configures an Analyzer from the current setting and mode, runs it synchronously, and rethrows
 * any recorded fault. A static flag stops a second run from starting while one is already in
 * progress.
 */
using System.Windows;
using System.Xml;
using System;
using CyriTix;
using Zenlelio.Micro.Analyzing.Regions;


namespace Zenlelio.Micro.Analyzing.Processing
{
    /// <summary>
    /// Image processing function that segments and/or measures an image using an image analysis setting.
    /// </summary>
    public class Analyze : Micro.Processing.ImageProcessingFunction
    {
        #region Constants

        /// <summary>
        /// The element name under which the setting is saved and loaded; both overrides must use
        /// the same name, or saved steps will not load.
        /// </summary>
        private const string ImageAnalysisSettingXmlElementName = "ImageAnalysisSetting";

        #endregion
 

        #region Instance variables

        private  ImageAnalysisSetting imageAnalysisSetting;
        private AnalyzerModes analyzerMode;
        private static readonly object InstanceLockSync = new object();

        #endregion


        #region Constructors

        /// <summary>
        /// Default constructor.
        /// </summary>
        public Analyze()
        {
            // AnalyzerMode defaults to SegmentAndMeasure unless the caller sets it otherwise.
            UseDirtyHandling = false;
            AnalyzerMode = AnalyzerModes.SegmentAndMeasure;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Static, so one flag is shared by every Analyze instance: while any one of them is
        /// executing, ExecuteCore on any other returns immediately without doing anything.
        /// </summary>
        private static bool InstanceLock { get; set; }

        /// <summary>
        /// Specifies the function input image.
        /// </summary>
        [Micro.Reflection.FunctionProperty(Micro.Reflection.FunctionPropertyCategories.PrimaryInputImage)]                                
        public IImage Input 
        { 
            // The step uses only the first input image; any further images are ignored.
            get
            {
                if (this.InputImages.Count > 0)
                    return this.InputImages[0];
                else
                    return null;
            }
            set
            {
                // Setting null clears every input and does not raise OnInputChanged.
                if (value == null)
                    this.InputImages.Clear();
                else
                {
                    // OnInputChanged fires only on a real change: when the first image is added,
                    // or when a different image replaces it.
                    if (this.InputImages.Count == 0)
                    {
                        this.InputImages.Add(value);
                        OnInputChanged();
                    }
                    else if (this.InputImages[0] != value)
                    {
                        this.InputImages[0] = value;
                        OnInputChanged();
                    }
                }
            }
        }

        /// <summary>
        /// An empty hook that derived classes can override to react to a new input image.
        /// </summary>
        protected virtual void OnInputChanged()
        {
        }

        /// <summary>
        /// Specifies the image analysis setting.
        /// </summary>
        public ImageAnalysisSetting ImageAnalysisSetting
        { 
            get 
            {
                return this.imageAnalysisSetting;
            } 
            set 
            {
                this.imageAnalysisSetting = value;
            } 
        }

        [Micro.Reflection.FunctionProperty]
        public AnalyzerModes AnalyzerMode
        {
            get
            {
                return this.analyzerMode;
            }
            set
            {
                this.analyzerMode = value;
            }
        }

        #endregion

        #region Xml Storage Support

        /// <summary>
        /// Load parameter information in special XML Storage format.
        /// </summary>  
        /// <param name="st">XML Storage to which the parameter information should be exported.</param>
         protected override void LoadFromXmlCore(IXStorage st)
         {
             if (st == null)
                 throw new ArgumentNullException("st");

             // An empty storage leaves the current setting unchanged.
             if (st.IsEmpty)
                 return;

             ImageAnalysisSetting ias = st.LoadElementData<ImageAnalysisSetting>
                 (ImageAnalysisSettingXmlElementName);
             if (ias != null)
             {
                 // keep local instance
                 this.ImageAnalysisSetting = ias;
                 // The name is stored in its own element and reapplied after loading; if it is
                 // missing, the name becomes an empty string.
                 this.ImageAnalysisSetting.Name = st.GetElementValue("Name", string.Empty);
             }

         }

        /// <summary>
        /// Save parameter information in special XML Storage format.
        /// </summary>
        /// <param name="st">XML Storage from which the parameter information should be imported.</param>
         protected override void SaveToXmlCore(IXStorage st)
         {
             if (st == null)
                 throw new ArgumentNullException("st");

             // With no setting nothing is written, so a later load of this storage keeps whatever
             // setting was there.
             if (this.ImageAnalysisSetting == null)
                 return;

             st.SaveElementData(ImageAnalysisSettingXmlElementName, this.ImageAnalysisSetting);
             st.SetElementValue("Name", this.ImageAnalysisSetting.Name);
         }

        #endregion


        #region Execution

        /// <summary>
        /// Override this method for initial code that should be executed before the
        /// function is executed. This method can also be overridden in derived classes.
        /// </summary>        
        protected override void PreExecuteOverride()
        {
            base.PreExecuteOverride();
        }

        /// <summary>
        /// Override this method for postive code that should be executed after the
        /// function is executed. This method can also be overridden in derived classes.
        /// </summary>        
        protected override void PostExecuteOverride()
        {
            base.PostExecuteOverride();
        }


        /// <summary>Specialized implementation of the main execution code.</summary>
        /// <remarks>This method has to be overridden in all derived classes
        /// which can be used to actually perform a certain image processing function.</remarks>        
        protected override void ExecuteCore()
        {
             // Any run already in progress in any instance makes this call return without doing
             // anything.
             lock (InstanceLockSync)
             {
                 if (InstanceLock)
                     return;
                 InstanceLock = true;
             }

                try
                {
                    // The license and null checks return inside the try, so the finally block
                    // still releases the lock.
                    if (!ZENLicensor.Instance.IsEnabledImageAnalysis)
                        return;

                    if (ImageAnalysisSetting == null)
                        return;

                    if (Input == null)
                        return;
                    
                    ImageAnalysisSetting ias = ImageAnalysisSetting;

                    try
                    {
                        Analyzer function = new Analyzer();
                        function.Input = Input;
                        function.MaskDocument = null;
                        function.ImageAnalysisSetting = ias;
                        function.AnalyzerMode = this.analyzerMode;
                        function.AnalyzerResultSinkType = AnalyzerResultSinkType.Embed;
              
                        // Runs synchronously, so the analysis is finished when ExecuteCore
                        // returns, with no completion polling.
                        bool useAsync = false;
                        if (useAsync)
                        {
                            function.ExecuteAsync();
                        }
                        else
                        {
                            function.Execute();
                        }

                        // Rethrows any failure the Analyzer recorded; the finally block below
                        // releases the lock.
                        Micro.Processing.ProcessingExceptionHelper.ThrowIfFaulted("Analyze", function);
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
                    // Always cleared, even after an exception, so later runs are not blocked.
                    InstanceLock = false;
                }
        
        }
    #endregion
    }
}
