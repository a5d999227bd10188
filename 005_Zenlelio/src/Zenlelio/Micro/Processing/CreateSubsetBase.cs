/*
 * Builds an output image from the part of an input image that a subset string selects, or copies
 * the whole image when the string is blank. ExecuteCore picks the matching blocks and records how
 * many there are for progress. It hands them to CopyCore, which calls Copy per block. Copy either
 * clones a block whole or crops its pixels to the subset hull, and AddSubBlock adds the result to
 * the output. PostExecuteOverride then realigns the output to zero, carries over metadata,
 * annotations, scaling and some attachments, and stores the effective subset string.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Media;
using Zenlelio.Micro.Graphics;
using CyriTix;
using Zenlelio.Micro.Metadata;
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.Processing
{
    /// <summary>
    /// Creates a copy of a part of an image
    /// </summary>
    public class CreateSubsetBase : ImageProcessingFunction1In1Out
    {
        #region Constants

        /// <summary>
        /// Used as the function property name, as the parameter name in the empty-subset exception,
        /// and as the key of the custom attribute written onto the output.
        /// </summary>
        public const string SubsetStringCustomAttributeName = "SubsetString";

        /// <summary>
        /// Tag names of subblock metadata entries holding bounds as XML; FixStitchingBounds shifts
        /// them when a block is cropped.
        /// </summary>
        private const string Stitching_LastStitchingBounds = "LastStitchingBounds";
        private const string Stitching_OriginalBounds = "OriginalBounds";

        #endregion

        #region Variables

        /// <summary>
        /// Captured in PreExecuteOverride only when the function runs asynchronously; when set,
        /// output blocks are added by posting to it.
        /// </summary>
        private SynchronizationContext sctx;
        
        private object addSubBlockLock = new object();

        /// <summary>
        /// Number of blocks expected in the output; zero makes progress indeterminate and is
        /// restored in PostExecuteOverride.
        /// </summary>
        private int targetBlockCount = 0;

        /// <summary>
        /// Holds the whole-image copy sub-function, created only for a blank subset string, so
        /// progress can be delegated to it.
        /// </summary>
        private FunctionBase copy = null;

        #endregion

        #region Constructor

        public CreateSubsetBase()
            : base()
        {
            SubsetString = string.Empty;
            Metadata.Add(new FunctionPropertyMetadata(SubsetStringCustomAttributeName, string.Empty));

            KeepMosaicTiles = true;
        }

        #endregion

        #region Properties

        [FunctionProperty(FunctionPropertyCategories.Parameter, 0)]
        public string SubsetString { get; set; }

        public bool KeepMosaicTiles { get; set; }

        #endregion

        #region Methods

        /// <summary>
        /// While the copy sub-function exists its progress is returned. Otherwise the percentage is
        /// output blocks over target blocks, e.g. 25 of 200 gives 12.
        /// </summary>
        public override ProgressInfo GetProgressInfo()
        {
            FunctionBase functionBase = copy;
            if (functionBase != null)
            {
                return functionBase.GetProgressInfo();
            }

            ImageDocument outputDocument = Output as ImageDocument;
            if (IsRunning && outputDocument != null)
            {
                if (targetBlockCount == 0)
                {
                    IsProgressIndeterminate = true;
                }
                else
                {
                    IsProgressIndeterminate = false;
                    ProgressPercentage = (int)(100.0 * outputDocument.SubBlocks.Count / targetBlockCount);
                }
            }

            return base.GetProgressInfo();
        }

        public override bool SupportsInputPixelType(PixelType pixelType)
        {
            return true;
        }

        /// <summary>
        /// Checks if executing would produce no data, without copying anything. It returns true for
        /// a non-image input, for a subset hull outside the input bounds, or if no full-resolution,
        /// non-pyramid block with valid indexes overlaps the hull. PLINQ's WithCancellation makes a
        /// cancelled token throw OperationCanceledException.
        /// </summary>
        public bool IsOutputEmpty(CancellationToken token)
        {
            ImageDocument inputDocument = Input as ImageDocument;
            if (inputDocument == null) return true;

            SubsetInfo subsetInfo = new SubsetInfo(SubsetString, IndexingMode.OneBased);

            SubsetBounds inBounds = inputDocument.Bounds.Clone();
            inBounds.Intersect(subsetInfo.HullQuader);
            if (inBounds.GetTotalSize() == 0) return true;

            Func<ImageSubBlock, bool> covered = subblock =>
                {
                    if (subblock.PyramidType != PyramidType.None || subblock.IsDownscaled) return false;
                    if (!subsetInfo.AreAllIndexesValid(subblock.Bounds)) return false;

                    if (subsetInfo.CoversFully(subblock.Bounds)) return true;
                    SubsetBounds sb = subblock.Bounds.Clone();
                    sb.Intersect(subsetInfo.HullQuader);
                    return (sb.GetTotalSize() != 0);
                };

            return
                !inputDocument.SubBlocks
                    .AsParallel()
                    .WithCancellation(token)
                    .Any(covered);
        }
        
        protected override void PreExecuteOverride()
        {
            base.PreExecuteOverride();
            sctx = null;
            if (RunsAsync)
            {
                sctx = SynchronizationContext.Current;
            }
        }

        #endregion

        #region Overrides

        protected override void InitializeOutputImageDocumentOverride(ImageDocument inputImageDocument, ImageDocument outputImageDocument)
        {
            // A blank subset string means a full copy, so the base initialization applies.
            // Otherwise the output starts with no blocks and Copy fills it.
            if (string.IsNullOrWhiteSpace(SubsetString))
            {
                base.InitializeOutputImageDocumentOverride(inputImageDocument, outputImageDocument);
            }
            else
            {
                outputImageDocument.SubBlocks.Clear();
            }
        }

        protected override void ExecuteCore()
        {
            if (string.IsNullOrWhiteSpace(SubsetString))
            {
                // With a blank subset the whole image is copied by a CopyImage sub-function, and
                // the subset logic below is skipped.
                copy = new CopyImage { Input = Input, Output = Output };
                RunSubFunction(copy);
                return;
            }

            ImageDocument inputImageDocument = Input as ImageDocument;
            ImageDocument outputImageDocument = Output as ImageDocument;

            // Nothing is done if either side is not an image document or both are the same object,
            // since blocks are read from the input while being added to the output.
            if (inputImageDocument != null && outputImageDocument != null && !ReferenceEquals(inputImageDocument, outputImageDocument))
            {
                SubsetInfo subsetInfo = new SubsetInfo(SubsetString, IndexingMode.OneBased);

                SubsetBounds inBounds = inputImageDocument.Bounds.Clone();
                inBounds.Intersect(subsetInfo.HullQuader);
                if (inBounds.GetTotalSize() == 0)
                {
                    throw new ImageProcessingParameterException(SubsetStringCustomAttributeName, Name, Localizer.Instance.GetString("ImageProcessingException_CreateSubset_EmptySubset", "The sub-image that you selected contains no data."));
                }

                ImageSubBlockCollection collection = inputImageDocument.SubBlocks;

                // filter is false only when every block with valid indexes lies fully inside the
                // subset, including the case of no such block. Only then are downscaled and
                // pyramid blocks kept; otherwise they are dropped, because cropping works on
                // full-resolution blocks.
                bool filter = !collection.Select(b => b.Bounds).Where(subsetInfo.AreAllIndexesValid).All(subsetInfo.CoversFully);

                IEnumerable<ImageSubBlock> query = collection;
                if (filter)
                {
                    query = query.Where(subblock => !subblock.IsDownscaled && subblock.PyramidType == PyramidType.None);
                }

                query = query
                    .Where(subblock => subsetInfo.AreAllIndexesValid(subblock.Bounds))
                    .Where(subblock => subsetInfo.CoversFully(subblock.Bounds) || Intersects(subblock, subsetInfo));

                // The array is used only for the count, and CopyCore receives the lazy query,
                // which it enumerates again.
                var subpieces = query.ToArray();
                targetBlockCount = subpieces.Length;

                CopyCore(query, subsetInfo, outputImageDocument);
            }
        }

        /// <summary>
        /// Serial default; progress is reported before each block, so it goes from 0 to numOfBlocks
        /// - 1.
        /// </summary>
        protected virtual void CopyCore(IEnumerable<ImageSubBlock> blocks, SubsetInfo subsetInfo, ImageDocument outputImageDocument)
        {
            int numOfBlocks = blocks.Count();
            int counter = 0;
            foreach (ImageSubBlock subblock in blocks)
            {
                this.ExecuteSite.SetProgress(counter++, numOfBlocks, "Copying..");
                Copy(subblock, subsetInfo, outputImageDocument);
            }
        }

        protected ImageSubBlock Copy(ImageSubBlock subblock, SubsetInfo subsetInfo, ImageDocument outputImageDocument)
        {
            SubsetBounds subblockBounds = new SubsetBounds(
                subblock.Bounds.StartX,
                subblock.Bounds.StartY,
                subblock.Bounds.SizeX,
                subblock.Bounds.SizeY);

            subblockBounds.Intersect(subsetInfo.HullQuader);

            // With more than one M index and KeepMosaicTiles set, a tile that only partly overlaps
            // the subset is still copied whole rather than cropped.
            bool copyWholeTile = KeepMosaicTiles && Input.Bounds.SizeM > 1;

            ImageSubBlock resultBlock;
            if (copyWholeTile || subsetInfo.CoversFully(subblock.Bounds))
            {
                resultBlock = CopyFullSubBlock(subblock, outputImageDocument);
            }
            else
            {
                resultBlock = CopyCroppedSubblock(subblock, outputImageDocument, subsetInfo);
            }

            return resultBlock;
        }

        /// <summary>
        /// Creates a new block initialized from the source with all init modes and merges the
        /// source metadata into it; derived classes may override this clone step.
        /// </summary>
        protected virtual ImageSubBlock CopyFullSubBlockCore(ImageSubBlock subblock)
        {
            ImageSubBlock subBlock = new ImageSubBlock();
            subBlock.InitializeFrom(subblock, ImageSubBlockInitializeModes.All);
            subBlock.Metadata.Merge(subblock.Metadata);

            return subBlock;
        }

        /// <summary>
        /// The copy field and target count are cleared first so progress stops reporting this run.
        /// Output blocks are reordered by StartM for two document sub-types, and post-processing
        /// runs only when no error was recorded.
        /// </summary>
        protected override void PostExecuteOverride()
        {
            copy = null;
            targetBlockCount = 0;

            string type = ((ImageDocument) Input).DocumentSubType;
            if (type == "SIM" || type == "Elnerio")
            {

                ImageSubBlockCollection blockColl = ((ImageDocument) Output).SubBlocks;
                ImageSubBlockCollection tmpColl = new ImageSubBlockCollection();
                tmpColl.Add(blockColl.OrderBy(x => x.Bounds.StartM));
                blockColl.Clear();
                blockColl.Add(tmpColl);
            }
			
			if (LastError == null)
			{
				PostProcessing();
			}
			
            base.PostExecuteOverride();
        }
        #endregion

        #region Helper methods

        /// <summary>
        /// True if the block's bounds overlap the subset hull in at least one element; the block's
        /// own bounds are cloned so they stay unchanged.
        /// </summary>
        private static bool Intersects(ImageSubBlock subblock, SubsetInfo subsetInfo)
        {
            SubsetBounds sB = subblock.Bounds;
            var sb = sB.Clone();
            sb.Intersect(subsetInfo.HullQuader);
            return (sb.GetTotalSize() != 0);
        }

        private void PostProcessing()
        {
            ImageDocument doc = (ImageDocument)Output;

            ImageDocument inputImageDocument = (ImageDocument)Input;

            // The C dimension's index list is emptied or appended empty, then refilled with the
            // output's actual C starts. For example, "Z(1-5)|C(2,4)" becomes "Z(1-5)|C()" by
            // deleting characters after "C(" up to ")".
            string subsetStrNew = SubsetString;
            int idxC = subsetStrNew.IndexOf("C");
            if (idxC >= 0)
            {
                int start = idxC + 2;
                while (!subsetStrNew[start].Equals(')'))
                {
                    subsetStrNew = subsetStrNew.Remove(start, 1);
                }
            }
            else
            {
                subsetStrNew += "|C()";
            }

            SubsetInfo subsetForC = new SubsetInfo(subsetStrNew, IndexingMode.OneBased);

            SubsetInfo.DimensionIndexSubset currentC = subsetForC.FindIndexInfo(ImageDimension.C);

            var groupedBlocks = doc.SubBlocks
                .GroupBy(block => block.Bounds.StartC)
                .OrderBy(group => group.Key);

            foreach (var group in groupedBlocks)
            {
                currentC.AddDistinctIndex(group.Key);
            }

            // Input bounds clipped to the adjusted subset; GetCutRightSubsetString uses them to
            // cut each dimension's indexes.
            var inBounds = inputImageDocument.Bounds.Clone();
            inBounds.Intersect(subsetForC.HullQuader);

            doc.SetModified();
            // Bounds are taken before compacting and zero-aligning so the annotation offset below
            // is the shift the blocks just underwent.
            var documentBounds = doc.SubBlocks.GetBounds();
            doc.SubBlocks.CompactAndAlign(true);
            doc.Metadata.MetadataNodes.CompactAndAlign(true);
            doc.SubBlocks.AlignBoundsToZero(true);
            doc.RecalculateBounds();

            // The input's metadata clone replaces the output's, so the annotation nodes, subset
            // filtering and scaling are applied afterwards on top of it.
            doc.SetMetadata(inputImageDocument.Metadata.Clone(false));
            
            XStorage tmpStorage = new XStorage("tmp");
            
            // Annotations
            inputImageDocument.Metadata.MetadataNodes.GetSubset(doc.Bounds).SaveToXml(tmpStorage);
            // Annotation nodes of the input within the output bounds are transferred by a round
            // trip through XML storage.
            doc.Metadata.MetadataNodes.LoadFromXml(tmpStorage);
            // Moving annotations by the negative old start keeps them over the same pixels after
            // the blocks were aligned to zero.
            TranformAnnotations(doc.Metadata.Layers, -documentBounds.StartX, -documentBounds.StartY);

            MetadataHelpers.FilterSubsetMetadata(doc, inputImageDocument, subsetForC, inputImageDocument.Bounds.GetContainedDimensions(false));
            doc.RecalculateBounds();

            doc.Metadata.Scaling = inputImageDocument.Metadata.Scaling.Clone();
            doc.DocumentSubType = inputImageDocument.DocumentSubType;

            // finally set the custom attribute
            doc.Metadata.CustomAttributes[SubsetStringCustomAttributeName] = GetCutRightSubsetString(subsetForC, inBounds);

            // Only attachments with either of the two names are cloned into the output, replacing
            // any with the same name.
            foreach (BinaryData binaryData in inputImageDocument.Attachments)
            {
                switch (binaryData.Name)
                {
                    case "CZTIMS":
                    case "CZEVL":
                        doc.Attachments.AddOrReplace(binaryData.Clone());
                        break;
                }
            }
        }

        /// <summary>
        /// Crops one block to the subset hull by copying its pixels through a byte buffer into a
        /// new block. For example, 100 px wide at 2 bytes per pixel gives a 200-byte stride, and 50
        /// rows give 10000 bytes. It returns null and adds nothing when the block does not overlap
        /// the hull.
        /// </summary>
        private ImageSubBlock CopyCroppedSubblock(ImageSubBlock subblock, ImageDocument outputImageDocument, SubsetInfo subsetInfo)
        {
            SubsetBounds bounds = subblock.Bounds;
            SubsetBounds newBounds = bounds.Clone();
            newBounds.Intersect(subsetInfo.HullQuader);

            if (newBounds.GetTotalSize() > 0)
            {
                ImageSubBlock newSubBlock = new ImageSubBlock();
                newSubBlock.Initialize(subblock.PixelType, newBounds);

                SubsetBounds blockBounds = newBounds;
                int pixelBytes = blockBounds.SizeX * subblock.PixelType.GetBytesPerPixel();
                int arrayLength = pixelBytes * blockBounds.SizeY;
                byte[] array = new byte[arrayLength];

                subblock.CopyPixelsToArray(
                    bounds: blockBounds,
                    sourceClipRect: Int32Rect.Empty,
                    pixels: array,
                    stride: pixelBytes,
                    offset: 0,
                    pixelType: subblock.PixelType,
                    rect: Int32Rect.Empty,
                    clipRect: Int32Rect.Empty,
                    dataMapping: null,
                    origin: BoundsOrigin.Absolute);

                // Cancellation is checked between reading and writing, so a cancelled run adds no
                // half-filled block.
                CheckCancel();

                newSubBlock.CopyPixelsFromArray(
                    bounds: blockBounds,
                    sourceClipRect: Int32Rect.Empty,
                    pixels: array,
                    stride: pixelBytes,
                    offset: 0,
                    pixelType: subblock.PixelType,
                    rect: Int32Rect.Empty,
                    clipRect: Int32Rect.Empty,
                    origin: BoundsOrigin.Absolute);

                var md = newSubBlock.Metadata;
                md.Merge(subblock.Metadata);

                // How far the crop moved the block's start, e.g. a block at X 0 cropped to start
                // at X 40 gives +40 for X.
                int[] deltaXy = { newBounds.StartX - bounds.StartX, newBounds.StartY - bounds.StartY };
                FixStitchingBounds(deltaXy, md);

                AddSubBlock(outputImageDocument, newSubBlock);

                return newSubBlock;
            }

            return null;
        }

        /// <summary>
        /// Each stitching tag present is parsed from XML, shifted by the crop delta in X and Y, and
        /// written back. Tags that are absent are left alone.
        /// </summary>
        private static void FixStitchingBounds(int[] deltaXy, ImageSubBlockMetadata subblockMetadata)
        {
            foreach (string item in new[] { Stitching_LastStitchingBounds, Stitching_OriginalBounds })
            {
                if (subblockMetadata.Tags.Contains(item))
                {
                    string data = subblockMetadata.Tags[item];
                    SubsetBounds outResult = new SubsetBounds();
                    outResult.LoadFromXmlString(data);
                    outResult.StartX += deltaXy[0];
                    outResult.StartY += deltaXy[1];
                    subblockMetadata.Tags[item] = outResult.GetXmlString("SubsetBounds");
                }
            }
        }

        /// <summary>
        /// Without a captured context, the lock serializes adds from parallel copy workers. With
        /// one, the add is posted and runs later on that context, so the output count can lag
        /// behind the copies.
        /// </summary>
        private void AddSubBlock(ImageDocument outputImage, ImageSubBlock subBlock)
        {
            if (sctx == null)
            {
                lock (this.addSubBlockLock)
                {
                    outputImage.SubBlocks.Add(subBlock);
                }
            }
            else
            {
                sctx.Post(state => outputImage.SubBlocks.Add(subBlock), null);
            }
        }

        private ImageSubBlock CopyFullSubBlock(ImageSubBlock subblock, ImageDocument outputImageDocument)
        {
            var newSubBlock = CopyFullSubBlockCore(subblock);

            AddSubBlock(outputImageDocument, newSubBlock);

            return newSubBlock;
        }

        private static void TranformAnnotations(IEnumerable<GraphicLayer> graphicLayerCollection, int offsetX, int offsetY)
        {
            TranslateTransform translateTransform = new TranslateTransform(offsetX, offsetY);
            translateTransform.Freeze();
            foreach (GraphicElement el in graphicLayerCollection.SelectMany(layer => layer.Elements))
            {
                el.Transform(translateTransform);
            }
        }

        /// <summary>
        /// Restricts each dimension's indexes to the range the clipped bounds cover, e.g. start 3
        /// and size 4 keep indexes 3 to 6, and builds a new subset string from them.
        /// </summary>
        private static string GetCutRightSubsetString(SubsetInfo subsetInfo, SubsetBounds docbounds)
        {
            var list = new System.Collections.Generic.List<SubsetInfo.DimensionSubset>();

            foreach (SubsetInfo.DimensionSubset ds in subsetInfo.DimensionSubsets)
            {
                var start = docbounds.GetStart(ds.Dimension);
                var size = docbounds.GetSize(ds.Dimension);

                SubsetInfo.DimensionIndexSubset dis = ds.IndexSubset.Restrict(start, start + size - 1);

                list.Add(new SubsetInfo.DimensionSubset(ds.Dimension, dis));
            }

            SubsetInfo si = new SubsetInfo(list);

            return si.SubsetString;
        }

        /// <summary>
        /// With a non-empty subset this returns a one-element array whose only slot is null;
        /// otherwise it returns the base accessors.
        /// </summary>
        protected override ImageAccessorCollection[] GetInputSubsetImageAccessors()
        {
            return !string.IsNullOrEmpty(SubsetString)
                ? new ImageAccessorCollection[1]
                : base.GetInputSubsetImageAccessors();
        }
        #endregion
    }
}
