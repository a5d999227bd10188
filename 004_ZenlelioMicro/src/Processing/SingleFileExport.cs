namespace Zenlelio.Micro.Processing
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Zenlelio.Micro.Document;
    using CyriTix;
    using Zenlelio.Micro.Processing.BatchProcessing;
    using Zenlelio.Micro.Reflection;

    /// <summary>
    /// A <see cref="IFunction"/> for exporting images into single files.
    /// </summary>
    [Function(FunctionName, "Exports document as single files.")]
    public class SingleFileExport : ExportFunctionBase2, IBatchableFunction, IXPersistable
    {
        /// <summary>
        /// The name of the function which is used when it is inserted into documents.
        /// </summary>
        private const string FunctionName = "SingleFileExport";

        /// <summary>
        /// SingleFileExportSettings contains additional properties for the configuration of the format conversion. 
        /// </summary>
        private SingleFileExportSettings fileExportSettings;

        /// <summary>
        /// Initializes an instance of the <see cref="SingleFileExport"/> class.
        /// </summary>
        public SingleFileExport()
        {
            this.fileExportSettings = new SingleFileExportSettings();
            this.fileExportSettings.MCChannelSelectionMode = MultichannelChannelSelectionMode.SubsetDefinition;
            this.InitializeImageWriters();
            this.UseDirtyHandling = false;
        }

        /// <summary>
        /// Gets the settings for exporting single files.
        /// </summary>
        [FunctionProperty]
        public SingleFileExportSettings FileExportSettings
        {
            get
            {
                return this.fileExportSettings;
            }
        }

        /// <summary>
        /// Gets the available single file image writers.
        /// </summary>
        /// <returns>
        /// List of single file image writers.
        /// </returns>
        public List<SingleFileExport.SingleFileImageWriterInfo> GetSingleFileImageWritersInfo()
        {
            var classes = ExportImageWriterFactory.Instance.GetImageWriters();
            if (classes != null)
            {
                var res = classes.Where(imgWriterClsInfo => imgWriterClsInfo.Category == ExportImageWriterFactory.ImageWriterCategory.SingleStillImage)
                      .Select(imgWriterClsInfo => new SingleFileExport.SingleFileImageWriterInfo(imgWriterClsInfo))
                      .ToList();
                if (res.Count > 0)
                {
                    return res;
                }
            }

            return null;
        }

        /// <summary>
        /// Queries support of a specific input type. 
        /// The <see cref="CyriTix.PixelType"/> occur in a <see cref="CyriTix.ImageDocument"/>. Any descendant classes can overwrite this method if it is needed to
        /// restrict the list of supported pixel types.
        /// </summary>
        /// <param name="pixelType">The input type to check for.</param>
        /// <returns>true, if this type is supported, false otherwise.</returns>
        public override bool SupportsInputPixelType(PixelType pixelType)
        {
            return true;
        }

        /// <summary>
        /// Called by the Input property after the incoming datastructure has changed.
        /// </summary>
        protected override void OnInputChanged()
        {
            this.fileExportSettings.Prefix = this.GetDefaultPrefix(this.Input as ImageDocument);
        }

        /// <summary>
        /// Executes the function.
        /// </summary>
        protected override void ExecuteCore()
        {
            var inputImageDocument = this.Input as ImageDocument;
            if (inputImageDocument == null)
            {
                // check if we have a valid input
                throw ProcessingExceptionHelper.WrongNumberOfInputs(this.Name, 0, 1);
            }

            var imageExporterOptions = new ImageExporterOptions();
            imageExporterOptions.SetFromSingleFileExportSettings(this.FileExportSettings);
            string prefixBase;
            if (this.IsOperatingInBatchContext && this.BatchContext != null && this.BatchContext.IndexedNameGenerator != null)
            {
                prefixBase = this.GetPrefixFromNaming(inputImageDocument, this.BatchContext.IndexedNameGenerator);
            }
            else
            {
                prefixBase = imageExporterOptions.NamingOptions.NamingFormat;
            }

            if (this.FileExportSettings.CreateSubFolder)
            {
                string subFolder;
                if (string.IsNullOrEmpty(prefixBase))
                {
                    subFolder = inputImageDocument.Name;
                    int idx = subFolder.LastIndexOf('.');
                    if (idx > 0)
                    {
                        subFolder = subFolder.Substring(0, idx);
                    }
                }
                else
                {
                    subFolder = prefixBase;
                }

                var namingSettings = new ImageExporterNamingSettings() { NamingFormat = prefixBase, SubFolder = subFolder };
                imageExporterOptions.NamingOptions = namingSettings;
            }
            else
            {
                var namingOptions = imageExporterOptions.NamingOptions;
                namingOptions.NamingFormat = prefixBase;
                imageExporterOptions.NamingOptions = namingOptions;
            }

            ImageExporter exporter = new ImageExporter();
            exporter.Doc = this.WrapMultiBlockDocumentIfNecessary(inputImageDocument);
            exporter.Options = imageExporterOptions;
            System.Guid clsid = this.FileExportSettings.ImageEncoderClsid;
            exporter.ImageWriter = ExportImageWriterFactory.Instance.CreateImageWriter(clsid);
            exporter.ExportEvents = new ExportProgressAdapter(this.ExecuteSite);
            exporter.SetProgress = (current, maximum, message) => this.SetProgress(current, maximum, message);
            ExportImageWriterOptionsBigTiff exportOptions = this.fileExportSettings.ImageWriterOptions as ExportImageWriterOptionsBigTiff;
            if (exportOptions != null)
            {
                imageExporterOptions.MergeAllScenes = exportOptions.MergeScenes;
            }

            exporter.ExportEvents = new ExportProgressAdapter(this.ExecuteSite);
            this.DoExportOperation(exporter);
        }

        /// <summary>
        /// Sets the ImageEncoderClsid to the first available single file image writer.
        /// </summary>
        private void InitializeImageWriters()
        {
            var classes = ExportImageWriterFactory.Instance.GetImageWriters();
            if (classes != null && classes.Count > 0)
            {
                if (!classes.Exists(clsinfo => clsinfo.Clsid == this.fileExportSettings.ImageEncoderClsid && clsinfo.Category == ExportImageWriterFactory.ImageWriterCategory.SingleStillImage)
                    && classes.Exists(clsinfo => clsinfo.Category == ExportImageWriterFactory.ImageWriterCategory.SingleStillImage))
                {
                    this.fileExportSettings.ImageEncoderClsid = classes.FirstOrDefault(clsinfo => clsinfo.Category == ExportImageWriterFactory.ImageWriterCategory.SingleStillImage).Clsid;
                }
            }
        }

        #region Interface implementations

        #region IBatchableFunction Members

        /// <summary>
        /// Gets or sets a reference to the <see cref="IBatchInfoBlock"/> that is responsible for the batch processing.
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
                    this.FileExportSettings.DestinationFolder = this.BatchContext.CurrentOutputPath;
                }
            }
        }
        #region IConsistencyCheck Members

        /// <summary>
        /// Gets or sets the <see cref="IConsistencyInfo"/>.
        /// </summary>
        public IConsistencyInfo ConsistencyInfo { get; set; }

        #endregion

        /// <summary>
        /// Checks the consistency.
        /// </summary>
        /// <returns>The <see cref="IConsistencyInfo"/> as <see cref="ConsistencyInfoGeneral"/>.</returns>
        public IConsistencyInfo CheckConsistency()
        {
            return new ConsistencyInfoGeneral();
        }

        /// <summary>
        /// Merges and applies the parameters.
        /// </summary>
        /// <param name="parameters">The parameters.</param>
        /// <returns>
        /// <c>true</c> if successful, <c>false</c> otherwise.
        /// </returns>
        public bool MergeAndApplyParameters(IXStorage parameters)
        {
            string functionName = parameters.GetAttributeValue(ExportFunctionBase2.FunctionNameXmlAttributeName, string.Empty);

            // check if the parameters are valid for this instance
            if (string.IsNullOrEmpty(functionName) || string.Compare(this.Key, functionName, StringComparison.Ordinal) != 0)
            {
                return false;
            }

            // clone & restore settings
            SingleFileExportSettings newSettings = new SingleFileExportSettings();
            newSettings.LoadFromXml(parameters);
            this.fileExportSettings.Zoom = newSettings.Zoom;
            this.fileExportSettings.MultiChannelMode = newSettings.MultiChannelMode;
            this.fileExportSettings.ProcessingMode = newSettings.ProcessingMode;
            this.fileExportSettings.UseChannelNames = newSettings.UseChannelNames;
            this.fileExportSettings.ImageEncoderClsid = newSettings.ImageEncoderClsid;
            var imageWriterOptions = newSettings.ImageWriterOptions;
            if (imageWriterOptions != null)
            {
                this.fileExportSettings.ImageWriterOptions = (ExportImageWriterOptions)imageWriterOptions.Clone();
            }

            this.fileExportSettings.CreateSubFolder = newSettings.CreateSubFolder;
            this.fileExportSettings.CreateZipArchive = newSettings.CreateZipArchive;
            this.fileExportSettings.GenerateXMLFiles = newSettings.GenerateXMLFiles;
            SubsetInfo subsetInfo = CoalesceSubSetDefinition(this.Input as ImageDocument, newSettings.SubsetString);
            if (subsetInfo != null)
            {
                this.fileExportSettings.SubsetString = subsetInfo.GetStringRepresentation(IndexingMode.Absolute);
            }
            else
            {
                this.fileExportSettings.SubsetString = string.Empty;
            }

            this.fileExportSettings.SubSetSelection = newSettings.SubSetSelection;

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
            this.FileExportSettings.LoadFromXml(st);
        }

        /// <summary>
        /// Derived from <see cref="IXPersistable"/>. This is called to save all the information for the instance to the specified data.
        /// </summary>
        /// <remarks>When overridding this method, make sure to call the base class's <see cref="ExportFunctionBase2.SaveToXmlCore"/>
        /// method so that all properties can be saved correctly.</remarks>
        /// <param name="st">The <see cref="IXStorage"/> that receives the data for the instance.</param>
        protected override void SaveToXmlCore(IXStorage st)
        {
            this.FileExportSettings.SaveToXml(st);
        }

        #endregion
        #endregion

        /// <summary>
        /// Contains single file image writer information.
        /// </summary>
        public struct SingleFileImageWriterInfo
        {
            /// <summary>
            /// Friendly name of the image writer.
            /// </summary>
            public string FriendlyName;

            /// <summary>
            /// Long display name of the image writer.
            /// </summary>
            public string LongDisplayName;

            /// <summary>
            /// The class id the image writer.
            /// </summary>
            public System.Guid Clsid;

            /// <summary>
            /// Initializes a new instance of the <see cref="SingleFileExport.SingleFileImageWriterInfo"/> struct.
            /// </summary>
            /// <param name="classInfo">The export image writer class info.</param>
            internal SingleFileImageWriterInfo(ExportImageWriterFactory.ExportImageWriterClassInfo classInfo)
            {
                this.FriendlyName = classInfo.FriendlyName;
                this.LongDisplayName = classInfo.LongDisplayName;
                this.Clsid = classInfo.Clsid;
            }
        }
    }
}
