/*
 * Joins the image fragments in a folder into one image and then stitches that image over time. The
 * folder must hold a "Boundsinfo" file and fragments named Fragment_0.czi, Fragment_1.czi and so
 * on. ExecuteCore opens every fragment and pools their sub-blocks. It then renumbers each
 * sub-block's channel by channel name, and restores each sub-block's original block index and X/Y
 * position from the info file. Shallow clones of the sub-blocks go into one document, which a
 * fresh BlockFileTS stitches straight into this function's Output. The inputImageDocuments list,
 * infoStorage and isSingle are filled by GetInfoAndImageDocs and read by the later steps, so that
 * method must run first.
 */
namespace Zenlelio.Micro.Processing
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using Zenlelio.Micro.Application;
    using Zenlelio.Micro.Document;
    using CyriTix;
    using CyriTix.View;
    using Zenlelio.Micro.Metadata;
    using Zenlelio.Micro.Reflection;
    using Zenlelio.Micro.Utilities;

    /// <summary>
    /// A function to concatenate images of a folder. Used for TimeStitching, where you need one file of generally homogenous blocks. The folder must contain a meta-file as created by the split into homogenous blocks-function. The metadata from the first file of the folder are used for the concatenated file.
    /// </summary>
    [Function("BlockFolderTS", "Concatenates blocks from a folder to a homogneous Image, using TimeStitiching.")]
    [ImageProcessing(SupportedImageTypes = SupportedImageTypes.IImage, CanProcessMultiBlockImages = true, CanProcessRois = false, CanProcessInPlace = false, CanUseDirtyHandling = false)]
    public class BlockFolderTS : ImageProcessingFunction
    {
        /// <summary>
        /// Folder used when no input folder has been set: the platform's common documents folder,
        /// resolved once per process.
        /// </summary>
        private static readonly DirectoryInfo DefaultPath = new DirectoryInfo(ApplicationEnvironment.Instance.GetFolderPath(SpecialFolder.CommonDocuments));
        
        private List<ImageDocument> inputImageDocuments = new List<ImageDocument>();
        /// <summary>
        /// Holds the loaded info file; its root element is named "infos".
        /// </summary>
        private XStorage infoStorage = new XStorage("infos");
        private DirectoryInfo inputFolder = DefaultPath;
        private ZHandling zHandling;
        private FillMode fillMode;
        /// <summary>
        /// True when the info file's SplitMode is "Single". It selects how AdaptBoundsWithInfos
        /// finds the info entry for each sub-block.
        /// </summary>
        private bool isSingle;
        /// <summary>
        /// Becomes true once all sub-blocks are gathered. From then on GetProgressInfo reports the
        /// stitcher's progress.
        /// </summary>
        private bool finishedPre = false;
        private object addSubBlockLock = new object();
        /// <summary>
        /// Replaced by a new instance at the start of every run, so no progress or state carries
        /// over from an earlier execution.
        /// </summary>
        private BlockFileTS stitcher = new BlockFileTS();
        
        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="BlockFolderTS"/> class.
        /// </summary>
        public BlockFolderTS()
        {
            // Registers the enum values of FillMode and ZHandling as list metadata, so these two
            // parameters offer exactly those choices.
            var fillModeMetadata = new ImageProcessingFunctionPropertyMetadata("FillMode", MetadataListItemCollection.ForEnum(typeof(FillMode)));
            this.Metadata.Add(fillModeMetadata);
            var zhandlingMetadata = new ImageProcessingFunctionPropertyMetadata("ZHandling", MetadataListItemCollection.ForEnum(typeof(ZHandling)));
            this.Metadata.Add(zhandlingMetadata);
        }

        #endregion
        
        #region Public Properties

        /// <summary>
        /// Gets or sets the output.
        /// </summary>
        /// <value>
        /// The output.
        /// </value>
        [FunctionPropertyAttribute(FunctionPropertyCategories.PrimaryOutputImage)]
        public virtual IImage Output
        {
            get
            {
                // The single output lives in slot 0 of OutputImages.
                return this.OutputImages.GetItemSafe(0);
            }

            set
            {
                // Raises the change notification only when SetItemSafe reports that the slot was
                // actually updated.
                if (this.OutputImages.SetItemSafe(0, value))
                {
                    this.OnPropertyChanged("Output");
                }
            }
        }

        /// <summary>
        /// Gets or sets the input folder.
        /// </summary>
        /// <value>
        /// The input folder.
        /// </value>
        [FunctionPropertyAttribute(FunctionPropertyCategories.Parameter, 3)]
        public DirectoryInfo InputFolder
        {
            get
            {
                // Never returns null: a null folder falls back to DefaultPath.
                return this.inputFolder ?? DefaultPath;
            }

            set
            {
                this.inputFolder = value;
            }
        }

        /// <summary>
        /// Gets or sets the fill mode.
        /// </summary>
        /// <value>
        /// The fill mode.
        /// </value>
        [FunctionPropertyAttribute(FunctionPropertyCategories.Parameter)]
        public FillMode FillMode
        {
            get
            {
                return this.fillMode;
            }

            set
            {
                var oldValue = this.fillMode;
                var newValue = value;
                // Assigning the current value is a no-op even while running. Only a real change
                // during a run throws.
                if (oldValue != newValue)
                {
                    if (this.IsRunning)
                    {
                        throw new InvalidOperationException("You may not change the function parameters while the function is running.");
                    }

                    this.fillMode = newValue;
                }
            }
        }

        /// <summary>
        /// Gets or sets the Z-handling.
        /// </summary>
        /// <value>
        /// The Z handling.
        /// </value>
        [FunctionPropertyAttribute(FunctionPropertyCategories.Parameter)]
        public ZHandling ZHandling
        {
            get
            {
                return this.zHandling;
            }

            set
            {
                var oldValue = this.zHandling;
                var newValue = value;
                if (oldValue != newValue)
                {
                    if (this.IsRunning)
                    {
                        throw new InvalidOperationException("You may not change the function parameters while the function is running.");
                    }

                    this.zHandling = newValue;
                }
            }
        }

        #endregion

        #region Overrides

        /// <inheritdoc />
        protected override void InitializeOutputImageDocumentOverride(ImageDocument inputImageDocument, ImageDocument outputImageDocument)
        {
            outputImageDocument.SubBlocks.Clear(); // Clear the sub-blocks in order to not influence the bounds calculation.
        }

        /// <inheritdoc />
        protected override void PreExecuteOverride()
        {
            base.PreExecuteOverride();
            // Reads the backing field, so a folder explicitly set to null is rejected here even
            // though the property getter would fall back to DefaultPath.
            if (inputFolder == null)
            {
                throw ProcessingExceptionHelper.MissingParameter(this.Name, "InputFolder");
            }
        }

        /// <inheritdoc/>
        public override ProgressInfo GetProgressInfo()
        {
            // Until finishedPre is set, the base progress is reported unchanged. After that,
            // stitcher progress is scaled into 5–100. For example, a stitcher at 50 gives
            // (int)47.5 = 47, plus 5 = 52.
            if (this.IsRunning && this.finishedPre && this.stitcher.IsRunning)
            {
                ProgressPercentage = (int)(stitcher.ProgressPercentage * 0.95);
                ProgressPercentage += 5;
            }

            return base.GetProgressInfo();
        }

        /// <inheritdoc />
        protected override void ExecuteCore()
        {
            finishedPre = false;

            // A new stitcher per run keeps its IsRunning and progress separate from any earlier
            // run.
            stitcher = new BlockFileTS();
            GetInfoAndImageDocs();
            if (CancellationPending)
            {
                return;
            }

            // With zero fragments (NumFragments missing or 0) nothing is produced, and the later
            // code never indexes inputImageDocuments[0].
            if (this.inputImageDocuments.Count > 0)
            {
                List<ImageSubBlock> subBlocks = new List<ImageSubBlock>();
                foreach (var imageDocument in this.inputImageDocuments)
                {
                    if (CancellationPending)
                    {
                        return;
                    }

                    // The pooled list keeps document order, then each document's sub-block order.
                    // AdaptChannels and AdaptBoundsWithInfos walk it by a running index that
                    // relies on exactly this order.
                    subBlocks.AddRange(imageDocument.SubBlocks);
                }

                // Must run before metadata is set, because the stitcher uses this merged display
                // setting to find each sub-block's channel.
                DisplaySetting adaptedChannels = this.AdaptChannels(subBlocks);

                // Runs exactly once per run. A second pass would add the stored X/Y offsets to
                // mosaic tiles twice.
                AdaptBoundsWithInfos(subBlocks);

                if (CancellationPending)
                {
                    return;
                }

                var singlesImage = new ImageDocument();
                ProgressMessage = "Concat singles to one image for Time Stitchig.";

                foreach (var imageSubBlock in subBlocks)
                {
                    if (CancellationPending)
                    {
                        return;
                    }

                    // Shallow clones go into the combined document, so the fragment documents keep
                    // their own sub-block collections.
                    singlesImage.SubBlocks.Add(imageSubBlock.ShallowClone());
                }

                finishedPre = true;

                // Metadata comes from the first fragment, and its display setting is replaced by
                // the merged channel list.
                singlesImage.SetMetadata(this.inputImageDocuments[0].Metadata.Clone());
                singlesImage.Metadata.DisplaySetting = adaptedChannels.Clone();
                // Bounds are recalculated after all sub-blocks are added so that the combined
                // extent covers every restored position.
                singlesImage.RecalculateBounds();
                ProgressMessage = "Time Stitch concated image.";

                stitcher.Input = singlesImage;
                // The stitcher writes directly into this function's Output image.
                stitcher.Output = this.Output;
                // Marks the input as already a copy, since singlesImage is built fresh for this
                // run.
                stitcher.InputIsCopied = true;
                stitcher.ZHandling = zHandling;
                stitcher.FillMode = fillMode;
                stitcher.Execute();
            }
        }

        /// <inheritdoc/>
        protected override void SaveToXmlCore(IXStorage storage)
        {
            // Enums are saved by name with ToString. LoadFromXmlCore compares against these same
            // names.
            storage.AddElementValue("InputFolder", this.InputFolder.FullName);
            storage.AddElementValue("FillMode", this.FillMode.ToString());
            storage.AddElementValue("ZHandling", this.ZHandling.ToString());
        }

        /// <inheritdoc/>
        protected override void LoadFromXmlCore(IXStorage storage)
        {
            string path = storage.GetElementValue("InputFolder", null);
            // A missing or empty path leaves the current folder unchanged.
            if (!string.IsNullOrEmpty(path))
            {
                this.InputFolder = new DirectoryInfo(path);
            }

            string value = storage.GetElementValue("FillMode", string.Empty);
            // Any value other than "Black", including a missing element, loads as Previous.
            if (value == "Black")
            {
                this.fillMode = FillMode.Black;
            }
            else
            {
                this.fillMode = FillMode.Previous;
            }

            value = storage.GetElementValue("ZHandling", string.Empty);
            if (value == "Expand")
            {
                this.zHandling = ZHandling.Expand;
            }
            else if (value == "CollapseEdf")
            {
                this.zHandling = ZHandling.CollapseEdf;
            }
            else
            {
                // Any value other than "Expand" or "CollapseEdf", including a missing one, loads
                // as CollapseCenterPlane.
                this.zHandling = ZHandling.CollapseCenterPlane;
            }
        }
        #endregion

        /// <summary>
        /// Fills inputImageDocuments, infoStorage and isSingle for the rest of the run. The list is
        /// cleared first, so documents from a previous run are not reused.
        /// </summary>
        private void GetInfoAndImageDocs()
        {
            this.inputImageDocuments.Clear();
            // Only the first file matching "Boundsinfo*" is used. Without one, the run stops with
            // an exception.
            string[] infoFiles = Directory.GetFiles(this.inputFolder.ToString(), "Boundsinfo*");
            if(infoFiles.Length <= 0)
            {
                throw new ArgumentException("The selected folder does not contain an info-file. You need an info-file as created by the 'Split into homogenous blocks' function.");
            }

            this.infoStorage.Load(infoFiles[0]);
            // A missing SplitMode element counts as "Single".
            if (this.infoStorage.GetElementValue("SplitMode", "Single") == "Single")
            { 
                isSingle = true; 
            }
            else 
            { 
                isSingle = false; 
            }
            // Fragments are expected as consecutive numbers 0 to NumFragments−1. One missing file
            // aborts the run instead of skipping it.
            int length = this.infoStorage.GetElementValue("NumFragments", 0);
            for (int i = 0; i < length; i++)
            {
                if (this.CancellationPending)
                {
                    return;
                }

                string filename = this.inputFolder.ToString() + "\\Fragment_" + i.ToString() + ".czi";
                if (!File.Exists(filename))
                {
                    throw ProcessingExceptionHelper.AlgorithmicProblem(this.Name, "Fragment_" + i.ToString() + ".czi cannot be found.");
                }
                
                ImageDocument imageDocument = new ImageDocument();
                imageDocument.Open(filename, true);
                this.inputImageDocuments.Add(imageDocument);
            }
        }

        /// <summary>
        /// Builds one channel list from all fragments, keeping the first ChannelSetting seen for
        /// each name, in order of first appearance. Each sub-block's StartC is then rewritten to
        /// its channel's position in that list. For example, fragments with channels [A,B] and
        /// [B,C] give A=0, B=1, C=2. A sub-block of the second fragment with StartC 0 (that is, B)
        /// becomes 1.
        /// </summary>
        private DisplaySetting AdaptChannels(List<ImageSubBlock> subblocks)
        {
            #region One DisplaySetting from all in list and in subblocks:
            /* The channels often differ in order and/or number in the created fragments.
             * Within the fragments, the StartC is fine, but in the BlockFile we use the DisplaySetting for stitching. Thus the channel number will be fine if it is right within the DisplaySetting and the StartCs of the subblocks are fixed according to new channel order.
             */
            List<ChannelSetting> displaySettings = new List<ChannelSetting>();

            foreach (ImageDocument document in this.inputImageDocuments)
            {
                foreach (ChannelSetting channel in document.Metadata.DisplaySetting.Channels) { displaySettings.Add(channel); }
            }

            // Cloned from the first fragment so all other display properties come from it. Only
            // the channel list is rebuilt.
            DisplaySetting newDisplaySetting = this.inputImageDocuments[0].Metadata.DisplaySetting.Clone();
            newDisplaySetting.Channels.Clear(); // Should not be nessessary, but the output on this point will be on the interesting subdoc, thus cleaning out the wrong channels.

            // From http://stackoverflow.com/questions/10988522/linq-distinct-on-collection-based-on-properties
            var grouped = displaySettings.GroupBy(cs => cs.Name, (key, group) => group.First());

            Dictionary<string, int> channelIndicesFromNames = new Dictionary<string, int>();
            int i = 0;

            foreach (ChannelSetting channel in grouped)
            {
                newDisplaySetting.Channels.Add(channel);
                channelIndicesFromNames.Add(channel.Name, i);
                i++;
            }
            #endregion

            // Walks the pooled list in step with the documents, so its order must match the order
            // in which ExecuteCore built it.
            int subBlocksIndex = 0;
            foreach (ImageDocument document in this.inputImageDocuments)
            {
                foreach (ImageSubBlock subBlock in document.SubBlocks)
                {
                    #region Get channels of the relevant subBlock, use names to get new ChannelIndex, rewritte StartC
                    /* The document used for stitching uses the display setting to check for the existance of the channel in the subblocks. In each channel, only the subblocks with the specified index are taken into account.
                     * Thus it is important to have each document with the input subblocks in each channel. Also, if the information for the channel name is in the SetIndexMemberIndex information of the subblock, we need to write this here too...
                     * 
                     * Important: The channel settings of the input channels are representated in the output.
                     */
                    int index = subblocks[subBlocksIndex].Bounds.StartC;
                    // The old StartC is resolved through the sub-block's own fragment's channel
                    // list, because the same index means different channels in different
                    // fragments.
                    string name = document.Metadata.DisplaySetting.Channels[index].Name;
                    int newIndex = channelIndicesFromNames[name];

                    subblocks[subBlocksIndex].Bounds.StartC = newIndex;

                    subBlocksIndex++;
                    #endregion
                }
            }

            return newDisplaySetting;
        }

        /// <summary>
        /// Overwrites StartB with the stored WasBlock value and sets StartX/StartY from the
        /// fragment's info entry. Entries or values that are missing read as 0.
        /// </summary>
        private void AdaptBoundsWithInfos(List<ImageSubBlock> subblocks)
        {
            /*
             * Adapt the bounds to the informations of the split document.
             * Single: StartB of single files is known from info-files. 
             * Mosaic: StartB of a whole mosaic is known, thus individual tile sizes and positions are independent of this. Group the subblocks of a file by their StartB and adapt these.
             */
            if (isSingle)
            {
                int i = 0;
                int sb = 0;
                foreach (ImageDocument document in this.inputImageDocuments)
                {
                    if (this.CancellationPending)
                    {
                        return;
                    }

                    // Single mode: each fragment has one entry, "B0", named by fragment file name,
                    // and that entry applies to all of the fragment's sub-blocks.
                    IXStorage fragmentStorage = infoStorage.GetElement("Fragment_" + i.ToString() + ".czi");
                    var childStorage = fragmentStorage.GetElement("B0");
                    int wasBlock = childStorage.GetElementValue("WasBlock", 0);
                    int startX = childStorage.GetElementValue("StartX", 0);
                    int startY = childStorage.GetElementValue("StartY", 0);

                    // Several M indices mean a mosaic. Tile positions are relative, so the stored
                    // offset is added: a tile at StartX 512 with offset 1000 ends at 1512.
                    // Otherwise every sub-block is placed directly at the stored position.
                    if (document.Bounds.SizeM > 1)
                    {
                        for (int j = 0; j < document.SubBlocks.Count; j++)
                        {
                            subblocks[sb].Bounds.StartB = wasBlock;
                            subblocks[sb].Bounds.StartX += startX; // These two are needed because single tiles of a mosaic are written independently and StartX/Y is the position within this tile. Thus we add the starting postions, which is the offset used to get to the next coordinate.
                            subblocks[sb].Bounds.StartY += startY;
                            sb++;
                        }
                    }
                    else
                    {
                        for (int j = 0; j < document.SubBlocks.Count; j++)
                        {
                            subblocks[sb].Bounds.StartB = wasBlock;
                            subblocks[sb].Bounds.StartX = startX;
                            subblocks[sb].Bounds.StartY = startY;
                            sb++;
                        }
                    }
                    i++;
                }
            }
            else
            {
                int i = 0;
                foreach (ImageDocument document in this.inputImageDocuments)
                {
                    if (this.CancellationPending)
                    {
                        return;
                    }

                    // Mosaic split: a fragment holds several blocks. Sub-blocks are grouped by
                    // their current StartB in ascending order, and each group reads entry "B" plus
                    // that index.
                    IXStorage fragmentStorage = infoStorage.GetElement("Fragment_" + i.ToString() + ".czi");
                    // The grouping reads StartB before the loop below overwrites it with WasBlock
                    // values.
                    var subBlockList = document.SubBlocks.ToList();

                    var groupedSubBlocks = from block in subBlockList
                                           group block by block.Bounds.StartB into convertedBlocks
                                           orderby convertedBlocks.Key
                                           select convertedBlocks;

                    foreach (var grouping in groupedSubBlocks)
                    {
                        IXStorage childStorage = fragmentStorage.GetElement("B" + grouping.Key.ToString());
                        int wasBlock = childStorage.GetElementValue("WasBlock", 0);
                        int startX = childStorage.GetElementValue("StartX", 0);
                        int startY = childStorage.GetElementValue("StartY", 0);

                        if (grouping.GetBounds().SizeM > 1)
                        {
                            // Writes to each sub-block of the group itself, so the order of the
                            // pooled list does not matter here.
                            foreach (var subBlock in grouping)
                            {
                                subBlock.Bounds.StartB = wasBlock;
                                subBlock.Bounds.StartX += startX; // these two are needed because single tiles of a mosaic are written independently and StartX/Y is the position within this tile. Thus we add the starting postions, which is the offset used to get to the next coordinate.
                                subBlock.Bounds.StartY += startY;
                            }
                        }
                        else
                        {
                            foreach (var subBlock in grouping)
                            {
                                subBlock.Bounds.StartB = wasBlock;
                                subBlock.Bounds.StartX = startX;
                                subBlock.Bounds.StartY = startY;
                            }
                        }
                    }

                    i++;
                }
            }
        }
    }
}
