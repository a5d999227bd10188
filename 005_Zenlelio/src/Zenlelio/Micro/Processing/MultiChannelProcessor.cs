using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using CyriTix;
using CyriTix.Primitives;
using Zenlelio.Micro.Processing.Components;
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.Processing
{
    /// <summary>
    /// Runs one sub-function per channel (or copies the channel) and gathers the single-channel
    /// results as consecutive channels of the first output document.
    /// </summary>
    public class MultiChannelProcessor : ImageProcessingFunction
    {
        #region Private Members
        List<MultiChannelInfo> multiChannelInfos;
        ObservableCollection<ImageDocument> outputImages = new ObservableCollection<ImageDocument>();
        #endregion

        #region Public Properties
        public List<MultiChannelInfo> MultiChannelInfos
        {
            get { return multiChannelInfos; }
            set { multiChannelInfos = value; }
        }

        public ObservableCollection<ImageDocument> OutputImages
        {
            get { return outputImages; }
        }
        #endregion

        #region Constructor
        public MultiChannelProcessor()
        {
        }
        #endregion

        /// <summary>
        /// OutputImages must hold at least one document; channel results are only ever merged into
        /// OutputImages[0].
        /// </summary>
        protected override void ExecuteCore()
        {
            if (MultiChannelInfos.Count <= 0)
                return;

            // subCount counts the channels that are processed or copied, so each step adds about
            // 100 / subCount percent; with 3 such channels each adds 33, giving 99 in all because
            // of integer truncation.
            int subCount = 0;
            for (int index = 0; index < multiChannelInfos.Count; index++)
            {
                if (multiChannelInfos[index].ProcessingMode != ChannelProcessingMode.SkipChannel)
                    ++subCount;
            }

            // Display channels are rebuilt from scratch, one per kept channel, in the order of
            // MultiChannelInfos.
            OutputImages[0].Metadata.DisplaySetting.Channels.Clear();

            // newChannel numbers the output channels densely; skipped channels leave no gap, so
            // source channels 0, 2, 3 become output channels 0, 1, 2.
            int newChannel = 0;

            for (int index = 0; index < multiChannelInfos.Count; index++)
            {
                if (multiChannelInfos[index].ProcessingMode == ChannelProcessingMode.ProcessChannel)
                {
                    ImageProcessingFunction function = multiChannelInfos[index].Function;

                    // set output images of sub function to array of correct size
                    ObservableCollection<IImage> cloneArray = new ObservableCollection<IImage>();
                    // The sub-function gets fresh documents, one per overall output, so its
                    // results can be moved into the overall output afterwards.
                    for (int index2 = 0; index2 < OutputImages.Count; index2++)
                        cloneArray.Add(new ImageDocument());

                    function.SetOutputImages(cloneArray);

                    // adjust the subfunctions roi according the the multichannel info 
                    ImageDocument input = function.GetInputImages()[0] as ImageDocument;
                    // The ROI is cut down to the single channel ChannelNumber, so the sub-function
                    // sees only that channel.
                    SubsetBounds roiBounds = input.Bounds.Clone();
                    roiBounds.StartC = multiChannelInfos[index].ChannelNumber;
                    roiBounds.SizeC = 1;

                    function.RoiBounds = roiBounds;
                    // No exterior is kept, so the result holds just the ROI and not the rest of
                    // the image.
                    function.RoiExterior = RoiExterior.None;

                    RunSubFunction(function);

                    // merge back the result
                    MergeOutputsToOverallOutputs(OutputImages, cloneArray[0], newChannel++, multiChannelInfos[index].ChannelNumber);
                    this.ProgressPercentage += (int)(100f / subCount);
                }
                else if (multiChannelInfos[index].ProcessingMode == ChannelProcessingMode.CopyChannel)
                {
                    // Copy mode does the same channel cut as process mode, but with a plain copy
                    // instead of the configured function.
                    CopyImageFlat copyImage = new CopyImageFlat();
                    // Only the input image of the configured function is used here; the function
                    // itself is not run.
                    copyImage.Input = multiChannelInfos[index].Function.GetInputImages()[0];
                    copyImage.Output = new ImageDocument();

                    // adjust the subfunctions roi according the the multichannel info 
                    ImageDocument input = copyImage.Input as ImageDocument;
                    SubsetBounds roiBounds = input.Bounds.Clone();
                    roiBounds.StartC = multiChannelInfos[index].ChannelNumber;
                    roiBounds.SizeC = 1;

                    copyImage.RoiBounds = roiBounds;
                    copyImage.RoiExterior = RoiExterior.None;

                    RunSubFunction(copyImage);

                    // merge back the result
                    MergeOutputsToOverallOutputs(OutputImages, copyImage.Output, newChannel++, multiChannelInfos[index].ChannelNumber);
                    this.ProgressPercentage += (int)(100f / subCount);

                }
            }

            // Once all sub-blocks are added, bounds are recalculated and change notifications
            // raised, so listeners see the finished multi-channel image and not each step.
            foreach (ImageDocument doc in OutputImages)
            {
                if (doc != null)
                {
                    doc.RecalculateBounds();
                    doc.RaiseDataChanged();
                    doc.SetModified();
                }
            }
        }

        /// <summary>
        /// Moves the sub-blocks of addImage into outputImages[0] under channel newChannelIndex and
        /// copies the display setting of originalChannelIndex to it. addImage must be an
        /// ImageDocument.
        /// </summary>
        private static void MergeOutputsToOverallOutputs(ObservableCollection<ImageDocument> outputImages, object addImage, int newChannelIndex, int originalChannelIndex)
        {
            ImageDocument dest = outputImages[0];
            ImageDocument src = addImage as ImageDocument;

            // bring the channel index of added image accessors to their new location
            // in the dest array. Just update the "StartC" parameter
            foreach (var imageAccessor in src.SubBlocks)
            {
                // The sub-block keeps its pixels and other coordinates; only its channel index
                // moves to the output position.
                imageAccessor.Bounds.StartC = newChannelIndex;
                outputImages[0].SubBlocks.Add(imageAccessor);
            }

            // display settings
            {
                // The source is indexed by its original channel number, so its display channels
                // must still cover that index.
                var tmpChannelSetting = src.Metadata.DisplaySetting.Channels[originalChannelIndex].Clone();
                {
                    // The setting is only stored when the list is grown; if dest already has an
                    // entry at newChannelIndex, that entry stays as it was.
                    if (dest.Metadata.DisplaySetting.Channels.Count - 1 < newChannelIndex)
                    {
                        // Example: with 1 channel in dest and newChannelIndex 2, two placeholder
                        // entries are added and the last is then replaced.
                        int numberOfChannelsToBeAdded = newChannelIndex - dest.Metadata.DisplaySetting.Channels.Count + 1;
                        for (int dummyIndex = 0; dummyIndex < numberOfChannelsToBeAdded; dummyIndex++)
                        {
                            dest.Metadata.DisplaySetting.Channels.Add(new CyriTix.View.ChannelSetting());
                        }
                        dest.Metadata.DisplaySetting.Channels[newChannelIndex] = tmpChannelSetting;
                    }
                }
            }
        }
    }










    /// <summary>
    /// This function fuses a previously created subset image document back into the output image document.
    /// The part of the output that is replaced is given by the subset string, which by default is taken
    /// from the metadata of the input subset image document.
    /// </summary>
    [Function("FuseSubset", "Fuse a previously created subset ImageDocument into the output document.")]
    public class FuseSubset : ImageProcessingFunction1In1Out, IDynamicMetadata
    {
        #region Private fields

        /// <summary>
        /// Defines a different subset from the RoiBounds
        /// </summary>
        private string subsetString;

        /// <summary>
        /// The part of the output that the subset covers; its X/Y origin shifts each tile into
        /// place in PreExecute2d.
        /// </summary>
        private SubsetBounds clippedBounds;

        /// <summary>
        /// ImageAccessorcollection of subset.
        /// </summary>
        private ImageAccessorCollection resultingimageAccessorcollection;

        /// <summary>
        /// Do not set SubsetString if fuse shall do execute the correct part
        /// to restore the input image. This is necessary if the subsetstring
        /// has been changed in ParameterSetup (PropertyGrid).
        /// </summary>
        private bool setSubsetStringOnNextUpdateMetadata = false;

        static FuseSubset()
        {
            var cc = DataCheck.GetClassChecks(typeof(FuseSubset));
            // A null SubsetString fails the parameter check; an empty one falls back to the base
            // output accessors.
            cc.AddPropertyCheck("SubsetString",
                (value) => value != null,
                (name, value) => ProcessingExceptionHelper.MissingParameter(name, "SubsetString"));
        }

        #endregion // private fields
        // constructor and destructor
        #region public constructor

        /// <summary>
        /// Initializes a new instance of the FuseSubset class.
        /// </summary>
        public FuseSubset()
            : base()
        {
            this.TileMode = Image2dTileMode.Horizontal;
            this.Metadata.Add(new FunctionPropertyMetadata("SubsetString"));
        }
        #endregion // end of public constructor

        // properties
        #region public properties

        /// <summary>
        /// Gets or sets the subset string.
        /// "C(0-4); V(6, 7)" means "Don't copy out of C = 5 and V = 8"
        /// </summary>
        [FunctionProperty]
        public String SubsetString
        {
            get { return subsetString; }
            set { subsetString = value; setSubsetStringOnNextUpdateMetadata = false; }
        }
        #endregion // end of public properties

        #region public methods
        public override bool SupportsInputPixelType(PixelType pixelType)
        {
            return true;
        }
        public virtual void UpdateMetadata()
        {
            if (setSubsetStringOnNextUpdateMetadata)
                SetSubsetStringFromInput();
        }
        #endregion
        // member methods
        #region private member methods
        protected override void OnInputChanged()
        {
            base.OnInputChanged();
            // update SubsetString in UpdateMetadata
            setSubsetStringOnNextUpdateMetadata = true;
        }
        /// <summary>
        /// Initializes the output image document overriden.
        /// </summary>
        /// <param name="inputImageDocument">The input image document.</param>
        /// <param name="outputImageDocument">The output image document.</param>
        protected override void InitializeOutputImageDocumentOverride(ImageDocument inputImageDocument, ImageDocument outputImageDocument)
        {
            // this has to be done for all in out image documents
            if (outputImageDocument != inputImageDocument)
            {
                // Pyramid sub-blocks of the output are removed before the subset part is replaced.
                outputImageDocument.RemovePyramidSubblocks(true, true);

                // The subset string is read as one-based.
                SubsetInfo subsetInfo = new SubsetInfo(SubsetString, IndexingMode.OneBased);

                // change to only copy subset
                resultingimageAccessorcollection = CreateSubsetFlat.BuildSubsetImageCollection(outputImageDocument, outputImageDocument, subsetInfo);

                // calculate the clipped bounds
                clippedBounds = CreateSubsetFlat.GetClippedBounds(outputImageDocument, subsetInfo);
                // Input metadata is merged into the existing output metadata instead of replacing
                // it, so the rest of the larger document keeps its metadata.
                outputImageDocument.Metadata.Merge(inputImageDocument.Metadata.Clone(true));
            }
        }

        /// <summary>
        /// Input tiles are at subset origin 0; adding the ROI offset writes each tile at its place
        /// in the larger output. For example a subset starting at X 100 sends input X 0 to output X
        /// 100.
        /// </summary>
        protected override void PreExecute2d(TileContext tileContext)
        {
            base.PreExecute2d(tileContext);

            System.Windows.Int32Rect subsetRoi = this.clippedBounds.GetRoi();
            int x = subsetRoi.X;
            int y = subsetRoi.Y;

            // create the output rect from input rect (plus the subset offset)
            tileContext.OutputRect = new System.Windows.Int32Rect(tileContext.InputRect.X + x,
                                                                  tileContext.InputRect.Y + y,
                                                                  tileContext.InputRect.Width,
                                                                  tileContext.InputRect.Height);


        }

        protected override void Execute2d(Image2d inputImage, Image2d outputImage, TileContext tileContext)
        {
            // Copy the inputImage to outputimage according to TileRects
            Zenlelio.Micro.Processing.Primitives.Copy2d copy = new Zenlelio.Micro.Processing.Primitives.Copy2d();
            // The output tile takes the input tile size; the two differ only in offset.
            outputImage.Initialize(tileContext.InputRect.Width, tileContext.InputRect.Height, inputImage.PixelType);
            copy.ExecuteSite = this.ExecuteSite;
            copy.Execute(inputImage, outputImage);
            copy.ExecuteSite = null;

        }

        /// <summary>
        /// Only the sub-blocks inside the subset are written when a subset string is set.
        /// </summary>
        protected override ImageAccessorCollection[] GetOutputSubsetImageAccessors()
        {
            if (string.IsNullOrEmpty(this.SubsetString))
                return base.GetOutputSubsetImageAccessors();

            return new ImageAccessorCollection[] { this.resultingimageAccessorcollection };
        }
        #endregion

        #region IDynamicMetadata implementation

        private void SetSubsetStringFromInput()
        {
            ImageDocument inputDocument = this.Input as ImageDocument;

            string subsetString = GetSubsetString(inputDocument);

            this.SubsetString = subsetString;
        }

        public static string GetSubsetString(ImageDocument subsetImage)
        {
            string value = null;
            // Returns null when there is no document or no SubsetString attribute.
            if (subsetImage != null && subsetImage.Metadata.CustomAttributes.Contains("SubsetString"))
                value = subsetImage.Metadata.CustomAttributes["SubsetString"];
            return value;
        }
        #endregion

    }

    /// <summary>
    /// Leaves PostExecuteOverride empty, so the base post-execution step does not run for this
    /// type.
    /// </summary>
    public class MultiFuse : FuseSubset
    {
        protected override void PostExecuteOverride()
        {
        }
    }


    /// <summary>
    /// This function generates a new output image document from an input image document.
    /// Only the region of interest part (subset) of the input image will be used for the result.
    /// The new output image document is generated with a new bounding box which depends on the
    /// size of the subset and the increment definition (stride).
    /// </summary>
    [Function("CreateSubsetImage", "Creates a subset of an image")]
    [ImageProcessing(1, 1, AffectedImageParts.ImageBounds,
                     SupportedImageTypes = SupportedImageTypes.ImageDocument,
                     CanProcessInPlace = true)]
    public class CreateSubsetFlat : ImageProcessingFunction1In1Out
    {
        #region Private fields

        /// <summary>
        /// Defines a different subset from the RoiBounds
        /// </summary>
        private string subsetString = String.Empty;

        /// <summary>
        /// ImageAccessorcollection of subset.
        /// </summary>
        private ImageAccessorCollection resultingimageAccessorcollection;

        private SubsetBounds clippedBounds;
        #endregion

        #region public contructor

        /// <summary>
        /// Initializes a new instance of the CreateSubsetFlat class.
        /// </summary>
        public CreateSubsetFlat()
            : base()
        {
            this.TileMode = Image2dTileMode.Horizontal;
            this.Metadata.Add(new FunctionPropertyMetadata("SubsetString", String.Empty));
        }

        #endregion // public constructor

        #region public properties

        /// <summary>
        /// Gets or sets the subset string.
        /// "C(0-4); V(6, 7)" means "Don't copy out of C = 5 and V = 8"
        /// </summary>
        [FunctionProperty]
        public String SubsetString
        {
            get { return subsetString; }
            set { subsetString = value; }
        }

        #endregion // public properties
        #region public methods
        public override bool SupportsInputPixelType(PixelType pixelType)
        {
            return true;
        }

        /// <summary>
        /// The reference bounds limited to the subset hull; parts of the subset outside the
        /// document are dropped.
        /// </summary>
        public static SubsetBounds GetClippedBounds(ImageDocument reference, SubsetInfo subsetInfo)
        {
            SubsetBounds subsetBounds = reference.Bounds.Clone();
            subsetBounds.Intersect(subsetInfo.HullQuader);
            return subsetBounds;
        }

        /// <summary>
        /// Collects the accessors of the sub-blocks of reference whose indices the subset accepts,
        /// walking the whole bounds of reference.
        /// </summary>
        internal static ImageAccessorCollection BuildSubsetImageCollection(ImageDocument owner, ImageDocument reference, SubsetInfo subsetInfo)
        {
            ImageAccessorCollection imageAccessorCollection = new ImageAccessorCollection();

            ImageAccessor rootAccessor = owner.CreateAccessor().CreateAccessor(null);

            // TileMode == None -> create individual subblocks also if they have the same XY dimensions (like in a stack)

            rootAccessor.AddImageAccessors(imageAccessorCollection,
                                                 reference.Bounds, // use inputImageDocument which might be bigger than the image document with only subset
                                                 reference.Bounds.GetContainedDimensions(false),
                                                 0,
                                                 null,
                                                 subsetInfo.IsIndexValid,
                                                 true);

            return imageAccessorCollection;
        }

        /// <summary>
        /// Initializes the output image document.
        /// </summary>
        /// <param name="inputImageDocument">The input image document.</param>
        /// <param name="outputImageDocument">The output image document.</param>
        protected override void InitializeOutputImageDocumentOverride(ImageDocument inputImageDocument, ImageDocument outputImageDocument)
        {

            // With no subset string the input is taken as already cut to the ROI, and the whole
            // input bounds count as the subset.
            if (string.IsNullOrEmpty(this.SubsetString))
            {
                // we are a CreateSubset -> expect Input == RoiBounds
                // but we need this function to come to the end (for RelocateSubblocks)
                clippedBounds = inputImageDocument.Bounds.Clone();
                base.InitializeOutputImageDocumentOverride(inputImageDocument, outputImageDocument);
                return;
            }

            // Placed after the empty check because that branch reads inputImageDocument before any
            // null test.
            if (inputImageDocument == null)
                return;

            // this has to be done for all in out image documents
            if (outputImageDocument != inputImageDocument)
            {
                SubsetInfo subsetInfo = new SubsetInfo(subsetString, IndexingMode.OneBased);

                SubsetBounds subsetBounds = GetClippedBounds(inputImageDocument, subsetInfo);
                // The unshifted bounds are kept for tile offsets; the copy is then moved to start
                // at the origin and becomes the output extent.
                clippedBounds = subsetBounds.Clone();
                subsetBounds.OffsetNegative(subsetBounds);

                subsetBounds.UpdateValidities();

                outputImageDocument.Initialize(inputImageDocument.PixelType, subsetBounds);
                SubsetBounds newUnionBounds = new SubsetBounds();

                ImageAccessorCollection newimageAccessorcollection = BuildSubsetImageCollection(inputImageDocument, inputImageDocument, subsetInfo);
                resultingimageAccessorcollection = newimageAccessorcollection;
                // Output sub-block i is assumed to line up with accessor i, so the counts and
                // order must match.
                for (int i = 0; i < newimageAccessorcollection.Count; i++)
                {
                    ImageSubBlockCollection imagesubblockcollection = newimageAccessorcollection[i].GetSubBlocks();
                    imagesubblockcollection[0].BeginImageMetadataAccess();
                    outputImageDocument.SubBlocks[i].Metadata.Merge(imagesubblockcollection[0].Metadata.Clone());
                    newUnionBounds.Union(newimageAccessorcollection[i].Bounds);
                }

                // Document metadata is set after the per-block merge and then filtered to the V
                // and C indices in the subset.
                outputImageDocument.SetMetadata(inputImageDocument.Metadata.Clone(false));

                // filter dimensions according to subset
                Zenlelio.Micro.Metadata.MetadataHelpers.FilterSubsetMetadata(outputImageDocument, inputImageDocument, subsetInfo, ImageDimension.V, ImageDimension.C);

                // merge metadata of all image accessors
                XStorage xstorage = new XStorage("tmp");
                inputImageDocument.Metadata.MetadataNodes.GetSubset(newUnionBounds).SaveToXml(xstorage);
                outputImageDocument.Metadata.MetadataNodes.LoadFromXml(xstorage);

                // set scaling
                outputImageDocument.Metadata.Scaling = inputImageDocument.Metadata.Scaling.Clone();

                // set DocumentSubType
                outputImageDocument.DocumentSubType = inputImageDocument.DocumentSubType;

                // set ome:SubsetString
                outputImageDocument.Metadata.CustomAttributes["SubsetString"] = this.subsetString;
            }
        }

        protected override void PreExecute2d(TileContext tileContext)
        {
            System.Windows.Int32Rect subsetRoi = this.clippedBounds.GetRoi();

            // Positive ROI offsets move the input window, negative ones move the output window, so
            // a subset starting before the image edge still lands at the right place.
            if (subsetRoi != Int32Rect.Empty)
            {
                // adjust input according to the subset
                tileContext.InputRect = new Int32Rect(tileContext.InputRect.X + Math.Max(0, subsetRoi.X),
                                                      tileContext.InputRect.Y + Math.Max(0, subsetRoi.Y),
                                                      tileContext.InputRect.Width,
                                                      tileContext.InputRect.Height);

                // adjust output according to the subset
                tileContext.OutputRect = new Int32Rect(tileContext.OutputRect.X - Math.Min(0, subsetRoi.X),
                                                      tileContext.OutputRect.Y - Math.Min(0, subsetRoi.Y),
                                                      tileContext.OutputRect.Width,
                                                      tileContext.OutputRect.Height);
            }

            base.PreExecute2d(tileContext);

        }
        protected override void Execute2d(Image2d inputImage, Image2d outputImage, TileContext tileContext)
        {
            // Copy the inputImage to outputimage according to TileRects
            Zenlelio.Micro.Processing.Primitives.Copy2d copy = new Zenlelio.Micro.Processing.Primitives.Copy2d();
            // Sized from the output rect, which keeps the input rect size after PreExecute2d.
            outputImage.Initialize(tileContext.OutputRect.Width, tileContext.OutputRect.Height, inputImage.PixelType);
            copy.ExecuteSite = this.ExecuteSite;
            copy.Execute(inputImage, outputImage);
            copy.ExecuteSite = null;
        }

        protected override ImageAccessorCollection[] GetInputSubsetImageAccessors()
        {
            if (string.IsNullOrEmpty(subsetString))
                return base.GetInputSubsetImageAccessors();

            return new ImageAccessorCollection[] { this.resultingimageAccessorcollection };
        }
        #endregion // public methods
    }
}
