/*
 * Splits a multiblock image document into several documents by running CreateSubset once per
 * fragment. ExecuteCore groups the input's sub-block bounds by block index and summarises each
 * block as a BlockAttribute (channels, counts of time, Z and tile bounds, start offset). In Group
 * mode, blocks whose attributes match share one fragment; in Single mode, each block gets its own.
 * The fragments land in ResultImages, and attributesList keeps their source blocks at the same
 * index. When AutoSave is on, SaveResults writes each fragment and then an XML summary, and
 * GetProgressInfo turns the shared counters into a percentage.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Threading;

namespace Zenlelio.Micro.Processing
{
    using Zenlelio.Micro.Diagnostics;
    using CyriTix;
    using Zenlelio.Micro.Reflection;
    using Zenlelio.Micro.Utilities;

    [Function("SplitMultiBlock", "Uses CreateSubset to split a multiblock image into subsets with homogeneous blocks.")]
    [ImageProcessing(1, 0, AffectedImageParts.ImageBounds,
        CanProcessMultiBlockImages = true,
        SupportedImageTypes = SupportedImageTypes.ImageDocument,
        CanProcessInPlace = false,
        CanUseDirtyHandling = false)]
    public class SplitMultiBlock : ImageProcessingFunction
    {
        // Save Option
        private SplitMode splitBlockMode;
        /// <summary>
        /// Resolved once, when the type is first used, from the application's images folder; it is
        /// both the initial target and the fallback when TargetFolder is set to null.
        /// </summary>
        private static readonly DirectoryInfo DefaultPath = new DirectoryInfo(ApplicationEnvironment.Instance.GetFolderPath(SpecialFolder.Images));

        /// <summary>
        /// numBlocks and numProcessedBlocks drive the progress percentage; ExecuteCore resets both
        /// at the start of each run.
        /// </summary>
        private int numBlocks;
        private int numProcessedBlocks;
        /// <summary>
        /// Set only after numBlocks is known, so GetProgressInfo never computes a percentage before
        /// the block count exists.
        /// </summary>
        private bool finishedPre;

        // IO tasks
        private List<ImageDocument> resultImages = new List<ImageDocument>();
        /// <summary>
        /// Entry i lists the blocks that went into resultImages[i]; SaveResults reads both lists by
        /// the same index, so they must be appended together.
        /// </summary>
        private List<List<BlockAttribute>> attributesList = new List<List<BlockAttribute>>();
        /// <summary>
        /// The number of results: images and XML data.
        /// </summary>
        private int numSavedFiles;
        private DirectoryInfo targetFolder = DefaultPath;
        private bool autoSave = true;

        /// <summary>
        /// Initializes a new instance of the <see cref="SplitMultiBlock"/> class.
        /// </summary>
        public SplitMultiBlock()
        {
            // Registers SplitBlockMode as an enum-backed parameter whose default is Group.
            Metadata.Add(new ImageProcessingFunctionPropertyMetadata("SplitBlockMode", MetadataListItemCollection.ForEnum(typeof(SplitMode)), SplitMode.Group, ShowAllMode.ShowAlways));
            // Starts the function in the registered default mode, Group.
            this.SplitBlockMode = Metadata["SplitBlockMode"].GetDefaultValue<SplitMode>();
        }

        [FunctionProperty(FunctionPropertyCategories.PrimaryInputImage)]
        public IImage Input
        {
            get { return InputImages.GetItemSafe(0); }
            set { InputImages.SetItemSafe(0, value); }
        }

        public List<ImageDocument> ResultImages
        {
            get { return this.resultImages; }
        }

        public bool AutoSave
        {
            get { return this.autoSave; }
            set { this.autoSave = value; }
        }

        [FunctionProperty(FunctionPropertyCategories.Parameter, 1)]
        public DirectoryInfo TargetFolder
        {
            // A null assignment is never returned; the default images folder takes its place.
            get { return this.targetFolder ?? DefaultPath; }
            set { this.targetFolder = value; }
        }

        [FunctionProperty(FunctionPropertyCategories.Parameter, 0)]
        public SplitMode SplitBlockMode
        {
            get { return this.splitBlockMode; }
            set
            {
                this.splitBlockMode = value;
            }
        }

        #region ImageProcessingFunction virtuals
        /// <summary>
        /// Every pixel type is accepted because the fragments are cut by block and channel, not by
        /// pixel values.
        /// </summary>
        public override bool SupportsInputPixelType(PixelType pixelType)
        {
            return true;
        }

        /// <summary>
        /// Returns true when the input is not an ImageDocument, or when each of its sub-blocks is a
        /// pyramid level or downscaled. The parallel scan stops with an OperationCanceledException
        /// if the token is cancelled.
        /// </summary>
        public bool IsOutputEmpty(CancellationToken token)
        {
            ImageDocument doc = this.Input as ImageDocument;
            if (doc == null)
            {
                return true;
            }
            return !doc.SubBlocks.AsParallel().WithCancellation(token).Any(subblock =>
                    ((subblock.PyramidType == PyramidType.None) && (!subblock.IsDownscaled)));
        }

        public void SaveResults()
        {
            // The counter restarts so that the save share of the progress begins at zero.
            this.ProgressMessage = "Saving images to disk."; this.numSavedFiles = 0;
            ImageDocument doc = this.Input as ImageDocument;
            // Example: a folder D:\out, a document named Scan and Group mode give
            // D:\out\Scan_Fragments\Group\.
            string subfolderPath = this.TargetFolder + @"\" + doc.Name + @"_Fragments\" + splitBlockMode.ToString() + @"\";
            // The target folder itself must already exist; only the fragment subfolders below it
            // are created.
            if (!Directory.Exists(this.TargetFolder.ToString()))
            {
                throw ProcessingExceptionHelper.AlgorithmicProblem(Name, "Invalid target path.");
            }
            Directory.CreateDirectory(subfolderPath);

            ImageSavingOptions originalSavingOption = new ImageSavingOptions();
            originalSavingOption.ReportProgress = true;
            originalSavingOption.ApplyDisplayMappings = true;

            // save the split images
            foreach (ImageDocument image in this.resultImages)
            {
                // cancel 
                if (this.CancellationPending)
                {
                    // Fragments already written stay on disk, and no XML summary is written for a
                    // cancelled save.
                    return;
                }
                image.Save(subfolderPath + image.Name, originalSavingOption);
                // Each fragment is closed as soon as it is saved, so the documents in ResultImages
                // are closed once SaveResults finishes.
                image.Close();
                this.numSavedFiles++;
            }
            // write attributes
            XStorage summaryStorage = new XStorage("Boundsinfo");
            IXStorage fragmentStore;
            IXStorage blockStore;
            summaryStorage.AddElementValue("OriginalImageName", doc.Name);
            summaryStorage.AddElementValue("SplitMode", splitBlockMode.ToString());
            summaryStorage.AddElementValue("NumFragments", this.resultImages.Count.ToString());
            for (int i = 0; i < attributesList.Count; i++)
            {
                fragmentStore = summaryStorage.AddElement(this.resultImages[i].Name);
                for (int j = 0; j < attributesList[i].Count; j++)
                {
                    blockStore = fragmentStore.AddElement("B" + j.ToString());
                    blockStore.AddElementValue("WasBlock", attributesList[i][j].BlockIndex);
                    blockStore.AddElementValue("StartX", attributesList[i][j].OffsetX);
                    blockStore.AddElementValue("StartY", attributesList[i][j].OffsetY);
                }
            }
            summaryStorage.SaveFormatted(subfolderPath + summaryStorage.Name + "_" + splitBlockMode.ToString() + ".xml");
            // The XML counts as one more file, so numSavedFiles reaches resultImages.Count + 1
            // when saving is complete.
            this.numSavedFiles++;
        }


        protected override void PreExecuteOverride()
        {
            base.PreExecuteOverride();
            if (this.TargetFolder == null)
            {
                throw ProcessingExceptionHelper.MissingParameter(Name, "TargetFolder");
            }

            // Check input image and block
            if (Input.Bounds.ValidH)
            {
                var text = "The Split function cannot work with images with phases.";
                var info = new UserInformation(UserInformationType.Warning, text);
                LocalEventLog.Instance.Add(info);
            }
        }

        protected override void InitializeOutputImageDocumentOverride(ImageDocument inputImageDocument, ImageDocument outputImageDocument)
        {
            // The output document is left without sub-blocks because the fragments are delivered
            // as separate documents in ResultImages.
            outputImageDocument.SubBlocks.Clear();
        }
        #endregion

        #region progress info
        public override ProgressInfo GetProgressInfo()
        {
            if (this.IsRunning && this.finishedPre)
            {
                if (autoSave)
                {
                    // With saving, block processing covers 2 to 92 percent. Example: 5 of 10
                    // blocks done gives (int)(90.0 * 5 / 10) + 2 = 47. The saved-file share is
                    // then added on top.
                    this.ProgressPercentage = (int)(90.0 * this.numProcessedBlocks / this.numBlocks) + 2;
                    if (this.numSavedFiles > 0)
                        this.ProgressPercentage += this.numSavedFiles / (this.resultImages.Count + 1);
                }
                else
                {
                    // Without saving, block processing alone spans 2 to 100 percent; 10 of 10
                    // blocks gives 98 + 2 = 100.
                    this.ProgressPercentage = (int)(98.0 * this.numProcessedBlocks / this.numBlocks) + 2;
                }
            }
            return base.GetProgressInfo();
        }

        #endregion

        #region  Processing methods
        protected override void ExecuteCore()
        {
            // These counters are reset before the type check, so a run with a non-document input
            // still leaves progress at zero.
            this.numBlocks = 0;
            this.numProcessedBlocks = 0;
            this.numSavedFiles = 0;
            this.finishedPre = false;
            ImageDocument document = this.Input as ImageDocument;
            if (document == null)// in a real situation, this should never happen as thefacility must be called with an ImageDocument
            {
                return;
            }
            this.resultImages.Clear();
            this.attributesList.Clear();
            ImageSubBlockCollection subBlocks = document.SubBlocks;

            // Each group holds every sub-block bound of one block, and the groups are ordered by
            // ascending block index. The query is lazy, so the foreach below and Count() each
            // enumerate it again.
            var subblockBounds = subBlocks.GroupBy(block => block.Bounds.StartB, block => block.Bounds).OrderBy(list => list.Key);// group bounds by block index
            int legend = 1;

            // Maps a display-channel position to its name. BlockAttribute looks up each StartC
            // here, so a channel index without a display setting throws KeyNotFoundException.
            Dictionary<int, string> channelDict = new Dictionary<int, string>();
            var dictList = document.Metadata.DisplaySetting.Channels;
            for (int i = 0; i < dictList.Count; i++)
            {
                channelDict.Add(i, dictList[i].Name);
            }
            List<BlockAttribute> blocksAttr = new List<BlockAttribute>();
            BlockAttribute attr;
            foreach (var block in subblockBounds)
            {
                attr = new BlockAttribute(block, channelDict);
                blocksAttr.Add(attr);
            }
            this.numBlocks = subblockBounds.Count();
            this.finishedPre = true;


            #region Splitting
            if (splitBlockMode == SplitMode.Group)
            {
                // Takes the first remaining block, gathers every block that matches it, and turns
                // that set into one fragment. Example: if blocks 0 and 2 match and block 1
                // differs, fragment 0 is built from B(1,3) and fragment 1 from B(2).
                while (blocksAttr.Count > 0)
                {
                    // cancel 
                    if (this.CancellationPending)
                    {
                        return;
                    }

                    // note the current number
                    this.ProgressMessage = "Generate Subset " + (legend).ToString();

                    // grab first 
                    var attri = blocksAttr[0];
                    var common = blocksAttr.Where(candidate => candidate.Equals(attri)).ToList();

                    int numBlock = common.Count;

                    attributesList.Add(common);
                    // The removal uses the same predicate as the Where above, which is what lets
                    // the loop end.
                    blocksAttr.Remove(candidate => candidate.Equals(attri));

                    SubsetInfo subInfo = GetInfoFromAttributes(common);

                    CreateSubset subsetCF = new CreateSubset();
                    subsetCF.SubsetString = subInfo.SubsetString;
                    subsetCF.Input = this.Input;
                    ImageDocument output1 = new ImageDocument();
                    subsetCF.Output = output1;
                    // The subset runs synchronously on the same input, so each fragment is
                    // complete before the next is started.
                    subsetCF.Execute();
                    // The name uses the count before the add, so fragments are numbered 0, 1, 2 in
                    // creation order.
                    output1.Name = "Fragment_" + this.resultImages.Count + ".czi";
                    this.resultImages.Add(subsetCF.Output as ImageDocument);

                    this.numProcessedBlocks += numBlock;
                    legend++;
                }
            }
            else
            {
                // split by single
                foreach (var attri in blocksAttr)
                {
                    // cancel 
                    if (this.CancellationPending)
                    {
                        return;
                    }

                    // note the current number
                    this.ProgressMessage = "Generate Subset " + (legend).ToString();

                    var common = new List<BlockAttribute>();
                    common.Add(attri);

                    int numBlock = common.Count;

                    attributesList.Add(common);

                    SubsetInfo subInfo = GetInfoFromAttributes(common);

                    CreateSubset subsetCF = new CreateSubset();
                    subsetCF.SubsetString = subInfo.SubsetString;
                    subsetCF.Input = this.Input;
                    ImageDocument output1 = new ImageDocument();
                    subsetCF.Output = output1;
                    subsetCF.Execute();
                    // In Single mode the file name carries the zero-based block index rather than
                    // a running count.
                    output1.Name = "Fragment_" + attri.BlockIndex + ".czi";
                    this.resultImages.Add(subsetCF.Output as ImageDocument);

                    this.numProcessedBlocks += numBlock;
                    legend++;
                }
            }
            #endregion

            // save
            if (autoSave)
            {
                SaveResults();
                if (this.CancellationPending) { return; }
            }
        }

        protected override void SaveToXmlCore(IXStorage storage)
        {
            storage.AddElementValue("TargetFolder", this.TargetFolder.FullName);
            storage.AddElementValue("SplitBlockMode", SplitBlockMode.ToString());
        }

        protected override void LoadFromXmlCore(IXStorage storage)
        {
            // A missing or empty entry leaves the current target folder unchanged.
            string targetFolder = storage.GetElementValue("TargetFolder", null);
            if (!string.IsNullOrEmpty(targetFolder)) TargetFolder = new DirectoryInfo(targetFolder);

            string tempName = storage.GetElementValue("SplitBlockMode", string.Empty);
            // Any stored value other than "Group", including a missing one, loads as Single mode.
            if (tempName == SplitMode.Group.ToString())
            {
                this.splitBlockMode = SplitMode.Group;
            }
            else
            {
                this.splitBlockMode = SplitMode.Single;
            }
        }
        #endregion


        /// <summary>
        /// Builds a one-based subset string such as "B(1,3)|C(1,2,1,2)" for blocks 0 and 2 that
        /// each have channels 0 and 1. Channels are appended once per block and not de-duplicated.
        /// An empty list yields "B()|C()".
        /// </summary>
        private SubsetInfo GetInfoFromAttributes(List<BlockAttribute> attributes)
        {
            string blockSubset = "B(";
            string channelSubset = "|C(";
            foreach (var attribute in attributes)
            {
                blockSubset = blockSubset + (attribute.BlockIndex + 1).ToString() + ",";
                foreach (int channelIndex in attribute.ChannelIndices)
                {
                    channelSubset = channelSubset + (channelIndex + 1).ToString() + ",";
                }
            }
            if (blockSubset.Last().Equals(','))
                blockSubset = blockSubset.Remove(blockSubset.Length - 1);
            if (channelSubset.Last().Equals(','))
                channelSubset = channelSubset.Remove(channelSubset.Length - 1);
            blockSubset = blockSubset + ")" + channelSubset + ")";
            return new SubsetInfo(blockSubset, IndexingMode.OneBased);
        }

        /// <summary>
        /// Summarises one block's sub-block bounds for grouping: its channels, how many bounds
        /// carry time, Z and tile coordinates, and where the block starts.
        /// </summary>
        private class BlockAttribute
        {
            private int blockIndex;
            private List<int> channelIndices = new List<int>();
            private List<string> channelNames = new List<string>();
            private int timeRange;
            private int stackRange;
            private int tilesRange;
            private int offsetX;
            private int offsetY;

            /// <summary>
            /// Channels are collected in first-seen order without repeats, with each name taken
            /// from the same position. The three ranges count bounds with a valid coordinate, not
            /// distinct values. With more than one tile bound, the offset comes from the bound with
            /// the smallest StartT; otherwise it comes from the first bound in the group.
            /// </summary>
            public BlockAttribute(IGrouping<int, SubsetBounds> block, Dictionary<int, string> channelDict)
            {
                blockIndex = block.Key;
                foreach (var subblockBound in block)
                {
                    if (!channelIndices.Contains(subblockBound.StartC))
                    {
                        channelIndices.Add(subblockBound.StartC);
                        channelNames.Add(channelDict[subblockBound.StartC]);
                    }
                    if (subblockBound.ValidT)
                        timeRange++;
                    if (subblockBound.ValidZ)
                        stackRange++;
                    if (subblockBound.ValidM)
                        tilesRange++;
                }
                if (tilesRange > 1)
                {
                    var tileBounds = block.OrderBy(bound => bound.StartT).ToList();
                    offsetX = tileBounds[0].StartX;
                    offsetY = tileBounds[0].StartY;
                }
                else
                {
                    var subBlocks = block.ToList();
                    offsetX = subBlocks[0].StartX;
                    offsetY = subBlocks[0].StartY;
                }
            }
            public int BlockIndex
            {
                get { return this.blockIndex; }
            }
            public List<int> ChannelIndices
            {
                get { return this.channelIndices; }
            }
            public List<string> ChannelNames
            {
                get { return this.channelNames; }
            }
            public int TimeRange
            {
                get { return this.timeRange; }
            }
            public int StackRange
            {
                get { return this.stackRange; }
            }
            public int TilesRange
            {
                get { return this.tilesRange; }
            }
            public int OffsetX
            {
                get { return this.offsetX; }
            }
            public int OffsetY
            {
                get { return this.offsetY; }
            }

            /// <summary>
            /// Two blocks match when their time, Z and tile counts are equal and every channel name
            /// of this block appears in the other. The block index and offsets are ignored, so
            /// blocks at different positions can share a fragment.
            /// </summary>
            public override bool Equals(object obj)
            {
                if (obj == null)
                    return false;
                var attr = obj as BlockAttribute;
                if ((this.timeRange != attr.TimeRange) || (this.stackRange != attr.StackRange) || (this.tilesRange != attr.TilesRange))
                {
                    return false;
                }
                foreach (string name in this.channelNames)
                {
                    if (!attr.ChannelNames.Contains(name))
                        return false;
                }
                return true;
            }

            /// <summary>
            /// The grouping code compares blocks with Equals directly and never hashes them.
            /// </summary>
            public override int GetHashCode()
            {
                return base.GetHashCode();
            }
        }



    }
}
