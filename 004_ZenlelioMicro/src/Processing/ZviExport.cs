namespace Zenlelio.Micro.Processing
{
    using System.IO;
    using Zenlelio.Micro.Document;
    using CyriTix;
    using Zenlelio.Micro.Processing.BatchProcessing;
    using Zenlelio.Micro.Reflection;

    /// <summary>
    /// A <see cref="IFunction"/> for converting image documents into Zvi format files.
    /// </summary>
    [Function("ZviExport", "Exports a document to a ZVI-file.")]
    public sealed class ZviExport : ExportFunctionBase2, IBatchableFunction, IXPersistable
    {
        /// <summary>
        /// Holds the <see cref="ZviExportSettings"/> used by the <see cref="ZviExport"/>.
        /// </summary>
        private ZviExportSettings zviExportSettings;

        /// <summary>
        /// Initializes a new instance of the <see cref="ZviExport"/> class.
        /// </summary>
        public ZviExport()
        {
            this.zviExportSettings = new ZviExportSettings();
            this.UseDirtyHandling = false;
        }

        /// <summary>
        /// Gets the functions properties.
        /// </summary>
        [FunctionProperty]
        public ZviExportSettings ZviExportSettings
        {
            get { return this.zviExportSettings; }
        }

        /// <summary>
        /// Gets or sets a reference to the <see cref="IBatchInfoBlock"/> that is responsible for context information.
        /// </summary>
        public IBatchInfoBlock BatchContext
        {
            get
            {
                return this.BatchContextCore;
            }

            set
            {
                this.BatchContextCore = value;

                if (this.BatchContext != null)
                {
                    this.ZviExportSettings.DestinationFolder = this.BatchContext.CurrentOutputPath;
                }
            }
        }

        #region Interface ImplementationS

        #region IBatchableFunction Members

        #region IConsistencyCheck Members

        /// <summary>
        /// Gets or sets the <see cref="IConsistencyInfo"/>.
        /// </summary>
        public IConsistencyInfo ConsistencyInfo { get; set; }

        #endregion

        /// <summary>
        /// Checks the consistency.
        /// </summary>
        /// <returns>The <see cref="IConsistencyInfo"/></returns>
        public IConsistencyInfo CheckConsistency()
        {
            IConsistencyInfo info = new ConsistencyInfoGeneral();
            ZviExporter exporter = this.CreateAndConfigureZviExporter(this.Input as ImageDocument);

            // check the general settings
            if (exporter == null)
            {
                info.Issues.Add(new Issue(Localizer.Instance.GetString("Processing.ZviExport_ConsistencyGeneralErrorCause", "General Error"), Localizer.Instance.GetString("Processing.ZviExport_ConsistencyGeneralErrorDesc", "Cannot process input.")));
            }
            else if (!exporter.CanExport())
            {
                info.Issues.Add(new Issue(Localizer.Instance.GetString("Processing.ZviExport_ConsistencyUnsupportedDocCause", "Unsupported image"), Localizer.Instance.GetString("Processing.ZviExport_ConsistencyUnsupportedDocDesc", "Cannot process images with B-, H-, R- or I-dimension.")));
            }

            return info;
        }

        /// <summary>
        /// Merges and applies the parameters.
        /// </summary>
        /// <param name="parameters">The parameters.</param>
        /// <returns>A value indicating whether this task operation was performed successfully.</returns>
        public bool MergeAndApplyParameters(IXStorage parameters)
        {
            return true;
        }
        #endregion
        #region IXPersitable implementations

        /// <summary>
        /// Derived from <see cref="IXPersistable"/>. This is called to load the information for the instance from the specified data.
        /// </summary>
        /// <remarks>When overridding this method, make sure to call the base class's <see cref="ExportFunctionBase2.LoadFromXmlCore"/>
        /// method so that all properties can be restored.</remarks>
        /// <param name="st">The <see cref="IXStorage"/> that contains the data to be used to restore the instance.</param>
        protected override void LoadFromXmlCore(IXStorage st)
        {
            this.ZviExportSettings.LoadFromXml(st);
        }

        /// <summary>
        /// Derived from <see cref="IXPersistable"/>. This is called to save all the information for the instance to the specified data.
        /// </summary>
        /// <remarks>When overridding this method, make sure to call the base class's <see cref="ExportFunctionBase2.SaveToXmlCore"/>
        /// method so that all properties can be saved correctly.</remarks>
        /// <param name="st">The <see cref="IXStorage"/> that receives the data for the instance.</param>
        protected override void SaveToXmlCore(IXStorage st)
        {
            this.ZviExportSettings.SaveToXml(st);
        }
        #endregion
        #endregion

        /// <summary>
        /// Queries support of a specific input type. 
        /// The <see cref="PixelType"/> occur in a <see cref="ImageDocument"/>. Any descendant classes can overwrite this method if it is needed to
        /// restrict the list of supported pixel types.
        /// </summary>
        /// <param name="pixelType">The input type to check for.</param>
        /// <returns>
        /// true, if this type is supported, false otherwise.
        /// </returns>
        public override bool SupportsInputPixelType(PixelType pixelType)
        {
            return true;
        }

        /// <summary>
        /// Called by the Input property after the incoming datastructure has changed.
        /// </summary>
        protected override void OnInputChanged()
        {
            this.zviExportSettings.Prefix = this.GetDefaultPrefix(this.Input as ImageDocument);
        }

        /// <summary>
        /// Executes the function
        /// </summary>
        protected override void ExecuteCore()
        {
            ImageDocument imageDocument = this.Input as ImageDocument;
            if (imageDocument == null)
            {
                // check if we have a valid input
                throw ProcessingExceptionHelper.WrongNumberOfInputs(this.Name, 0, 1);
            }

            ZviExporter exporter = this.CreateAndConfigureZviExporter(imageDocument);
            if (exporter == null)
            {
                throw ProcessingExceptionHelper.MissingInput(this.Name);
            }

            if (File.Exists(exporter.FileName))
            {
                throw ProcessingExceptionHelper.CannotCreateOutputFile(this.Name, exporter.FileName);
            }

            if (!exporter.CanExport())
            {
                throw new ImageProcessingInputException(this.Name, Localizer.Instance.GetString("Processing.ZviExport_ExcpCannotProcessDocument", "The document cannot be processed."), null);
            }

            exporter.Do();
        }

        /// <summary>
        /// Creates and configures the ZviExporter.
        /// </summary>
        /// <param name="imageDocument">The image document.</param>
        /// <returns>A configured <see cref="ZviExporter"/>.</returns>
        private ZviExporter CreateAndConfigureZviExporter(ImageDocument imageDocument)
        {
            ZviExporter exporter = new ZviExporter();

            // setup output filename
            string prefix;
            if (this.IsOperatingInBatchContext && this.BatchContext != null && this.BatchContext.IndexedNameGenerator != null && imageDocument != null)
            {
                prefix = this.GetPrefixFromNaming(imageDocument, this.BatchContext.IndexedNameGenerator);
            }
            else
            {
                prefix = this.ZviExportSettings.Prefix;
            }

            string filename = Path.Combine(this.ZviExportSettings.DestinationFolder, prefix);
            string ext = Path.GetExtension(filename);
            if (string.IsNullOrEmpty(ext) || string.Compare(ext, ".zvi", System.StringComparison.OrdinalIgnoreCase) != 0)
            {
                filename += ".zvi";
            }

            exporter.FileName = filename;
            exporter.ImageDocument = imageDocument;

            // check if we we're set up up correctly
            if (exporter.ImageDocument == null)
            {
                return null;
            }

            return exporter;
        }
    }
}
