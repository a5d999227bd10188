/*
 * Runs an ImageJ routine of type T on an input image document and moves the routine's result into
 * the output document. The behavior settings SendInput, RetrieveOutput, ConversionStrategy and
 * PreferredFormat are forwarded to CoreRoutine, which holds the real state. While no routine is
 * set, the two flags read true and writes to them are dropped. ExecuteCore first makes sure ImageJ
 * is prepared and reachable, then stores the routine's result in a field that PostExecuteOverride
 * later moves into Output. Persistence stores the function name and the routine's own XML, and
 * cloning copies that XML and then assigns the image documents directly.
 */
using System;
using System.ComponentModel;
using System.Windows;
using Zenlelio.Micro.Diagnostics;
using CyriTix;
using Zenlelio.Micro.ImageJPlugin;
using Zenlelio.Micro.ImageJPlugin._Core;
using Zenlelio.Micro.Processing;
using Zenlelio.Micro.Processing.Components;
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.Extensions.ImageJ
{
    [Function("ImageJFunction", "This function calls a remove ImageJ processing function.")]
    [ImageProcessing(0, 1, 0, 1, AffectedImageParts.Pixels | AffectedImageParts.ImageStructure, CanProcessMultiBlockImages = false)]
    public abstract class ImageJFunction<T> : FunctionBase, IXPersistable, ICloneable, IDynamicMetadata
        where T : ImageJRoutineBase, new()
    {
        #region Private constants
        /// <summary>
        /// This is the name captured at construction. LoadFromXml uses it to accept stored data
        /// under a different name as long as this instance has not been renamed.
        /// </summary>
        private readonly string initialName;

        private readonly ILog2 logger = Log4NetWrapper.GetLogger(typeof(ImageJFunction<T>));
        #endregion

        #region Private variables


        private ImagejConversionStrategy conversionStrategy;
        private T coreRoutine;
        /// <summary>
        /// Holds the result of the last CoreRoutine.Process call from ExecuteCore until
        /// PostExecuteOverride, which empties its sub-blocks after moving them.
        /// </summary>
        private ImageDocument imageJOutput;

        private ImagejPreferredFormat preferredFormat;
        #endregion

        protected ImageJFunction()
        {
            // These run before any routine is assigned, so the SendInput and RetrieveOutput writes
            // are dropped and their metadata below records true. Only the two backing fields keep
            // the extension defaults, until a routine overwrites them.
            this.PreferredFormat = ImageJExtensionBase.DefaultPreferredFormat;
            this.ConversionStrategy = ImageJExtensionBase.DefaultConversionStrategy;
            this.SendInput = ImageJExtensionBase.DefaultHasInput;
            this.RetrieveOutput = ImageJExtensionBase.DefaultHasOutput;

            this.initialName = this.Name;

            // The Input and Output entries carry only a name, and UpdateMetadataCore later
            // switches their visibility from the routine's flags.
            this.Metadata.Add(new FunctionPropertyMetadata("Input"));
            this.Metadata.Add(new FunctionPropertyMetadata("Output"));
            this.Metadata.Add(new FunctionPropertyMetadata("SendInput", this.SendInput));
            this.Metadata.Add(new FunctionPropertyMetadata("RetrieveOutput", this.RetrieveOutput));
            this.Metadata.Add(new FunctionPropertyMetadata("ConversionStrategy", this.ConversionStrategy));
            this.Metadata.Add(new FunctionPropertyMetadata("PreferredFormat", this.PreferredFormat));
        }

        [FunctionProperty(FunctionPropertyCategories.PrimaryInputImage)]
        public ImageDocument Input { get; set; }

        [FunctionProperty(FunctionPropertyCategories.PrimaryOutputImage)]
        public ImageDocument Output { get; set; }

        [FunctionProperty(FunctionPropertyCategories.Parameter, 1)]
        [DefaultValue(true)]

        public bool SendInput
        {
            get
            {
                // Without a routine this reports true, matching the declared default, and the
                // setter below ignores the value.
                if (CoreRoutine != null) return CoreRoutine.HasInput;
                return true;
            }
            set
            {
                if (CoreRoutine != null)
                    CoreRoutine.HasInput = value;
            }
        }

        [FunctionProperty(FunctionPropertyCategories.Parameter, 2)]
        [DefaultValue(true)]

        public bool RetrieveOutput
        {
            get
            {
                if (CoreRoutine != null) return CoreRoutine.HasOutput;
                return true;
            }
            set
            {
                if (CoreRoutine != null)
                    CoreRoutine.HasOutput = value;
            }
        }

        [FunctionProperty(FunctionPropertyCategories.Parameter, 3)]
        [DefaultValue(true)]
        public ImagejConversionStrategy ConversionStrategy
        {
            get { return conversionStrategy; }
            set
            {
                conversionStrategy = value;
                if (CoreRoutine != null)
                    CoreRoutine.ConversionStrategy = value;
            }
        }

        [DefaultValue(ImagejPreferredFormat.Automatic)]
        [FunctionProperty(FunctionPropertyCategories.Parameter, 4)]
        public ImagejPreferredFormat PreferredFormat
        {
            get { return preferredFormat; }
            set
            {
                preferredFormat = value;
                if (CoreRoutine != null)
                    CoreRoutine.PreferredFormat = value;
            }
        }

        /// <summary>
        /// ImageJ Macro/Script/Command
        /// </summary>
        public T CoreRoutine
        {
            get { return coreRoutine; }
            // The value must not be null, because its settings are read at once. The routine's
            // conversion strategy and format replace whatever the function held before.
            set
            {
                coreRoutine = value;
                conversionStrategy = coreRoutine.ConversionStrategy;
                preferredFormat = coreRoutine.PreferredFormat;
            }
        }

        #region ICloneable Member
        object ICloneable.Clone()
        {
            var func = (ImageJFunction<T>) Activator.CreateInstance(this.GetType());
            this.CopyViaXml(func);
            // all routine information must be serialized, but not image information, thus add them here
            func.Input = this.Input;
            func.Output = this.Output;
            return func;
        }

        #endregion

        #region IDynamicMetadata Member

        void IDynamicMetadata.UpdateMetadata()
        {
            this.UpdateMetadataCore();
        }

        #endregion

        #region IXPersistable Member
        public const string ImageJParametersXmlElementName = "ImageJParameters";
        public void LoadFromXml(IXStorage st)
        {
            if (st == null) throw new ArgumentNullException("st");

            // do the abort hack using the function name
            string name = st.GetAttributeValue("Name", null);
            // Loading returns quietly without changes when the Name attribute is missing, or when
            // this function was renamed and the stored name differs. A function whose Name still
            // equals initialName accepts any stored name and adopts it.
            if (name == null || (Name != name && Name != initialName))
            {
                logger.Debug("Failed to load XML: Wrong or missing Name attribute.");
                return;
            }
            Name = name;

            var routineStorage = st.GetElement(ImageJParametersXmlElementName);

            // If ImageJParameters is missing, the current routine stays. Otherwise a new T built
            // from the stored XML replaces it and the Input and Output visibilities are refreshed.
            if (routineStorage != null)
            {
                var setup = new T();
                setup.LoadFromXml(routineStorage);

                CoreRoutine = setup;
                UpdateMetadataCore();
            }
        }

        public void SaveToXml(IXStorage st)
        {
            if (st == null) throw new ArgumentNullException("st");

            st.SetAttributeValue("Name", Name);
            
            // With no routine only the name is written, so loading this XML later keeps whatever
            // routine the loading instance already has.
            if (CoreRoutine != null)
            {
                // save the setup to the storage
                IXStorage routineStorage = st.OpenElement(ImageJParametersXmlElementName);
                CoreRoutine.SaveToXml(routineStorage);
            }
        }
        #endregion

        #region Overrides

        public sealed override ProgressInfo GetProgressInfo()
        {
            // The progress is indeterminate exactly while running, and the routine supplies the
            // message before the base builds the info.
            IsProgressIndeterminate = IsRunning;

            // core routine GetProgressInfo
            var routine = CoreRoutine;
            if (routine != null)
            {
                ProgressMessage = routine.GetProgressInfo().Message;
            }
            return base.GetProgressInfo();
        }

        protected sealed override void PostExecuteOverride()
        {
            ImageDocument imgJOut = imageJOutput;
            ImageDocument zenOut = Output;

            // Output is left untouched when the run recorded an error.
            if (LastError == null) // Don't write on error . might contains an error message-> no sense
            {
                // This reads the routine's HasOutput, so with RetrieveOutput off nothing is
                // written even if ImageJ returned an image. CoreRoutine must be set here.
                if (CoreRoutine.HasOutput && zenOut != null)
                {
                    if (imgJOut != null)
                    {
                        // Sub-blocks are appended after any existing Output sub-blocks and then
                        // cleared from the ImageJ document, so imageJOutput no longer lists them.
                        foreach (ImageSubBlock subBlock in imgJOut.SubBlocks)
                        {
                            zenOut.SubBlocks.Add(subBlock);
                        }

                        // Because copying the dimensions is done behind the scenes
                        imgJOut.SubBlocks.Clear();
                    }


                    // I tested whith out this function calls and image did not update
                    // I presume the event system- file viewer subscribes on data change
                    zenOut.SubBlocks.InvalidateCaches();
                    // The caches, bounds and data-changed notification are refreshed even when
                    // ImageJ returned no document.
                    zenOut.RecalculateBounds();
                    zenOut.RaiseDataChanged();
                }
            }
        }

        protected sealed override void ExecuteCore()
        {
            // This runs outside the try, so its ImageProcessingException propagates unwrapped,
            // while one thrown by Process is wrapped with the function name and the routine's
            // text.
            EnsureImageJ();

            try
            {
                imageJOutput = CoreRoutine.Process(Input);
            }
            catch (ImageProcessingException ex)
            {
                throw ProcessingExceptionHelper.SubroutineError(Name, CoreRoutine.ToString(), ex);
            }
        }
        #endregion

        private void UpdateMetadataCore()
        {
            var routine = CoreRoutine;
            if (routine != null)
            {
                // Input and Output are shown only when the routine sends input or retrieves
                // output.
                this.Metadata["Input"].Visibility = routine.HasInput ? Visibility.Visible : Visibility.Hidden;
                this.Metadata["Output"].Visibility = routine.HasOutput ? Visibility.Visible : Visibility.Hidden;
            }
        }

        private void EnsureImageJ()
        {
            string errorStr = string.Empty;

            ImageJCaller.PrepareImageJForZenIntegration();

            if (!ImageJCaller.IsImageJRunning(true, ref errorStr))
            {
                // A specific error text from the check is preferred; otherwise a localized generic
                // connection message is used.
                if (!string.IsNullOrWhiteSpace(errorStr))
                    throw new ImageProcessingException(Name, errorStr);
                else
                    throw new ImageProcessingException(Name, Localizer.Instance.GetString("ImageJ_CannotConnect2", "Cannot connect to ImageJ. Check your firewall settings"));
            }
        }
        #region Disable overrides

        /// <summary>
        /// These overrides only call the base, and sealing them keeps derived functions from
        /// changing these behaviors.
        /// </summary>
        protected sealed override void FreezeEventsCore(bool freeze)
        {
            base.FreezeEventsCore(freeze);
        }

        protected sealed override void OnCompleted(FunctionCompletedEventArgs e)
        {
            base.OnCompleted(e);
        }

        protected sealed override void OnObservedObjectPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnObservedObjectPropertyChanged(sender, e);
        }

        protected sealed override void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);
        }

        protected sealed override void SetModifiedCore()
        {
            base.SetModifiedCore();
        }
        #endregion
    }
}
