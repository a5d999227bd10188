/*
 * Converts a multi-block image whose blocks differ in channels and dimensions into one time
 * series. ExecuteCore builds a working document from shallow clones of the input sub-blocks and
 * merges equally named channels into one index. It then drops the block dimension by giving each
 * block, or each time point within a block, the next time index. The prepared document goes to the
 * TimeStitching subfunction, which writes the target. GetProgressInfo reports preparation as the
 * first 10 percent and maps the stitcher's progress onto the rest. InputIsCopied makes the Input
 * itself the working document, skipping copying and channel merging.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Zenlelio.Micro;
using CyriTix;
using CyriTix.View;
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.Processing
{
    /// <summary>
    /// The BlockFile function convert a multichannel block file into a normal(simple image) file that display as time stitching.
    /// </summary>
	[ImageProcessing(1, 1, AffectedImageParts.Pixels | AffectedImageParts.ImageMetadata | AffectedImageParts.ImageBounds,
        SupportedImageTypes = SupportedImageTypes.SubBlockCollection,
        CanProcessMultiBlockImages = true,
		CanProcessRois = false,
		CanProcessInPlace = false,
		CanUseDirtyHandling = false) ]
    [FunctionAttribute("BlockFileTS", "Turns a multiblock image to a homogneous multiblock Image, using TimeStitiching.")]
    public class BlockFileTS : ImageProcessingFunction1In1Out
    {
        #region Private Variables
        /// <summary>
        /// Both enum settings are forwarded unchanged to the stitcher before it runs.
        /// </summary>
        private ZHandling zHandling;
        private FillMode fillMode;
        private object addSubBlockLock = new object();

        private bool inputIsCopied = false;
        /// <summary>
        /// Set only after preparation completes, so GetProgressInfo switches to the stitcher's
        /// progress only while the stitcher works on the prepared document.
        /// </summary>
        private bool finishedPre;

        /// <summary>
        /// Holds the merged display setting of the last run; when InputIsCopied is true it is taken
        /// from the Input instead.
        /// </summary>
        private DisplaySetting setting = new DisplaySetting();
        /// <summary>
        /// Replaced at the start of each run, so it never carries blocks from an earlier run.
        /// </summary>
        private ImageDocument concatImageDocument = new ImageDocument();
        /// <summary>
        /// One stitcher instance is reused across runs and is polled for progress.
        /// </summary>
        private TimeStitching timeStitcher = new TimeStitching();
        #endregion

        #region Constructor
        /// <summary>
        /// Constructor
        /// </summary>
        public BlockFileTS()
            : base()
        {
            // Registers FillMode and ZHandling with their enum values as selectable choices.
            ImageProcessingFunctionPropertyMetadata metadata = new ImageProcessingFunctionPropertyMetadata(
              "FillMode",
              MetadataListItemCollection.ForEnum(typeof(FillMode)));
            this.Metadata.Add(metadata);

            metadata = new ImageProcessingFunctionPropertyMetadata(
              "ZHandling",
              MetadataListItemCollection.ForEnum(typeof(ZHandling)));
            this.Metadata.Add(metadata);
        }
        #endregion

        #region Public Properties

        /// <summary>
        /// FillMode
        /// </summary>
        [FunctionPropertyAttribute(FunctionPropertyCategories.Parameter)]
        public FillMode FillMode
        {
            get { return this.fillMode; }

            set
            {
                FillMode oldValue = this.fillMode;
                FillMode newValue = value;

                // Assigning the current value is allowed at any time; only an actual change is
                // refused during a run.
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
        /// ZHandling
        /// </summary>
        [FunctionPropertyAttribute(FunctionPropertyCategories.Parameter)]
        public ZHandling ZHandling
        {
            get { return this.zHandling; }

            set
            {
                ZHandling oldValue = this.zHandling;
                ZHandling newValue = value;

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

        /// <summary>
        /// If true, we use the copied original input document which we stored in setting MultiBlockString
        /// </summary>
        public bool InputIsCopied
        {
            // Not written by SaveToXmlCore, so it has to be set by code before each run that needs
            // it.
            get { return this.inputIsCopied; }
            set { this.inputIsCopied = value; }
        }

	    #endregion

        #region Protected Methods

        /// <summary>
        /// You can overwrite this method to setup whatever you need to to initialize the output
        /// image document. By default the output is an exact copy of the source document.
        /// </summary>
        /// <param name="inputImageDocument">The source image document</param>
        /// <param name="outputImageDocument">The empty target document that should contain the result of the function.</param>
        protected override void InitializeOutputImageDocumentOverride(ImageDocument inputImageDocument, ImageDocument outputImageDocument)
        {
            // Starts the output empty instead of as a copy of the source; the stitcher adds the
            // result blocks.
            outputImageDocument.SubBlocks.Clear();
        }

        /// <summary>
        /// This method is called by Execute() before ExecuteCore() to ensure that the function is runable.
        /// </summary>
        protected override void PreExecuteOverride()
        {
            base.PreExecuteOverride();
        }

        /// <summary>
        /// Returns the progress information. While the time stitching subfunction runs, its progress
        /// is mapped onto the remaining 90 percent after the pre-step.
        /// </summary>
        /// <returns>A ProgressInfo object</returns>
        public override ProgressInfo GetProgressInfo()
        {
            if (this.IsRunning && this.finishedPre && this.timeStitcher.IsRunning)
            {
                // For example, the stitcher at 50 percent gives 45 + 10 = 55, and at 100 percent
                // it gives 100.
                this.ProgressPercentage = (int)(this.timeStitcher.ProgressPercentage * 0.9);
                this.ProgressPercentage += 10;
            }

            return base.GetProgressInfo();
        }

        /// <summary>
        /// Handles the timestitching pre-step and calls the timestitching function as subfunction.
        /// </summary>
        protected override void ExecuteCore()
        {
            this.finishedPre = false;
            ImageDocument source = Input as ImageDocument;
            ImageDocument target = Output as ImageDocument;

            if (source != null)
            {
                if (this.inputIsCopied == false)
                {
                    // Blocks are added to a fresh document, so the input document's sub-block
                    // collection keeps its members.
                    this.concatImageDocument = new ImageDocument();

                    ImageSubBlockCollection inputBlocks = source.SubBlocks;
                    foreach (ImageSubBlock block in inputBlocks)
                    {
                        // Cancelling here leaves the target empty and skips the stitcher.
                        if (this.CancellationPending)
                            return;
                        this.concatImageDocument.SubBlocks.Add(block.ShallowClone());
                    }
                }
                else
                {
                    // The bound changes below then act on the Input's own blocks.
                    this.concatImageDocument = this.Input as ImageDocument;
                }

                // The list holds the same block objects as the working document, so changes made
                // through it reach that document.
                List<ImageSubBlock> subBlockList = this.concatImageDocument.SubBlocks.ToList();


                if (!this.inputIsCopied)
                {
                    // Channel indices are renumbered before grouping; the merged setting, together
                    // with a copy of the source metadata, becomes the working document's metadata.
                    setting = AdaptChannels(subBlockList);

                    this.concatImageDocument.SetMetadata(source.Metadata.Clone(false));
                    this.concatImageDocument.Metadata.DisplaySetting = setting.Clone();
                    // Recomputed so the document's bounds reflect the renumbered channels.
                    this.concatImageDocument.RecalculateBounds();
                }
                else
                {
                    // A copied input is taken to carry merged channels already, so its display
                    // setting is used as it is.
                    this.setting = this.concatImageDocument.Metadata.DisplaySetting;
                }

                
                // Groups blocks by their block index StartB in ascending order, so the time order
                // of the result follows the block order.
                var grouped = from block in subBlockList
                              group block by block.Bounds.StartB into detentionGroup
                              orderby detentionGroup.Key
                              select detentionGroup;
                

                int i = 0;
                foreach (var group in grouped)
                {
                    // A group spanning at most one time point becomes a single time point: every
                    // block in it, whatever its M, Z or S position, gets the same time index i.
                    if (group.GetBounds().SizeT <= 1)
                    {
                        List<ImageSubBlock> newSubBlockList = new List<ImageSubBlock>();
                        if (group.GetBounds().SizeM > 1)
                        {

                            newSubBlockList = (from group2 in @group
                                               orderby group2.Bounds.StartM
                                               select group2).ToList();
                        }
                        else if (group.GetBounds().SizeZ > 1)
                        {
                            newSubBlockList = (from group2 in @group
                                               orderby group2.Bounds.StartZ
                                               select group2).ToList();
                        }
                        else if (group.GetBounds().SizeS > 1)
                        {
                            newSubBlockList = (from group2 in @group
                                               orderby group2.Bounds.StartS
                                               select group2).ToList();
                        }
                        else
                        {
                            newSubBlockList.AddRange(group);
                        }

                        for (int j = 0; j < newSubBlockList.Count; j++)
                        {
                            if (this.CancellationPending)
                                return;
                            newSubBlockList[j].Bounds.StartT = i;
                            newSubBlockList[j].Bounds.SizeT = 1;
                            // Clearing B and marking it invalid removes the block dimension,
                            // leaving time as the axis that separates the former blocks.
                            newSubBlockList[j].Bounds.StartB = 0;
                            newSubBlockList[j].Bounds.SizeB = 0;
                            newSubBlockList[j].Bounds.ValidB = false;
                        }
                        i++;
                        continue;
                    }

                    // A group with several time points keeps them as separate time points, in
                    // ascending StartT order, numbered on from i; blocks sharing a StartT share
                    // the new index.
                    var innerGroup = from block in @group
                                     group block by block.Bounds.StartT into newGroup
                                     orderby newGroup.Key
                                     select newGroup;

                    foreach (var group2 in innerGroup)
                    {
                        // Example: if block 0 has time points 0 to 2 and block 1 has a single one,
                        // block 0's points become 0, 1 and 2 and block 1's becomes 3.
                        List<ImageSubBlock> newSubBlockList = group2.ToList();
                        for (int j = 0; j < newSubBlockList.Count; j++)
                        {
                            if (this.CancellationPending)
                                return;
                            newSubBlockList[j].Bounds.StartT = i;
                            newSubBlockList[j].Bounds.SizeT = 1;
                            newSubBlockList[j].Bounds.StartB = 0;
                            newSubBlockList[j].Bounds.SizeB = 0;
                            newSubBlockList[j].Bounds.ValidB = false;
                        }
                        i++;
                    }
                }
                
                // Recomputed so the document's time range covers the new indices 0 to i - 1 before
                // stitching.
                this.concatImageDocument.RecalculateBounds();

                // Set before Execute so progress reporting covers the stitcher's run.
                this.finishedPre = true;
                this.timeStitcher.Input = concatImageDocument;
                this.timeStitcher.ZHandling = this.zHandling;
                this.timeStitcher.FillMode = this.fillMode;
                this.timeStitcher.Output = target;
                // Runs the stitcher inside this function's own execution, and its result lands in
                // the target.
                this.timeStitcher.Execute();
            }

        }

        /// <summary>
        /// Write all properties of the function to an xml storage instance. Property values
        /// that equal their default value do not need to be written.   
        /// </summary>
        /// <param name="storage">To add the values to</param>
        /// <remarks>These methods can be overridden in a derived function in order to add more properties that need
        /// to be saved in the xml document.
        /// </remarks>
        protected override void SaveToXmlCore(IXStorage storage)
        {
            // Enum names are written so LoadFromXmlCore can match them as strings.
            storage.AddElementValue("FillMode", this.FillMode.ToString());
            storage.AddElementValue("ZHandling", this.ZHandling.ToString());
        }

        /// <summary>
        /// Read all properties of the function from an xml storage instance. Property values
        /// that equal their default value do not need to be read since they are already set.
        /// </summary>
        /// <param name="storage">To read the values from</param>
        /// <remarks>These methods can be overridden in a derived function in order to add more properties that need
        /// to be read from the xml document.
        /// </remarks>
        protected override void LoadFromXmlCore(IXStorage storage)
        {
            // Any missing or unrecognized FillMode text falls back to Previous. The fields are set
            // directly, bypassing the running check in the property setters.
            string valueString = storage.GetElementValue("FillMode", string.Empty);
            if (valueString == "Black")
            {
                this.fillMode = FillMode.Black;
            }
            else
            {
                this.fillMode = FillMode.Previous;
            }

            // Any missing or unrecognized ZHandling text falls back to CollapseCenterPlane.
            valueString = storage.GetElementValue("ZHandling", string.Empty);
            if (valueString == "Expand")
            {
                this.zHandling = ZHandling.Expand;
            }
            else if (valueString == "CollapseEdf")
            {
                this.zHandling = ZHandling.CollapseEdf;
            }
            else
            {
                this.zHandling = ZHandling.CollapseCenterPlane;
            }
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Merges channels by name. The first channel setting of each name is kept, in order of
        /// first appearance, and every block's StartC is rewritten to that channel's new position.
        /// For channels A, B, A, a block at StartC 2 moves to 0 and the second A setting is
        /// dropped. Blocks are changed in place. The returned setting is a clone of the source
        /// display setting that holds only the merged channels.
        /// </summary>
        private DisplaySetting AdaptChannels(List<ImageSubBlock> inputBlocks)
        {
            ImageDocument source = this.Input as ImageDocument;
            List<ChannelSetting> allChannels = new List<ChannelSetting>();
            foreach (ChannelSetting channel in source.Metadata.DisplaySetting.Channels)
            {
                allChannels.Add(channel);
            }

            DisplaySetting displaySetting = source.Metadata.DisplaySetting.Clone();
            displaySetting.Channels.Clear();

            // GroupBy yields groups in the order their keys first appear, which fixes the new
            // channel order.
            IEnumerable<ChannelSetting> distinctRows =
                from cs in allChannels
                group cs by cs.Name into csGroup
                select csGroup.First();

            Dictionary<string, int> newChannelOrderDictionary = new Dictionary<string, int>();
            int index = 0;
            foreach (ChannelSetting cs in distinctRows)
            {
                displaySetting.Channels.Add(cs);
                // Names are unique after the grouping, so Add never meets a duplicate key.
                newChannelOrderDictionary.Add(cs.Name, index);
                index++;
            }

            for (int i = 0; i < inputBlocks.Count; i++)
            {
                int currentC = inputBlocks[i].Bounds.StartC;
                // The old index is resolved through the source's channel list, so StartC has to be
                // a valid position in that list.
                string channelName = source.Metadata.DisplaySetting.Channels[currentC].Name;
                int newC = newChannelOrderDictionary[channelName];
                inputBlocks[i].Bounds.StartC = newC;
            }

            return displaySetting;
        }
        #endregion
  
    }
}
