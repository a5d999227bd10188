/*
 * Moves every subblock of a mosaic document back to the X/Y position stored as XML bounds in a
 * metadata tag, whose name each subclass supplies; RedoStitching uses the positions saved under
 * "LastStitchingBounds". ExecuteCore restores positions and collects thumbnail subblocks,
 * recording in WasSomethingChanged whether any subblock moved. PostExecuteOverride acts only when
 * that flag is set: it removes the collected thumbnails, recalculates and zero-aligns the document
 * bounds and flags the pyramid for rebuilding. The flag also drives GetModifiedImages and is saved
 * and loaded with the function's XML state.
 */
using System.Collections.Generic;
using System.Xml.Linq;
using Zenlelio.Micro.Reflection;
using CyriTix;
using System;

namespace Zenlelio.Micro.Processing
{
    public abstract class UndoRedoStitchingBase : ImageProcessingFunction, IBatchableFunction, IXPersistable
    {
        protected abstract string BoundsTagName { get; }
        /// <summary>
        /// Thumbnails found during execution; they are removed in post-execute, and only when some
        /// subblock moved.
        /// </summary>
        private readonly List<ImageSubBlock> subblocksToBeRemoved = new List<ImageSubBlock>();
        internal UndoRedoStitchingBase()
        {
        }

        #region Function properties
        /// <summary>
        /// Gets or sets the input image.
        /// </summary>
        [FunctionProperty(FunctionPropertyCategories.PrimaryInputImage)]
        public IImage Input
        {
            get
            {
                return InputImages.Count > 0 ? InputImages[0] : null;
            }
            // Setting the first input adds it. Replacing it with a different image clears
            // WasSomethingChanged, because the old result no longer applies; setting the same
            // image keeps the flag.
            set
            {
                if (InputImages.Count <= 0)
                {
                    InputImages.Add(value);
                }
                else if (this.InputImages[0] != value)
                {
                    this.InputImages[0] = value;
                    // in case the input has changed the precondition is no longer valid
                    this.WasSomethingChanged = false;
                }
            }
        }
        /// <summary>
        /// Designates if there was a changement done on the Input image.
        /// </summary>
        /// <value>
        /// <c>true</c> if something was changed on the Input image; otherwise, <c>false</c>.
        /// </value>
        internal bool WasSomethingChanged { get; set; }

        #endregion Function properties

        #region IBatchableFunction Members

        IBatchInfoBlock IBatchableFunction.BatchContext { get; set; }

        IConsistencyInfo IBatchableFunction.ConsistencyInfo { get; set; }

        /// <summary>
        /// Always reports general consistency information without inspecting the input.
        /// </summary>
        IConsistencyInfo IBatchableFunction.CheckConsistency()
        {
            return new Processing.BatchProcessing.ConsistencyInfoGeneral();
        }

        /// <summary>
        /// Parameters are ignored and merging always reports success.
        /// </summary>
        public bool MergeAndApplyParameters(Zenlelio.Micro.IXStorage parameters)
        {
            return true;
        }

        #endregion IBatchableFunction Members

        /// <summary>
        /// Gets the modified images.
        /// </summary>
        /// <returns></returns>
        public override IEnumerable<IImage> GetModifiedImages()
        {
            List<IImage> modifiedImages = new List<IImage>();
            // The input counts as modified only after a run that actually moved a subblock.
            if (this.Input != null && this.WasSomethingChanged)
            {
                modifiedImages.Add(this.Input);
            }
            return modifiedImages;
        }

        #region ImageProcessingFunction stuff

        /// <summary>
        /// Executes the function.
        /// </summary>
        protected override void ExecuteCore()
        {
            // reset the preconditions
            this.WasSomethingChanged = false;
            this.subblocksToBeRemoved.Clear();
            if (this.Input is ImageDocument)
            {
                ImageDocument document = this.Input as ImageDocument;
                if (document != null)
                {
                    string tagName = this.BoundsTagName;
                    foreach (var subBlock in document.SubBlocks)
                    {
                        // Thumbnail subblocks are not repositioned but queued for removal in
                        // post-execute.
                        if (subBlock.PyramidType == PyramidType.Thumbnail)
                        {
                            // remove the thumbnail during the post execute
                            this.subblocksToBeRemoved.Add(subBlock);
                            continue;
                        }
                        subBlock.BeginImageMetadataAccess();
                        // A missing or empty tag means there is no stored position, and the
                        // subblock keeps its current bounds.
                        string boundsXml = subBlock.Metadata.Tags[tagName];
                        SubsetBounds unstitchedBounds = null;
                        if (!string.IsNullOrEmpty(boundsXml))
                        {
                            unstitchedBounds = new SubsetBounds();
                            unstitchedBounds.LoadFromXmlString(boundsXml);
                        }
                        // Only StartX and StartY are restored while the size stays; a subblock
                        // already at the stored position does not count as a change.
                        if (unstitchedBounds != null && (subBlock.Bounds.StartX != unstitchedBounds.StartX || subBlock.Bounds.StartY != unstitchedBounds.StartY))
                        {
                            subBlock.Bounds.StartX = unstitchedBounds.StartX;
                            subBlock.Bounds.StartY = unstitchedBounds.StartY;
                            this.WasSomethingChanged = true;
                        }
                        // in case the bounds of this subblock were not modified we still leave the precondition fullfilled
                    }
                }
            }
        }
        protected override void PostExecuteOverride()
        {
            if (this.WasSomethingChanged)
            {
                var document = this.Input as ImageDocument;
                // A wrapper is unwrapped so removals and bound updates act on the underlying
                // document.
                var document2 = document as ImageDocumentWrapper;
                if (document2 != null)
                {
                    document = document2.WrappedDocument;
                }

                if (document != null)
                {
                    foreach (var subBlock in this.subblocksToBeRemoved)
                    {
                        document.SubBlocks.Remove(subBlock);
                    }

                    // Bounds are recalculated before and after aligning the subblock bounds to
                    // zero, so the document extent matches the moved subblocks.
                    document.RecalculateBounds();
                    document.SubBlocks.AlignBoundsToZero(true);
                    document.RecalculateBounds();
                    // The pyramid is flagged for recalculation because subblock positions changed,
                    // and observers are notified last.
                    document.SetPyramidRecalculationNeeded(true);
                    document.SetModified();
                    document.RaiseDataChanged();
                }
            }

            base.PostExecuteOverride();
        }

        /// <summary>
        /// Saves the current function state into an xml element.
        /// </summary>
        /// <param name="storage">The storage element in which the information is saved.</param>
        protected override void SaveToXmlCore(IXStorage storage)
        {
            base.SaveToXmlCore(storage);
            storage.AddElementValue("WasSomethingChanged", this.WasSomethingChanged);
        }
        /// <summary>
        /// Configure the function from a given xml string.
        /// </summary>
        /// <param name="storage">The storage from which the information is read.</param>
        protected override void LoadFromXmlCore(IXStorage storage)
        {
            base.LoadFromXmlCore(storage);
            // A stored state without the element loads as false.
            this.WasSomethingChanged = storage.GetElementValue("WasSomethingChanged", false);
        }
        #endregion ImageProcessingFunction stuff
    }
    /// <summary>
    /// \brief Redo the stitching of the stitched/mosaic image.
    /// 
    /// This function redo the stitching of the stitched/mosaic image. The main difference to the function Stitching is 
    /// that this function does not reorganize the stage-position of the substacks. The function is mainly used in 
    /// the front end to redo the stitching after the user <em>undid</em> the stitching to define the 
    /// processing order. In this case the subblocks are stitched using the given stage positions, which can be seen as 
    /// near the correct positions.
    /// </summary>
    [Function("RedoStitching", "Redoes the stitching of a mosaic image.")]
    [ImageProcessing(AffectedImageParts.ImageMetadata | AffectedImageParts.ImageStructure, CanProcessMultiBlockImages = false, CanProcessRois = false, SupportedImageTypes = SupportedImageTypes.SubBlockCollection)]
    public class RedoStitching : UndoRedoStitchingBase
    {
        protected override string BoundsTagName
        {
            get
            {
                // Tag holding the bounds saved by the last stitching, which this function
                // restores.
                return "LastStitchingBounds";
            }
        }
    }
}
