/*
 * Saves each scene of a multi-scene input document to its own file in TargetFolder. Each file name
 * is the input name, a padded one-based scene number and, optionally, the scene name.
 * PreExecuteOverride checks the input and the folder and creates the composer that runs the
 * sub-functions and merges their progress; PostExecuteOverride drops it again. ExecuteCore reopens
 * an unmodified file-backed input into a private copy and moves subblocks out of it; any other
 * input has its subblocks shallow-cloned from the live document. For each scene, a subset function
 * fills a shared scratch document, a save function writes it, and the scratch is then emptied.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using Zenlelio.Micro.Diagnostics;
using Zenlelio.Micro.Document;
using CyriTix;
using CyriTix.Codecs;
using CyriTix.View;
using Zenlelio.Micro.Metadata;
using Zenlelio.Micro.Processing.Components;
using Zenlelio.Micro.Processing.Primitives;
using Zenlelio.Micro.Reflection;
using Zenlelio.Micro.Utilities;

namespace Zenlelio.Micro.Processing
{
    [Function("SplitScenes", "Splits a multi scene image into the single scenes selected.")]
    [ImageProcessing(1, 0, AffectedImageParts.ImageMetadata | AffectedImageParts.Pixels, CanProcessMultiBlockImages = false, CanProcessRois = false,
        SupportedImageTypes = SupportedImageTypes.IImage, CanUseDirtyHandling = false)]
    public class SplitScenes : ImageProcessingFunction, IBatchableFunction, IXPersistable, IDynamicMetadata
    {
        #region Private Fields

        /// <summary>
        /// Used whenever targetFolder is null, so TargetFolder never returns null.
        /// </summary>
        private static readonly DirectoryInfo defaultPath = new DirectoryInfo(ApplicationEnvironment.Instance.GetFolderPath(SpecialFolder.UserDocuments));
        private static readonly ILog2 logger = Log4NetWrapper.GetLogger(typeof(SplitScenes));
        /// <summary>
        /// Set only between PreExecuteOverride and PostExecuteOverride; Execute and GetProgressInfo
        /// use it to run sub-functions and weight their progress.
        /// </summary>
        private ImageProcessingFunction.FunctionComposer composer;
        /// <summary>
        /// Set by OnInputChanged and cleared by UpdateMetadata, so Compression is read from the
        /// input only once per change of input.
        /// </summary>
        private bool hasInputChanged;

        private DirectoryInfo targetFolder = defaultPath;

        #endregion //Private Fields

        #region Constructors

        public SplitScenes()
        {
            IsSceneInfoIncluded = true;
        }

        #endregion //Constructors

        #region Properties

        [FunctionProperty(FunctionPropertyCategories.Parameter, 3, ShowAll = ShowAllMode.ShowAlways)]
        public CompressionMethod Compression { get; set; }

        [FunctionProperty(FunctionPropertyCategories.PrimaryInputImage)]
        public virtual IImage Input
        {
            get { return InputImages.GetItemSafe(0); }
            set
            {
                // Assigning the same image again neither stores it again nor marks the input as
                // changed.
                if (!ReferenceEquals(value, Input))
                {
                    InputImages.SetItemSafe(0, value);
                    OnInputChanged();
                }
            }
        }

        [FunctionProperty(FunctionPropertyCategories.Parameter, 2)]
        public bool IsSceneInfoIncluded { get; set; }

        [FunctionProperty(FunctionPropertyCategories.Parameter, 1)]
        public DirectoryInfo TargetFolder
        {
            // Assigning null restores the user's documents folder instead of leaving the folder
            // empty.
            get { return targetFolder ?? defaultPath; }
            set { targetFolder = value; }
        }

        IBatchInfoBlock IBatchableFunction.BatchContext { get; set; }

        IConsistencyInfo IBatchableFunction.ConsistencyInfo { get; set; }

        #endregion //Properties

        #region Methods

        public override ProgressInfo GetProgressInfo()
        {
            ProgressInfo progressInfo = base.GetProgressInfo();
            // The composer exists only during execution; at any other time the base progress is
            // returned unchanged.
            if (composer != null)
            {
                return composer.GetProgressInfo(progressInfo);
            }
            else
            {
                return progressInfo;
            }
        }

        public bool MergeAndApplyParameters(IXStorage parameters)
        {
            return true;
        }

        public override bool SupportsInputPixelType(PixelType inputPixelType)
        {
            return true;
        }

        IConsistencyInfo IBatchableFunction.CheckConsistency()
        {
            return new BatchProcessing.ConsistencyInfoGeneral();  // this function doesn't require consistency checking
        }

        void IDynamicMetadata.UpdateMetadata()
        {
            // The flag is cleared before the input is read, so a later call without a new input
            // does nothing.
            if (!hasInputChanged) return;
            hasInputChanged = false;
            IImage input = Input;
            if (input != null)
            {
                Compression = GetCompression(input);
            }
        }

        private static CompressionMethod CompressionMethodFromString(string compressionMethod)
        {
            // Both the short names and the file-style names map to the same value, for example
            // "JpegXrFile" gives JpgXr; an empty or unknown name gives None.
            switch (compressionMethod)
            {
                case "JpgXr":
                case "JpegXrFile":
                    return CompressionMethod.JpgXr;
                case "Jpg":
                case "JpgFile":
                    return CompressionMethod.Jpg;
                default:
                    return CompressionMethod.None;
            }
        }

        [NotNull]
        private static string CompressionMethodToString(CompressionMethod method)
        {
            // The enum name always maps back through CompressionMethodFromString: "Jpg" and
            // "JpgXr" match their cases and "None" falls to the default.
            return method.ToString();
        }

        private static CompressionMethod GetCompression(IImage input)
        {
            // An input with no pixel subblock yields an empty name, which maps to None.
            string compressionMethod = input.CreateAccessor().FirstPixelSubBlock?.OriginalCompressionMethod ?? string.Empty;
            return CompressionMethodFromString(compressionMethod);
        }

        [NotNull]
        private static string GetFormat(int endS)
        {
            int numberOfDigitsS = 0;
            int endTemp = endS;
            do
            {
                ++numberOfDigitsS;
                endTemp /= 10;
            } while (endTemp != 0);

            return "{0:D" + numberOfDigitsS + "}";
        }

        private static double GetMemorySize([NotNull] System.Collections.Generic.IEnumerable<ImageSubBlock> imageSubBlocks)
        {
            // Adds the TotalMemorySize of every block as a double; an empty sequence gives 0.
            return imageSubBlocks.Aggregate(0.0, (size, block) => size + block.TotalMemorySize);
        }

        [NotNull]
        private static string GetProgressMessage1(int i, int count)
        {
            return Localizer.Instance.GetStringFormat("SplitScenesControl_ProgressFormat1", "Extracting scene {0} / {1} ...", i, count);
        }

        [NotNull]
        private static string GetProgressMessage2(int i, int count, StringBuilder outputFileName)
        {
            return Localizer.Instance.GetStringFormat("SplitScenesControl_ProgressFormat2", "Writing scene {0} / {1} to {2}...",
                new object[] {i, count, outputFileName.ToString()});
        }

        [NotNull]
        private static SubsetInfo GetSubsetInfo(int sceneIndex)
        {
            // Selects exactly one position, sceneIndex, along the scene dimension S.
            return new SubsetInfo(new[] { new SubsetInfo.DimensionSubset(ImageDimension.S, sceneIndex, 1) });
        }

        [NotNull]
        private StringBuilder BuildOutputFileName(string numberFormat, int sceneIndex, string inputName, ImageDocument outputImage)
        {
            string sceneInfo = GetSceneInfo(outputImage);
            StringBuilder outputFileName = new StringBuilder(inputName);
            outputFileName.Append("-Scene-");
            outputFileName.AppendFormat(numberFormat, sceneIndex + 1); // one-based scene index
            if (!string.IsNullOrEmpty(sceneInfo))
            {
                outputFileName.Append("-");
                outputFileName.Append(sceneInfo);
            }
            outputFileName.Append(".czi");
            return outputFileName;
        }

        [NotNull]
        private ImageSavingOptions GetImageSavingOptions()
        {
            ImageSavingOptions options = new ImageSavingOptions();
            options.AddXmlMetadata = true;
            options.RememberFileName = true;
            options.CompressionMode = SaveCompressionMode.Compressed;
            options.ReportProgress = false;
            return options;
        }

        /// <summary>
        /// subsetWeight is the share of each scene's progress that goes to subsetting; the rest
        /// goes to saving.
        /// </summary>
        private void Execute([NotNull] ImageDocument inputDocument, [NotNull] CreateSubsetBase subset, double subsetWeight = .5)
        {
            // Unsaved documents use their document name; file-backed ones use the file name
            // without its extension.
            string outputFileName = inputDocument.FileInfo == null ? inputDocument.Name : Path.GetFileNameWithoutExtension(inputDocument.FileInfo.Name);

            int sizeS = inputDocument.Bounds.SizeS;
            string numberFormat = GetFormat(inputDocument.Bounds.StartS + sizeS);
            ImageSavingOptions savingOptions = GetImageSavingOptions();
            using (var subblocksOutput = new ImageDocument())
            using (var save = new SaveFunction { Image = subblocksOutput, Options = savingOptions })
            {
                subset.Output = subblocksOutput;
                subset.Input = inputDocument;
                SubsetBounds inputBounds = inputDocument.Bounds;
                // Subblocks outside the document bounds are ignored, subblocks without a valid S
                // are grouped under scene 0, and the groups are sorted by ascending scene start.
                var subblockSceneGroups = inputDocument.SubBlocks.Where(b => b.Bounds.IntersectsWith(inputBounds)).ToLookup(b => b.Bounds.ValidS ? b.Bounds.StartS : 0)
                    .OrderBy(g => g.Key);

                int i = 1;
                // Each group's progress share is its memory divided by the total; for example,
                // groups of 30 MB and 70 MB get 0.3 and 0.7.
                double memorySizeFraction = 1.0 / GetMemorySize(subblockSceneGroups.SelectMany(b => b));
                double postExecuteWeigth = 1 - subsetWeight;
                foreach (var sceneGroup in subblockSceneGroups)
                {
                    double groupSize = GetMemorySize(sceneGroup) * memorySizeFraction;

                    // i counts the groups processed, while sizeS is the number of scenes in the
                    // bounds, so the message shows position out of the scene count.
                    ProgressMessage = GetProgressMessage1(i, sizeS);
                    int startS = sceneGroup.Key;
                    // The group key is the scene's StartS, so the subset takes exactly that scene
                    // into the scratch document.
                    subset.SubsetString = GetSubsetInfo(startS).SubsetString;
                    composer.ExecuteSubFunction(subset, groupSize * subsetWeight);

                    // The name is built from the scratch document after subsetting, so it reflects
                    // that scene's metadata.
                    StringBuilder fullOutputFileName = BuildOutputFileName(numberFormat, startS, outputFileName, subblocksOutput);
                    string fullName = Path.Combine(TargetFolder.FullName, fullOutputFileName.ToString());
                    ProgressMessage = GetProgressMessage2(i, sizeS, fullOutputFileName);
                    LocalEventLog.Instance.Add(new UserInformation(UserInformationType.Info, ProgressMessage));

                    logger.DebugFormat("Writing scene with StartS = {0} to {1}...", startS, fullName);
                    save.FileName = fullName;
                    composer.ExecuteSubFunction(save, groupSize * postExecuteWeigth);

                    // reset the subsetted image
                    subblocksOutput.SubBlocks.DisposeAll();
                    subblocksOutput.SubBlocks.Clear();
                    ++i;
                }
            }
        }

        protected override void ExecuteCore()
        {
            // The cast assumes the input is an ImageDocument; any other IImage throws here.
            var inputImage = (ImageDocument)Input;
            // An unmodified file-backed input is reopened into its own document, so the
            // destructive subset can move blocks out of that copy while the user's document keeps
            // its data. Subsetting then gets only 1% of each scene's progress share.
            if ((inputImage.FileInfo != null) && !inputImage.IsDataModified)
            {
                using (var clonedInput = new ImageDocument())
                using (var destructiveSubset = new DestructiveSubset())
                {
                    clonedInput.Open(inputImage.FileInfo.FullName, true);
                    Execute(clonedInput, destructiveSubset, 0.01);
                }
            }
            else
            {
                // A modified or unsaved input is subsetted from the live document with shallow
                // clones, using the default 0.5 progress split.
                using (var nonDestructiveSubset = new ShallowCloneSubset())
                {
                    Execute(inputImage, nonDestructiveSubset);
                }
            }
        }

        protected override void LoadFromXmlCore(IXStorage storage)
        {
            string path = storage.GetElementValue("TargetFolder", null);
            // A missing or empty path keeps the current folder.
            if (!string.IsNullOrEmpty(path))
            {
                TargetFolder = new DirectoryInfo(path);
            }

            // Missing elements give scene info on and no compression.
            IsSceneInfoIncluded = storage.GetElementValue("IsSceneInfoIncluded", true);
            Compression = CompressionMethodFromString(storage.GetElementValue("Compression", string.Empty));
        }

        protected virtual void OnInputChanged()
        {
            hasInputChanged = true;
        }

        protected override void PostExecuteOverride()
        {
            composer = null;
        }

        protected override void PreExecuteOverride()
        {
            if (Input == null)
            {
                // The checks run before the composer exists, so a failed check leaves composer
                // null.
                throw ProcessingExceptionHelper.MissingInput(Name);
            }

            if (TargetFolder == null)
            {
                throw ProcessingExceptionHelper.MissingParameter(Name, nameof(TargetFolder));
            }

            composer = new ImageProcessingFunction.FunctionComposer(this);
        }

        protected override void SaveToXmlCore(IXStorage storage)
        {
            // The getter falls back to the documents folder, so a folder path is always written.
            storage.AddElementValue("TargetFolder", TargetFolder.FullName);
            storage.AddElementValue("IsSceneInfoIncluded", IsSceneInfoIncluded);
            storage.AddElementValue("Compression", CompressionMethodToString(Compression));
        }

        [CanBeNull]
        private string GetSceneInfo([NotNull] ImageDocument image)
        {
            // Returns null when scene info is turned off or the document lists no scenes.
            // Otherwise it uses the first scene entry, for example name "A1" with shape "Rect"
            // gives "A1-Rect".
            string sceneInfo = null;
            if (IsSceneInfoIncluded)
            {
                DimensionsSMetadata sr = image.Metadata.Information.Image.Dimensions.S;
                if (sr.Scenes.Count > 0)
                {
                    var sceneInfoBuilder = new StringBuilder();
                    DimensionSceneMetadata metadata = sr.Scenes[0];
                    sceneInfoBuilder.Append(metadata.Name);
                    if (metadata.HasShape)
                    {
                        sceneInfoBuilder.Append("-");
                        sceneInfoBuilder.Append(metadata.Shape.Name);
                    }
                    sceneInfo = sceneInfoBuilder.ToString();
                }
            }

            return sceneInfo;
        }

        #endregion //Methods

        #region Nested Types

        /// <summary>
        /// Hands over the original subblocks without copying them. After a run without error, it
        /// removes from the input every subblock now in the output, so each scene's blocks leave
        /// the reopened copy and are disposed with the scratch document.
        /// </summary>
        private sealed class DestructiveSubset : CreateSubsetBase
        {
            protected override ImageSubBlock CopyFullSubBlockCore(ImageSubBlock subblock)
            {
                return subblock;  // we must not copy the subblock in this case
            }

            protected override void PostExecuteOverride()
            {
                base.PostExecuteOverride();
                if (LastError == null)
                {
                    var inputDocument = (ImageDocument)Input;
                    var outputDocument = (ImageDocument)Output;
                    // The HashSet gives a constant-time membership check for each input block
                    // during removal.
                    var outputSubBlocks = new System.Collections.Generic.HashSet<ImageSubBlock>(outputDocument.SubBlocks);
                    inputDocument.SubBlocks.Remove(outputSubBlocks.Contains);
                }
            }
        }

        /// <summary>
        /// Wraps the codec so that saving runs as a composer sub-function and reports the codec's
        /// own progress. The codec lives as long as this function and is disposed with it.
        /// </summary>
        private sealed class SaveFunction : FunctionBase
        {
            private readonly ZisRawImageCodec codec = new ZisRawImageCodec();

            public string FileName { get; set; }

            public ImageDocument Image { get; set; }

            public ImageSavingOptions Options { get; set; }

            public override ProgressInfo GetProgressInfo()
            {
                return codec.GetProgressInfo();
            }

            protected override void Dispose(bool disposing)
            {
                base.Dispose(disposing);
                if (disposing)
                {
                    codec.Dispose();
                }
            }

            protected override void ExecuteCore()
            {
                // The codec is attached to the current scratch document before each save, so every
                // scene is written from that scene's subblocks under the FileName set just before.
                codec.AttachTo(Image);
                codec.Save(FileName, Options);
            }
        }

        // performs a subsetting that's not destructive like the DestructiveSubset
        private sealed class ShallowCloneSubset : CreateSubsetBase
        {
            /// <summary>
            /// A shallow clone lets the scratch document dispose its blocks without disposing the
            /// blocks of the live input document.
            /// </summary>
            protected override ImageSubBlock CopyFullSubBlockCore(ImageSubBlock subblock)
            {
                return subblock.ShallowClone();
            }
        }

        /// <summary>
        /// Values are persisted by their enum names through CompressionMethodToString, so renaming
        /// a member changes what is saved and read back.
        /// </summary>
        [ScriptingAPI]
        [LocalizedEnum(GroupKey = "CompressionMethod")]
        public enum CompressionMethod
        {
            /// <summary>
            ///     Uses no compression.
            /// </summary>
            None = 0,

            /// <summary>
            ///     Uses JPG compression.
            /// </summary>
            Jpg = 1,

            /// <summary>
            ///     Uses JpgXr compression.
            /// </summary>
            JpgXr = 2
        }

        #endregion //Nested Types
    }
}
