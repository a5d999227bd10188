/*
 * Fuses a set of image tiles into one output by running the base affine pipeline twice over the
 * same input, with the pass field switching the behaviour of most overrides. In pass 0 each input
 * accessor is collected, and one matrix and one blender are appended per transformable item. Pass
 * 0 also has a branch that unions each tile's inscribed usable rectangle into a shared cut
 * rectangle under a lock. In pass 1 every output tile is rendered by an AffineFusion2d that reads
 * all collected inputs, matrices and blenders together. GetOutputBounds shifts the item matrices
 * so the fused extent starts at zero, and PostExecuteOverride adds that shift back to the output
 * subblock positions.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Windows;

using Zenlelio.Micro.Diagnostics;
using CyriTix;
using CyriTix.Primitives;
using Zenlelio.Micro.Processing.DataStructures;
using Zenlelio.Micro.Processing.Numerics;
using Zenlelio.Micro.Processing.Primitives;
using Zenlelio.Micro.Reflection;
using Zenlelio.Micro.Utilities;

namespace Zenlelio.Micro.Processing
{
    /// <summary>
    /// A processing function implementing affine transformations based on transformable items.
    /// </summary>
    [Obsolete("Functionality of FusionTransformSubblocks is covered by FusionTransform, so no longer needed and has a memory bug.")]
    [Function("FusionTransformSubblocks")]
    [SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling")]
    public class FusionTransformSubblocks : AffineTransform
    {
        private static readonly ILog2 log = Log4NetWrapper.GetLogger(typeof(FusionTransformSubblocks));

        #region fields

        /// <summary>
        /// Serializes the cutRect unions made in Execute2d during pass 0, where several tiles can
        /// report their inscribed rectangle.
        /// </summary>
        private readonly object lockObj = new object();
        /// <summary>
        /// Exists only while ExecuteCore runs; it is cleared in its finally block, which is why
        /// GetProgressInfo reads it through a local.
        /// </summary>
        private FunctionComposer composer;
        private int blendingOverlap;
        /// <summary>
        /// 0 during the measuring run and 1 during the rendering run; it is set by ExecuteCore
        /// before each base run.
        /// </summary>
        private int pass;
        private float roiThreshold;
        /// <summary>
        /// Reset to empty in ExecuteImageAccessor2dArray before each tile is measured; Int32Rect is
        /// a struct, so each Blender keeps a copy of the value at construction.
        /// </summary>
        private Int32Rect cutRect;
        /// <summary>
        /// The current subset's inputs, indexed in pass 1 in step with matrices and blenders so
        /// that input i is warped by matrix i and blended by blender i.
        /// </summary>
        private ImageAccessorCollection inputImageAccessors;
        private ImageAccessorCollection inputImageAccessorsAll;
        /// <summary>
        /// Indexed by transformable item position; filled in pass 0 and handed to AffineFusion2d as
        /// plain arrays in pass 1.
        /// </summary>
        private ArrayContainer<Matrix> matrices;
        private ArrayContainer<Blender> blenders;
        /// <summary>
        /// Sized to the subblock count and emptied in PreExecuteOverride before each run.
        /// </summary>
        private System.Collections.Generic.List<SubsetBounds> originalBounds;
        private ImageSubBlockCollection subblocks;
        /// <summary>
        /// Origin of the union of transformed subblock bounds from GetOutputBounds; it is added to
        /// the matrix translations and later to the output subblock positions.
        /// </summary>
        private int offsetX;
        private int offsetY;
        private double progressWeights;
        private object bkgrnd;

        #endregion

        /// <summary>
        /// Initializes a new instance of the FusionTransformSubblocks class.
        /// </summary>
        public FusionTransformSubblocks()
        {
            Metadata.Add(new FunctionPropertyMetadata("Fusion"));
            // BlendingOverlap is published with a range of 0 to 100 in steps of 1, and defaults to
            // 10 below.
            Metadata.Add(new FunctionPropertyMetadata("BlendingOverlap",
                                                      new RangeMetadata(0, 100, 1)));

            blendingOverlap = 10;
            roiThreshold = 5;

            SubblockStitching = true;
        }

        #region public fields

        /// <summary>
        /// Gets or sets the blending overlap.
        /// </summary>
        /// <value>The blending overlap.</value>
        [FunctionProperty]
        public int BlendingOverlap
        {
            get { return blendingOverlap; }
            set { blendingOverlap = value; }
        }

        /// <summary>
        /// Gets or sets the ROI threshold - used to in the inscribing rectangle computation.
        /// </summary>
        /// <value>The value of the ROI threshold.</value>
        public float RoiThreshold
        {
            get { return roiThreshold; }
            set { roiThreshold = value; }
        }

        #endregion

        /// <summary>
        /// Gets the progress info.
        /// </summary>
        /// <returns>The progress info.</returns>
        public override ProgressInfo GetProgressInfo()
        {
            // The local copy keeps the null check and the call on the same object even if
            // ExecuteCore clears the field in between.
            var composer = this.composer;
            ProgressInfo progressInfo = base.GetProgressInfo();

            return composer != null ? composer.GetProgressInfo(progressInfo) : progressInfo;
        }

        #region public methods

        /// <summary>
        /// Executes the function.
        /// </summary>
        protected override void ExecuteCore()
        {
            // create composer
            composer = new FunctionComposer(this);

            // The finally block clears the composer even when a pass throws.
            try
            {
                StopwatchTracer perfTracker = new StopwatchTracer();
                perfTracker.Start();
                // Collections are recreated each run because pass 1 relies on exactly what pass 0
                // appended in that run.
                pass = 0;
                inputImageAccessorsAll = new ImageAccessorCollection();
                matrices = new ArrayContainer<Matrix>();
                blenders = new ArrayContainer<Blender>();

                // First run: with pass set to 0 the overrides only collect inputs, matrices and
                // blenders.
                base.ExecuteCore();

                perfTracker.Stop();
                log.Info("FusionTransformSubblocks Pass 0 " + perfTracker.ElapsedMilliseconds);
                perfTracker.Restart();

                pass = 1;

                // Second run: with pass set to 1 the same pipeline renders the fused output tiles.
                base.ExecuteCore();

                perfTracker.Stop();
                log.Info("FusionTransformSubblocks Pass 1 " + perfTracker.ElapsedMilliseconds);
                
            }
            finally
            {
                composer = null;
            }
        }

        /// <summary>
        /// Executes the image accessor collection.
        /// </summary>
        /// <param name="inputSubset">The input subset.</param>
        /// <param name="outputSubset">The output subset.</param>
        protected override void ExecuteImageAccessorCollection(ImageAccessorCollection inputSubset, ImageAccessorCollection outputSubset)
        {
            // Weighting for the progress meter, needed because of the two-pass processing order.
            progressWeights = 1.0f / 2.0 / (SubSetCount * (inputSubset.Count + 1.0));

            // Example for progressWeights: with 2 subsets and 3 inputs per subset it is 1 / 2 / (2
            // × 4) = 0.0625.

            // Kept for PreExecute2d and Execute2d, which read the whole subset for every
            // output tile, and PreExecute2d for every measured tile of pass 0.
            inputImageAccessors = inputSubset;
            if (pass == 0)
            {
                ExecuteImageAccessorCollection_Pass0(inputSubset, outputSubset);
            }
            else
            {
                ExecuteImageAccessorCollection_Pass1(outputSubset);
            }
        }

        /// <summary>
        /// Executes the image accessor array.
        /// </summary>
        /// <param name="inputImageAccessorArray">The input image accessor array.</param>
        /// <param name="outputImageAccessorArray">The output image accessor array.</param>
        protected override void ExecuteImageAccessorArray(ImageAccessor[] inputImageAccessorArray, ImageAccessor[] outputImageAccessorArray)
        {
            // Both branches go through the composer, passing the weight computed for the current
            // subset.
            if (ProcessingDimension == ImageDimension.None)
            {
                composer.ExecuteImageAccessor2dArray(inputImageAccessorArray, outputImageAccessorArray, progressWeights);
            }
            else
            {
                composer.ExecuteImageAccessor3dArray(inputImageAccessorArray, outputImageAccessorArray, progressWeights);
            }
        }
        
        /// <summary>
        /// Creates a key for the TransformableItemsCollection's underlying Dictionary for use with the Fusion function.
        /// By default, the matrices differ only in the fourth column, which specifies the translations, so by default all but these
        /// entries are zeroed.
        /// </summary>
        /// <param name="subsetBounds">The global position </param>
        /// <returns>A key for the matrix to apply to this entry at position subsetBounds.</returns>
        protected override string GetTransformableItemKey(SubsetBounds subsetBounds)
        {
            // The key is built from the first input document's bounds together with the used and
            // register dimensions.
            return TransformableItemsCollection.GetTransformableItemKey(
                                    ((ImageDocument)InputImages[0]).Bounds, 
                                    subsetBounds,
                                    UsedImageDimension, 
                                    RegisterDimension);
        }

        /// <summary>
        /// Gets the output bounds.
        /// </summary>
        /// <returns>The output bounds.</returns>
        protected override SubsetBounds GetOutputBounds(ImageDocument inputImageDocument)
        {
            InputBounds = inputImageDocument.Bounds.Clone();
            OutputBounds = new SubsetBounds(0, 0, 1, 1);
            // The fused extent is computed only when ForceSizes is set and no ROI is given;
            // otherwise the output keeps the input bounds.
            if (!ForceSizes || (RoiBounds != null))
            {
                return inputImageDocument.Bounds.Clone();
            }

            SubsetBounds unified = new SubsetBounds();
            var cloned = inputImageDocument.Bounds.Clone();

            // set all sizes to 1 except of the register dimension
            var dimensions = cloned.GetContainedDimensions(false);
            // Every dimension except the register dimension is collapsed to size 1, so
            // GetSubBlocks is queried over one plane along the register dimension.
            foreach (var dimension in dimensions)
            {
                if (dimension != RegisterDimension)
                {
                    cloned.SetSize(dimension, 1);
                }
            }  

            // get the subblocks
            ImageSubBlockCollection blocks = inputImageDocument.CreateAccessor().GetSubBlocks(cloned);

            // and the matrix collection
            foreach (var te in TransformableItemsCollection)
            {
                // Math.Min limits the loop to the shorter of the item list and the block list, so
                // surplus entries on either side are ignored.
                for (int index = 0; index < Math.Min(te.Count, blocks.Count); index++)
                {
                    SubsetBounds transformed = GetTransformedBounds(te[index].Matrix, blocks[index].Bounds);
                    unified.Union(transformed);
                }
            }

            // Example: a block at StartX 100 with translation −20 lands at 120; if that is the
            // union minimum, offsetX is 120.
            offsetX = unified.StartX;
            offsetY = unified.StartY;
            unified.StartX = 0;
            unified.StartY = 0;

            foreach (var te in TransformableItemsCollection)
            {
                for (int index = 0; index < Math.Min(te.Count, blocks.Count); index++)
                {                

                    Matrix matrix = te[index].Matrix;
                    // Since GetTransformedBounds subtracts the translation, adding the offset
                    // moves every transformed start left by it; in the example the translation
                    // becomes 100 and the block now starts at 0.
                    matrix[0, 3] += offsetX;
                    matrix[1, 3] += offsetY;
                }
            }

            // The input's contained dimension sizes are copied, then the register dimension is
            // collapsed to 1 because its positions are fused into one image.
            foreach (var dimension in inputImageDocument.Bounds.GetContainedDimensions(false))
            {
                unified.SetSize(dimension, inputImageDocument.Bounds.GetSize(dimension));
            }
            unified.SetSize(RegisterDimension, 1);

            CurrentView = null;
            InputBounds = OutputBounds = null;
            // check if the output size is OK
            if (!unified.ValidX || !unified.ValidY)
            {
                return inputImageDocument.Bounds.Clone();
            }
            return unified;
        }

        /// <summary>
        /// Executes the 2d array of image accessors takes into account multiple transformable items (not only on images)
        /// </summary>
        /// <param name="inputImageAccessorArray">The input image accessor array.</param>
        /// <param name="outputImageAccessorArray">The output image accessor array.</param>
        protected override void ExecuteImageAccessor2dArray(ImageAccessor[] inputImageAccessorArray, ImageAccessor[] outputImageAccessorArray)
        {
            if (pass == 0)
            {
                // collect the input
                inputImageAccessorsAll.Add(inputImageAccessorArray[0]);

                // The item count caps the appends: with 3 items, a matrix and a blender are added
                // on each call only until 3 of each are stored.
                int index = TransformableItemsCollection[0].Count;

                if (matrices.Items.Length < index)
                {
                     // Takes the matrix of the primitive that is current for this call, cast to
                     // Affine2d.
                     matrices.Add((Matrix)((Affine2d)GetPrimitive()).Matrix);
                }

                // cut rectangle for blender init
                cutRect = Int32Rect.Empty;
                var bounds = inputImageAccessorArray[0].Bounds;
                if (blenders.Items.Length < index)
                {
                    // The measuring run with no outputs leaves the union of the tile's inscribed
                    // usable rectangles in cutRect, through Execute2d; the blender receives the
                    // overlap width, the input tile size and that cutRect.
                    base.ExecuteImageAccessor2dArray(inputImageAccessorArray, null);
                    blenders.Add(new Blender(blendingOverlap, bounds.SizeX, bounds.SizeY, cutRect, false));
                }                
            }
            else
            {
                // Pass 1 uses the normal base path, which leads to PreExecute2d and Execute2d.
                base.ExecuteImageAccessor2dArray(inputImageAccessorArray, outputImageAccessorArray);
            }
        }

        /// <summary>
        /// Calculates the required transform.
        /// </summary>
        /// <param name="currentView">The current view.</param>
        /// <param name="inputBounds">The input image.</param>
        /// <param name="outputBounds">The output image.</param>
        /// <returns>The calculated origin transform.</returns>
        protected override Matrix GetOriginTransform(View currentView, SubsetBounds inputBounds, SubsetBounds outputBounds)
        {
            if (currentView == null)
            {
                return new Matrix(3, 4, true);
            }

            Matrix matrix = currentView.Matrix;
            if ((inputBounds != null) && (outputBounds != null))
            {
                // Centres use integer halving: a SizeX of 5 at StartX 10 gives 12, not 12.5.
                Numerics.Vector from = new Numerics.Vector(new double[] { (inputBounds.SizeX / 2) + inputBounds.StartX, (inputBounds.SizeY / 2) + inputBounds.StartY, 0 });
                Numerics.Vector to = new Numerics.Vector(new double[] { (outputBounds.SizeX / 2) + outputBounds.StartX, (outputBounds.SizeY / 2) + outputBounds.StartY, 0 });
                return new Matrix((double[,])matrix.GetOriginTransform(to, from));
            }

            return matrix;
        }
 
        /// <summary>
        /// Pres the execute 2d.
        /// </summary>
        /// <param name="tileContext">The tile context.</param>
        protected override void PreExecute2d(TileContext tileContext)
        {
            // Input coordinates are taken relative to the first input accessor, with the origin at
            // 0.
            tileContext.InputBoundingRect = new Int32Rect(0, 0, inputImageAccessors[0].Bounds.SizeX, inputImageAccessors[0].Bounds.SizeY);

            // Both requested rectangles are clipped to their bounding rectangles, so later reads
            // stay inside the image and output.
            tileContext.InputRect = Int32RectExtensions.Intersect(tileContext.InputRect, tileContext.InputBoundingRect, true);
            tileContext.OutputRect = Int32RectExtensions.Intersect(tileContext.OutputRect, tileContext.OutputBoundingRect, true);
        }

        /// <summary>
        /// Gets the border (2D)
        /// </summary>
        /// <returns>The used Image2dBorder.</returns>
        protected override Image2dBorder GetBorder2d()
        {
            if (pass == 0)
            {
                // Pass 0 only measures tiles, so no pixels around the tile are requested.
                return Image2dBorder.Empty;
            }

            return base.GetBorder2d();
        }

        /// <summary>
        /// Executes processing based on input 2d array of images, ouput 2D array of images and TileContext. It covers
        /// thread sync part.
        /// </summary>
        /// <param name="inputs2d">The input2d array of images.</param>
        /// <param name="outputs2d">The output 2d array of images.</param>
        /// <param name="tileContext">The tile context.</param>
        protected override void Execute2d(Image2d[] inputs2d, Image2d[] outputs2d, TileContext tileContext)
        {
            if (pass == 0)
            {
                // visible range for each input
                Int32Rect cut = inputs2d[0].InscribingRectangle(roiThreshold);

                if (!cut.IsEmpty == true)
                {
                    cut.X += tileContext.InputRect.X;
                    cut.Y += tileContext.InputRect.Y;

                    bool lockWasTaken = false;
                    object obj = lockObj;
                    try
                    {
                        // Passing lockWasTaken by ref lets the finally block exit the monitor only
                        // if it was actually entered.
                        System.Threading.Monitor.Enter(obj = lockObj, ref lockWasTaken);              
                        cutRect = cutRect.Union(cut);        
                    }
                    finally
                    {
                        if (lockWasTaken) System.Threading.Monitor.Exit(obj);
                    }                    
                }
            }
            else
            {
                // A fresh AffineFusion2d is built per output tile, sharing the arrays filled in
                // pass 0.
                AffineFusion2d affineFusion2d = new AffineFusion2d();
                affineFusion2d.Matrices = matrices.Items;
                affineFusion2d.Interpolation = Interpolation;
                affineFusion2d.TileContext = tileContext;
                affineFusion2d.Blenders = blenders.Items;
                affineFusion2d.BackgroundPixel = bkgrnd;

                if (inputImageAccessors != null)
                {
                    // The supplied inputs are replaced by one image per collected accessor; an
                    // entry stays null when that input's transformed rectangle does not reach this
                    // output tile.
                    inputs2d = new Image2d[inputImageAccessors.Count];

                    for (int index = 0; index < inputImageAccessors.Count; ++index)
                    {                        
                        // Each input needs its own clone because TransformTileContext rewrites the
                        // rectangles for that input's matrix.
                        TileContext tc = tileContext.Clone();

                        affineFusion2d.TransformTileContext(tc, index);
                        // The border is read after the context has been transformed, and it is
                        // used when loading the input image.
                        Image2dBorder border = affineFusion2d.GetBorder2d();

                        if (!tc.InputRect.IsEmpty)                        
                        {
                            inputs2d[index] = new Image2d();
                            inputs2d[index].InitializeFrom(inputImageAccessors[index], tc.InputRect, border, Image2dInitializeModes.Extent, (inputImageAccessors[index].PixelType));
                        }
                    }

                    // ExecuteSite is attached only for the duration of the Execute call.
                    affineFusion2d.ExecuteSite = ExecuteSite;
                    affineFusion2d.Execute(inputs2d, outputs2d);
                    affineFusion2d.ExecuteSite = null;
                }  
            }
        }

        /// <summary>
        /// Postexecutes.
        /// </summary>
        protected override void PostExecuteOverride()
        {
            // subblocks offset (global coordinate system)

            ImageDocument doc = Output as ImageDocument;

            // Example: with offsetX 120, an output subblock at StartX 0 moves back to 120 in the
            // global coordinate system.
            if (doc != null)
            {
                foreach (var subblock in doc.SubBlocks)
                {
                    subblock.Bounds.StartX += offsetX;
                    subblock.Bounds.StartY += offsetY;
                }
            }

            base.PostExecuteOverride();
        }

        /// <summary>
        /// Creates sub block collection and its clone.
        /// </summary>
        protected override void PreExecuteOverride()
        {
            // Subblocks come from the first source that provides them: the document's own
            // subblocks, then an accessor's subblocks over its full bounds, then a subblock
            // collection given directly.
            if ((Input as ImageDocument) != null)
            {
                // take the subblocks
                ImageSubBlockCollection tmp = (Input as ImageDocument).SubBlocks;

                if (tmp != null)
                {
                    subblocks = tmp;
                }
            }

            if (subblocks == null && (Input as ImageAccessor) != null)
            {
                subblocks = (Input as ImageAccessor).GetSubBlocks((Input as ImageAccessor).Bounds);
            }

            if (subblocks == null && (Input as ImageSubBlockCollection) != null)
            {
                subblocks = (Input as ImageSubBlockCollection);
            }

            // With no subblocks, the method returns before the base pre-execution runs.
            if (subblocks == null)
            {
                return;
            }

            if (originalBounds == null)
            {
                originalBounds = new System.Collections.Generic.List<SubsetBounds>(subblocks.Count);
            }
            originalBounds.Clear();

            base.PreExecuteOverride();           
        }       

        #endregion

        #region private methods

        private void ExecuteImageAccessorCollection_Pass1(ImageAccessorCollection outputSubset)
        {
            // The array holds the output accessors and is passed in the output slot with null
            // inputs; rendering takes its inputs from inputImageAccessors instead.
            ImageAccessor[] inputs = new ImageAccessor[outputSubset.Count];

            for (int index = 0; index < outputSubset.Count; ++index)
            {
                inputs[index] = outputSubset[index];
            }
            ExecuteImageAccessorArray(null, inputs);
        }

        private void ExecuteImageAccessorCollection_Pass0(ImageAccessorCollection inputSubset, ImageAccessorCollection outputSubset)
        {
            int inputCount = inputSubset.Count;
            // The loop count and current index feed the base progress reporting.
            TotalLoopCount += inputSubset.Count;

            for (int inputIndex = 0; inputIndex < inputCount; inputIndex++)
            {
                CurrentLoopIndex++;

                CurrentImageAccessor = inputSubset[inputIndex];
                ImageAccessor[] inputImageAccessorArray = new ImageAccessor[] { inputSubset[inputIndex] };
                // Extra inputs pair with the last output: with 4 inputs and 2 outputs, input 0
                // uses output 0 and inputs 1 to 3 use output 1.
                int outputIndex = Math.Min(inputIndex, outputSubset.Count - 1);
                ImageAccessor[] outputImageAccessorArray = new ImageAccessor[] { outputSubset[outputIndex] };

                // Each input is sent through the base array path on its own, which reaches the
                // pass 0 branch of ExecuteImageAccessor2dArray.
                base.ExecuteImageAccessorArray(inputImageAccessorArray, outputImageAccessorArray);
            }
        }

        #endregion

        #region private methods

        private SubsetBounds GetTransformedBounds(Matrix matrix, SubsetBounds subblockBounds)
        {
            SubsetBounds bounds = subblockBounds.Clone();
            // The translation is truncated toward zero and subtracted: StartX 100 with a
            // translation of −20.7 gives 120.
            bounds.StartX = subblockBounds.StartX - (int)matrix[0, 3];
            bounds.StartY = subblockBounds.StartY - (int)matrix[1, 3];

            return bounds;
        }

        /// <summary>
        /// Calls the base implementation of ExecuteImageAccessorArray with the input and output arrays taken from the parameter list.
        /// </summary>
        /// <param name="list">The input and the output image accessor arrays.</param>
        private void BaseExecuteImageAccessorArray(params object[] list)
        {
            // Both entries are cast with as, so an entry of another type reaches the base call as
            // null.
            ImageAccessor[] inputImageAccessorArray = list[0] as ImageAccessor[];
            ImageAccessor[] outputImageAccessorArray = list[1] as ImageAccessor[];

            base.ExecuteImageAccessorArray(inputImageAccessorArray, outputImageAccessorArray);
        }


        #endregion
    }    
}
