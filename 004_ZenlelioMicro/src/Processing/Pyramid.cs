/*
 * Builds a multi-level image pyramid by running a decimating primitive once per level, with each
 * level reading what the previous one wrote into the same output image. For each level it takes
 * padding and filter from a fresh Pyramid2d or Pyramid3d, then drives FunctionComposer either with
 * one pass over all dimensions or, when tiling, with one separable pass per dimension. The loop
 * fields, plus the coordinate lookups stored by GetTilingReference, are copied into every new
 * primitive. The output layout and the sub-blocks to drop are fixed at initialization, and those
 * sub-blocks are removed after execution.
 */
using System;
using System.Windows;
using Zenlelio.Micro.Reflection;
using CyriTix;
using CyriTix.Primitives;
using Zenlelio.Micro.Processing.Primitives;
using Zenlelio.Micro.Metadata;

namespace Zenlelio.Micro.Processing
{
    /// <summary>
    /// This function creates a pyramid image from a src image.
    /// </summary>
    [FunctionAttribute("Pyramid", "Constructs an image pyramid")]
    public class Pyramid : MultiDimensionalIPFunction1In1Out
    {

        #region Fields

        /// <summary>
        /// Exists only while ExecuteCore runs; GetProgressInfo treats null as no run in progress.
        /// </summary>
        private FunctionComposer composer;
        /// <summary>
        /// These three lookups are captured from the primitive in GetTilingReference2d or
        /// GetTilingReference3d and handed to every primitive built afterwards.
        /// </summary>
        private CoordinateLookup coordLookupX;
        private CoordinateLookup coordLookupY;
        private CoordinateLookup coordLookup3rd;
        /// <summary>
        /// Taken from the current level's primitive at the start of each level and passed unchanged
        /// to the tile primitives.
        /// </summary>
        private object filter;
        /// <summary>
        /// Identifies the pass that is running; PreExecute2d reads it to decide how to shift the
        /// tile rectangles.
        /// </summary>
        private ProcessingDimensions tilingDimension;
        /// <summary>
        /// Set from the level's input bounds before the first pass and reset to Empty before later
        /// tiled passes, so only the pass reading the level's input is padded.
        /// </summary>
        private Image3dBorder paddingBorder;
        /// <summary>
        /// Sub-block ids returned when the output was laid out; PostExecuteOverride removes them.
        /// </summary>
        private int[] unusedIds;
        /// <summary>
        /// Loop index of the level being built; the PreExecute methods and new primitives read it,
        /// so it must be set before composer runs.
        /// </summary>
        private int currentLevel;

        #endregion

        #region ctor

        /// <summary>
        /// Metadata entries are added before UpdateUI because UpdateUI looks up the Sigma and
        /// Levels entries; the Levels range 1 to 10 is only a default that UpdateLevelsMetadata
        /// narrows once an input exists.
        /// </summary>
        public Pyramid()
        {
           DecimationFilter = DecimationFilter.GaussianIir;
           Sigma = 0.7;
           CenterTiles = true;
           Levels = 1;
           Metadata.Add(new FunctionPropertyMetadata("Levels", new RangeMetadata(1, 10, 1)));
           Metadata.Add(new FunctionPropertyMetadata("PadPower2"));
           Metadata.Add(new FunctionPropertyMetadata("PyramidKind"));
           Metadata.Add(new FunctionPropertyMetadata("Sigma", new RangeMetadata(0.5, 2.0, 0.01)));
           Dimension3rd = ThirdProcessingDimension.None;
           UpdateUI();
        }

        #endregion

        #region public properties

        [FunctionProperty]
        public int Levels { get; set; }

        [FunctionPropertyAttribute]
        public bool PadPower2 { get; set; }

        /// <summary>
        /// Carries no FunctionProperty attribute; its only use here is as the last argument to
        /// RemoveSubBlocksByIds.
        /// </summary>
        public bool CenterTiles { get; set; }

        [FunctionPropertyAttribute]
        public DecimationFilter DecimationFilter { get; set; }

        [FunctionPropertyAttribute]
        public double Sigma { get; set; }

        #endregion

        #region ImageProcessingFunction overrides

        public override void UpdateMetadata()
        {
            base.UpdateMetadata();
            UpdateUI();
        }

        public override ProgressInfo GetProgressInfo()
        {
            // Read once into a local so the null check and the call use the same reference even if
            // ExecuteCore's finally clears the field in between.
            FunctionComposer progressComposer = this.composer;
            ProgressInfo progressInfo = base.GetProgressInfo();
            return progressComposer != null ? progressComposer.GetProgressInfo(progressInfo) : progressInfo;
        }

        protected override void ExecuteCore()
        {
            composer = new FunctionComposer(this);
            // The finally clears the composer even when execution throws, so GetProgressInfo falls
            // back to the base progress afterwards.
            try
            {
                base.ExecuteCore();
            }
            finally
            {
                composer = null;
            }
        }

        protected override void InitializeOutputImageOverride(object referenceImage, object outputImage)
        {
            // Only ImageDocument references are supported; anything else ends in
            // NotSupportedException.
            ImageDocument refImage = referenceImage as ImageDocument;
            if(refImage != null)
            {
                ImageDocument outImage = (ImageDocument)outputImage;

                ImageProcessingPrimitive primitive = GetPrimitive();
                SubsetBounds bounds = primitive.GetBounds(refImage);

                // The levels hold the float data the pyramid primitives write (Gray32Float for
                // every input); the layout helper's returned ids are kept for removal after execution.
                PixelType pixType = refImage.PixelType.GetIsColor() ? PixelType.Gray32Float : PixelType.Gray32Float;
                if(Dimension3rd == ThirdProcessingDimension.None)
                    unusedIds = MultiResolutionHelper.InitializePyramidImage2d(outImage, bounds, Levels, pixType);
                else
                    unusedIds = MultiResolutionHelper.InitializePyramidImage3d(outImage, bounds, UsedImageDimension, Levels, pixType);

                // Copies the input's metadata, then clears scaling and the subtype and takes the
                // display setting from the primitive rather than from the input.
                outImage.SetMetadata(refImage.Metadata.Clone());
                outImage.Metadata.Scaling = null;
                outImage.DocumentSubType = String.Empty;
                outImage.Metadata.DisplaySetting = primitive.GetDisplaySetting(refImage);
            }
            else throw new NotSupportedException();
        }

        protected override void PostExecuteOverride()
        {
            // Relies on unusedIds set by InitializeOutputImageOverride in the same run.
            MultiResolutionHelper.RemoveSubBlocksByIds(Output as ImageDocument, unusedIds, this.CenterTiles);
            base.PostExecuteOverride();
        }

        protected override ImageProcessingPrimitive GetPrimitive()
        {
            // Chooses by IsMultiDimensional, whereas UpdateLevelsMetadata chooses by Dimension3rd.
            return IsMultiDimensional ? (ImageProcessingPrimitive)Get3dPrimitive() : Get2dPrimitive();
        }

        #region 2d execution
        protected override void ExecuteImageAccessor2d(ImageAccessor inputImageAccessor, ImageAccessor outputImageAccessor)
        {
            // Each level gets an equal share of progress: with Levels 4 a level reports 0.25,
            // split into 0.125 for each tiled pass.
            double levelCnt = 1.0 / Levels;
            ImageAccessor inputImage = inputImageAccessor;
            for (currentLevel = 0; currentLevel < Levels; currentLevel++)
            {
                Pyramid2d primitive = Get2dPrimitive();
                paddingBorder = primitive.GetPaddingBorder(inputImage.Bounds);
                filter = primitive.GetFilter();
                if (UseTiling)
                {
                    // The first tiled pass works along dimension 1, reading the level's input and
                    // writing the output with padding.
                    TileMode = Image2dTileMode.TilingDimension1;
                    tilingDimension = ProcessingDimensions.Dim1;
                    composer.ExecuteImageAccessor2dArray(new ImageAccessor[] { inputImage }, new ImageAccessor[] { outputImageAccessor }, 0.5 * levelCnt);

                    // The second pass reads and writes the output accessor in place along
                    // dimension 2 with no padding.
                    TileMode = Image2dTileMode.TilingDimension2;
                    tilingDimension = ProcessingDimensions.Dim2;
                    paddingBorder = Image3dBorder.Empty;
                    composer.ExecuteImageAccessor2dArray(new ImageAccessor[] { outputImageAccessor }, new ImageAccessor[] { outputImageAccessor }, 0.5 * levelCnt);
                }
                else
                {
                    tilingDimension = ProcessingDimensions.Dim1_Dim2;
                    composer.ExecuteImageAccessor2dArray(new ImageAccessor[] { inputImage }, new ImageAccessor[] { outputImageAccessor }, levelCnt);
                }
                // From level 1 on, the input is the output accessor itself, so each level
                // decimates the previous level's result.
                inputImage = outputImageAccessor;
            }
        }

        protected override Int32Rect GetTilingReference2d(Int32Rect inputBoundingRectangle, Int32Rect outputBoundingRectangle)
        {
            // Besides returning the reference rectangle, this stores the primitive's coordinate
            // lookups so the primitives built for the tiles receive them.
            Pyramid2d primitive = Get2dPrimitive();
            Int32Rect refBbox = primitive.GetTilingReference(inputBoundingRectangle, outputBoundingRectangle);
            this.coordLookupX = primitive.CoordLookupX;
            this.coordLookupY = primitive.CoordLookupY;
            return refBbox;
        }

        protected override void  PreExecute2d(TileContext tileContext)
        {
            // Shrinks the output bound by 2 to the power of currentLevel: a 512 by 512 bound
            // becomes 128 by 128 at level 2.
            Int32Rect outputBoundingRectangle = tileContext.OutputBoundingRect;
            outputBoundingRectangle.Width >>= currentLevel;
            outputBoundingRectangle.Height >>= currentLevel;
            tileContext.OutputBoundingRect = outputBoundingRectangle;

            // Above level 0, passes whose value shares the Dim1 bit move the input window down by
            // the input bounding height shifted right by the level; height 512 at level 1 moves Y
            // by 256.
            if (currentLevel > 0)
            {
                int blockHeight = tileContext.InputBoundingRect.Height;
                if (((int)tilingDimension & (int)ProcessingDimensions.Dim1) != 0)
                {
                    Int32Rect inputRectangle = tileContext.InputRect;
                    inputRectangle.Y += blockHeight >> currentLevel;
                    tileContext.InputRect = inputRectangle;
                }
            }

            // In the Dim2 pass the output window moves down by half the already shrunk bounding
            // height, so 128 at level 2 adds 64 to Y.
            if(tilingDimension == ProcessingDimensions.Dim2)
            {
                Int32Rect outputRectangle = tileContext.OutputRect;
                outputRectangle.Y += outputBoundingRectangle.Height >> 1;
                tileContext.OutputRect = outputRectangle;
            }
            base.PreExecute2d(tileContext);
        }

        protected override void Execute2d(Image2d input2d, Image2d output2d, TileContext tileContext)
        {
            // The tile is always sized first, so an empty input still yields a full tile of zeros.
            output2d.Initialize(tileContext.OutputRect.Width, tileContext.OutputRect.Height, PixelType.Gray32Float);

            if (tileContext.InputRect.IsEmpty)
            {
                output2d.Clear(0);
                return;
            }
            Pyramid2d primitive = Get2dPrimitive();
            primitive.ExecuteSite = ExecuteSite;
            primitive.Execute(input2d, output2d);
            primitive.ExecuteSite = null;
        }
        #endregion

        #region 3d execution

        protected override void ExecuteImageAccessor3d(ImageAccessor inputImageAccessor, ImageAccessor outputImageAccessor)
        {
            // Same level loop as the 2d case, but a tiled level is split into three passes of
            // 0.3333 of its share each.
            double levelCnt = 1.0 / Levels;
            ImageAccessor inputImage = inputImageAccessor;
            for (currentLevel = 0; currentLevel < Levels; currentLevel++)
            {
                Pyramid3d primitive = Get3dPrimitive();
                paddingBorder = primitive.GetPaddingBorder(inputImage.Bounds);
                filter = primitive.GetFilter();
                if (UseTiling)
                {
                    BlockMode = Image3dTileMode.TilingDimension1;
                    tilingDimension = ProcessingDimensions.Dim1;
                    composer.ExecuteImageAccessor3dArray(new ImageAccessor[] { inputImage }, new ImageAccessor[] { outputImageAccessor }, 0.3333 * levelCnt);

                    BlockMode = Image3dTileMode.TilingDimension2;
                    tilingDimension = ProcessingDimensions.Dim2;
                    paddingBorder = Image3dBorder.Empty;
                    composer.ExecuteImageAccessor3dArray(new ImageAccessor[] { outputImageAccessor }, new ImageAccessor[] { outputImageAccessor }, 0.3333 * levelCnt);

                    BlockMode = Image3dTileMode.TilingDimension3;
                    tilingDimension = ProcessingDimensions.Dim3;
                    paddingBorder = Image3dBorder.Empty;
                    composer.ExecuteImageAccessor3dArray(new ImageAccessor[] { outputImageAccessor }, new ImageAccessor[] { outputImageAccessor }, 0.3333 * levelCnt);
                }
                else
                {
                    tilingDimension = ProcessingDimensions.All;
                    composer.ExecuteImageAccessor3dArray(new ImageAccessor[] { inputImage }, new ImageAccessor[] { outputImageAccessor }, levelCnt);
                }
                inputImage = outputImageAccessor;
            }
        }

        protected override Int32Box GetTilingReference3d(Int32Box inputBoundingBox, Int32Box outputBoundingBox)
        {
            // Also stores the third-dimension lookup, which only Pyramid3d receives.
            Pyramid3d primitive = Get3dPrimitive();
            Int32Box refBbox = primitive.GetTilingReference(inputBoundingBox, outputBoundingBox);
            this.coordLookupX = primitive.CoordLookupX;
            this.coordLookupY = primitive.CoordLookupY;
            this.coordLookup3rd = primitive.CoordLookupZ;
            return refBbox;
        }

        protected override void  PreExecute3d(BlockContext blockContext)
        {
            // Applies the 2d rectangle shifts through a tile view of the block and merges them
            // back, then shrinks depth the same way, so depth 64 at level 1 becomes 32.
            TileContext tileContext = blockContext.GetTileContext();
            PreExecute2d(tileContext);
            blockContext.Merge(tileContext);

            Int32Box outputBoundingBox = blockContext.OutputBoundingBox;
            outputBoundingBox.Depth >>= currentLevel;
            blockContext.OutputBoundingBox = outputBoundingBox;
            base.PreExecute3d(blockContext);
        }

        protected override void Execute3d(Image3d input3d, Image3d output3d, BlockContext blockContext)
        {
            // The block is sized with no border before the empty check, so an empty input box
            // gives a block of zeros.
            output3d.Initialize(blockContext.OutputBox.Width, blockContext.OutputBox.Height, blockContext.OutputBox.Depth, PixelType.Gray32Float, Image3dBorder.Empty);

            if (blockContext.InputBox.IsEmpty)
            {
                output3d.Clear(0);
                return;
            }
            Pyramid3d primitive = Get3dPrimitive();
            primitive.ExecuteSite = ExecuteSite;
            primitive.Execute(input3d, output3d);
            primitive.ExecuteSite = null;
        }
        #endregion
        #endregion

        #region Implementation details

        /// <summary>
        /// Builds a new primitive on every call from the current field values, so the primitive
        /// sees whatever the loop set last; the 2d primitive takes only the BorderSlice of the 3d
        /// padding border.
        /// </summary>
        private Pyramid2d Get2dPrimitive()
        {
            return new Pyramid2d
            {
               DecimationFilter = this.DecimationFilter,
               TilingDimension = this.tilingDimension,
               Level = this.currentLevel,
               AllLevels = this.Levels,
               CoordLookupX = this.coordLookupX,
               CoordLookupY = this.coordLookupY,
               Filter = this.filter,
               PadPow2 = this.PadPower2,
               PaddingBorder = this.paddingBorder.BorderSlice,
               Sigma = this.Sigma,
            };
        }

        /// <summary>
        /// Same snapshot as Get2dPrimitive, plus the third dimension and its lookup, and it takes
        /// the full 3d padding border.
        /// </summary>
        private Pyramid3d Get3dPrimitive()
        {
            return new Pyramid3d
            {
                DecimationFilter = this.DecimationFilter,
                TilingDimension = this.tilingDimension,
                Level = this.currentLevel,
                AllLevels = this.Levels,
                Dim3rd = UsedImageDimension,
                CoordLookupX = this.coordLookupX,
                CoordLookupY = this.coordLookupY,
                CoordLookupZ = this.coordLookup3rd,
                PaddingBorder = this.paddingBorder,
                Filter = this.filter,
                Sigma = this.Sigma,
                PadPow2 = this.PadPower2
            };
        }

        private void UpdateUI()
        {
            UpdateSigmaMetadata();
            UpdateLevelsMetadata();
        }

        void UpdateLevelsMetadata()
        {
            // Does nothing until an input is attached; then the primitive gives the highest level
            // for the input bounds, the slider is narrowed to 1 through that value, and Levels is
            // clamped, so Levels 8 with a maximum of 5 becomes 5.
            if(this.Input != null)
            {
                SubsetBounds bounds = this.Input.Bounds.Clone();
                int maxLevel = Dimension3rd == ThirdProcessingDimension.None ?
                    Get2dPrimitive().GetMaxDecimationLevel(bounds) :
                    Get3dPrimitive().GetMaxDecimationLevel(bounds);

                SetSlider("Levels", 1, maxLevel, 1);
                Levels = Math.Min(Levels, maxLevel);
            }
        }

        void UpdateSigmaMetadata()
        {
           // Sigma is shown only for GaussianIir and GaussianFir and hidden for every other
           // filter.
           if((this.DecimationFilter == DecimationFilter.GaussianIir) || (this.DecimationFilter == DecimationFilter.GaussianFir))
           {
              Metadata["Sigma"].Visibility = System.Windows.Visibility.Visible;
           }
           else
           {
              Metadata["Sigma"].Visibility = System.Windows.Visibility.Collapsed;
           }
        }

        /// <summary>
        /// Method to update the slider settings
        /// Param string: item name
        /// Param double: setValLow, setValHigh, setChange: minimum, maximum and small change of the slider
        /// </summary>
        void SetSlider(string item, double setValLow, double setValHigh, double setChange)
        {
            // Edits the RangeMetadata instance added in the constructor in place, so that range is
            // the one that gets narrowed.
            RangeMetadata metaData = Metadata.GetValueMetadata<RangeMetadata>(item);
            metaData.Maximum = setValHigh;
            metaData.Minimum = setValLow;
            metaData.SmallChange = setChange;
        }
        #endregion
    }
}
