/*
 * Base class for export functions. It keeps a single input image, runs an ImageExporter and turns
 * the exporter's failures into ImageProcessingException variants named after the function. Derived
 * classes call DoExportOperation from their own execution path; the inherited Execute2d and
 * Execute3d entry points throw, and in-place and ROI processing are switched off.
 * PreExecuteOverride sets the progress text from the inputs, and GetPrefixFromNaming builds
 * file-name prefixes from the document name.
 */
using System;
using System.Linq;
using Zenlelio.Micro.Document;
using CyriTix;
using CyriTix.Primitives;
using Zenlelio.Micro.Processing;
using Zenlelio.Micro.Reflection;
using Zenlelio.Micro.App;


namespace Zenlelio.Micro.Processing
{
    public abstract class ExportFunctionBase : ImageProcessingFunction
    {
        internal const string FunctionNameXmlAttributeName = @"Function";
        /// <summary>
        /// Starts false and can only be set to true, through SetHasViewModel; nothing resets it.
        /// </summary>
        private bool hasViewModel;

        protected ExportFunctionBase()
        {
            this.CanProcessInplace = false;
            this.CanRoiProcessing = false;
        }

        public bool HasViewModel
        {
            get
            {
                return this.hasViewModel;
            }
        }

        [FunctionProperty(FunctionPropertyCategories.PrimaryInputImage)]
        public IImage Input
        {
            get
            {
                // Input is the first entry of InputImages; this property never touches the other
                // entries.
                return this.InputImages.Count > 0 ? this.InputImages[0] : null;
            }
            set
            {
                if (value == null)
                {
                    // Clearing removes every input, not just the first, and does not call
                    // OnInputChanged.
                    this.InputImages.Clear();
                }
                else if (this.InputImages.Count == 0)
                {
                    this.InputImages.Add(value);
                    this.OnInputChanged();
                }
                else if (this.InputImages[0] != value)
                {
                    this.InputImages[0] = value;
                    this.OnInputChanged();
                }
            }
        }

        public void SetHasViewModel()
        {
            this.hasViewModel = true;
        }

        internal void DoExportOperation(ImageExporter exporter)
        {
            bool wasUserCanceled;
            this.DoExportOperation(exporter, out wasUserCanceled);
        }

        /// <summary>
        /// Returns normally on success. wasUserCanceled is true only for UserAborted, and any
        /// status other than FatalError or UserAborted is not reported.
        /// </summary>
        internal void DoExportOperation(ImageExporter exporter, out bool wasUserCanceled)
        {
            wasUserCanceled = false;
            var res = exporter.Do();
            if (res.Status == ImageExporter.ExecStatus.FatalError)
            {
                if (res.Exception is ImageProcessingException)
                {
                    throw res.Exception;
                }
                else if (res.Exception is ExportImageWriterException)
                {
                    var ex = res.Exception as ExportImageWriterException;
                    switch (ex.ErrorCategory)
                    {
                        case ExportImageWriterException.Category.FileIO:
                            // If Filename is absent or not a string, it is null in the resulting
                            // error.
                            string filename = ex.Data[@"Filename"] as string;
                            bool? duringFileCreation = null;
                            object tmp = ex.Data[@"DuringFileCreation"];
                            if (tmp != null)
                            {
                                try
                                {
                                    // A DuringFileCreation entry that is not a bool fails the cast
                                    // and is treated like a missing one, that is, as not during
                                    // creation.
                                    duringFileCreation = (bool)ex.Data[@"DuringFileCreation"];
                                }
                                catch (InvalidCastException)
                                {
                                    //NOP
                                }
                            }
                            if (duringFileCreation ?? false)
                            {
                                throw ProcessingExceptionHelper.CannotCreateOutputFile(
                                    this.Name, filename);
                            }
                            else
                            {
                                // A non-blank writer message is passed through as it is; only a
                                // blank message produces the generic I/O error with the file name.
                                if (res.Exception != null && !string.IsNullOrWhiteSpace(res.Exception.Message))
                                {
                                    throw new ImageProcessingException(res.Exception.Message);
                                }
                                var ipx = ProcessingExceptionHelper.IoErrorWithFile(this.Name, filename);
                                ipx.Data.Add(@"message", res.Exception.Message);
                                throw ipx;
                            }
                        case ExportImageWriterException.Category.MissingComponent:
                            string missingComponent = ex.Data[@"MissingComponent"] as string;
                            throw ProcessingExceptionHelper.RequiredExternalComponentNotFound(this.Name, missingComponent);
                        default:
                            // Other categories fall through to the generic wrap below.
                            break;
                    }
                }
                else if (res.Exception is OutOfMemoryException)
                {
                    throw ProcessingExceptionHelper.NotEnoughMemory(this.Name);
                }

                // Every fatal case not handled above, including other exception types, is wrapped
                // with the function name.
                throw new ImageProcessingException(this.Name, string.Empty, res.Exception);
            }
            if (res.Status == ImageExporter.ExecStatus.UserAborted)
            {
                wasUserCanceled = true;
            }
        }

        protected virtual void OnInputChanged()
        {
        }

        protected override void PreExecuteOverride()
        {
            base.PreExecuteOverride();

            if (this.HasInput)
            {
                // For inputs named a and b, the fallback text is Exporting a, b... Null entries
                // are skipped, and the message is left unchanged when HasInput is false.
                this.ProgressMessage = Localizer.Instance.GetStringFormat(
                    @"ImageProcessing_Export_ProgressMessageFormat",
                    @"Exporting {0}...",
                    string.Join(@", ",
                    this.InputImages.Where(o => o != null).Select(o => o.ToString())));
            }
        }

        protected string GetPrefixFromNaming(ImageDocument imageDocument, IndexedName indexedNameGenerator)
        {
            string prefix = imageDocument.Name;
            int dotIndex = prefix.LastIndexOf('.');
            // dotIndex > 0 keeps names that only start with a dot: cells.v2.tif gives the prefix
            // cells.v2, while .tif stays .tif.
            if (dotIndex > 0)
            {
                prefix = prefix.Substring(0, dotIndex);
            }
            string generatedName = indexedNameGenerator.CreateNewName(this.Name, prefix);
            // A null generated name becomes an empty string, so callers never get null.
            return generatedName ?? string.Empty;
        }

        protected override void Execute2d(Image2d[] inputs2d, Image2d[] outputs2d, TileContext tileContext)
        {
            // Reaching any of these inherited execution entry points throws
            // InvalidProgramException, so derived export functions must override them or never be
            // run through them.
            throw new InvalidProgramException(@"Execute2d should have been overridden for 2d processing functions");
        }

        protected override void Execute2d(ImageAccessor[] inputs2d, ImageAccessor[] outputs2d, TileContext tileContext)
        {
            throw new InvalidProgramException(@"Execute2d should have been overridden for 2d processing functions");
        }

        protected override void Execute3d(Image3d[] inputs3d, Image3d[] outputs3d, BlockContext blockContext)
        {
            throw new InvalidProgramException(@"Execute2d should have been overridden for 2d processing functions");
        }
    }
}
