/*
 * Applies a recursive second-order filter of a chosen type to 2D images, writing Gray16 output for
 * gray input and Color output for color input. The framework repeats ExecuteCore while pass is
 * below nPasses. With tiling, the first pass filters X on row tiles and the second filters Y on
 * column tiles, reading the first pass's output; without tiling, one pass filters both axes. A
 * FunctionComposer created in PreExecuteOverride and cleared in PostExecuteOverride gives each
 * pass an equal share of progress.
 */
using Zenlelio.Micro.Reflection;
using CyriTix;
using CyriTix.Primitives;

namespace Zenlelio.Micro.Processing
{
    /// <summary>
    /// This ImageProcessingFunction applies a recursive filter on the data. It allows to use different filter functions.
    /// For each function the image is first filtered line per line and afterwards column per column.
    /// </summary>
    [Function("IIRFilter", "Performs an infinite response digital filter.")]
    public class IIRFilter : ImageProcessingFunction1In1Out
    {
        #region Private Fields
        private IirFilterType filterType;
        /// <summary>
        /// Derived from Sigma and FilterType; each setter recomputes them from both current values,
        /// so whichever is set last decides the result; for example, Sigma 2 passes 1.410474 / 2 =
        /// 0.705237.
        /// </summary>
        private double[] coefficients;
        private double sigma;
        private int pass;
        private int nPasses;
        private FunctionComposer functionComposer;
        #endregion

        #region Constructors
        public IIRFilter() { }

        #endregion

        [FunctionProperty]
        public IirFilterType FilterType
        {
            get { return filterType; }
            set
            {
                filterType = value;
                coefficients = IIRFilter2d.SecondOrderCoeff(1.410474 / sigma, filterType);
            }
        }
        [FunctionProperty()]
        public double Sigma
        {
            get { return sigma; }
            set
            {
                sigma = value;
                coefficients = IIRFilter2d.SecondOrderCoeff(1.410474 / sigma, filterType);
            }
        }

        public override bool SupportsInputPixelType(PixelType pixelType)
        {
            // Pixel-type support is decided by a fresh IIRFilter2d primitive.
            return new IIRFilter2d().SupportsInputPixelType(pixelType);
        }

        public override ProgressInfo GetProgressInfo()
        {
            // Read once into a local because PostExecuteOverride sets the field to null; the check
            // and the call then use the same instance.
            FunctionComposer localComposer = this.functionComposer;
            ProgressInfo ProgressInfo = base.GetProgressInfo();

            // function curently in execution?
            if (localComposer != null)
            {
                ProgressInfo = localComposer.GetProgressInfo(ProgressInfo);
            }
            return ProgressInfo;
        }
        protected override void InitializeOutputImageDocumentOverride(Imaging.ImageDocument referenceImageDocument, Imaging.ImageDocument outputImageDocument)
        {
            PixelType outputPixelType = PixelHelper.GetIsColor(referenceImageDocument.PixelType) ? PixelType.Bgr48 : PixelType.Gray16;
            outputImageDocument.Initialize(outputPixelType, referenceImageDocument.Bounds);
        }

        protected override void PreExecuteOverride()
        {
            base.PreExecuteOverride();
            nPasses = (UseTiling) ? 2 : 1; //1D filtering, first line per line, then column per column sum
            pass = 0;
            functionComposer = new FunctionComposer(this);
        }
        protected override bool MustRepeatExecuteCoreOverride()
        {
            // Makes the framework run ExecuteCore again until both tiled passes are done; a run
            // without tiling stops after one pass.
            return pass < nPasses;
        }
        protected override void PreExecuteCoreOverride()
        {
            base.PreExecuteCoreOverride();

            TileMode = (pass > 0) ? Image2dTileMode.MultipleColumns : Image2dTileMode.MultipleRows; //only one-dimensional tiling for processing
        }
        protected override void ExecuteImageAccessor2d(ImageAccessor inputImageAccessor, ImageAccessor outputImageAccessor)
        {
            // The second pass reads the first pass's output, so the Y filtering works on data
            // already filtered along X.
            ImageAccessor inputAccessor = (pass > 0) ? outputImageAccessor : inputImageAccessor;
            functionComposer.ExecuteImageAccessor2dArray(new ImageAccessor[] { inputAccessor }, new ImageAccessor[] { outputImageAccessor }, 1.0 / nPasses);
            // Advanced after each execution; this drives MustRepeatExecuteCoreOverride and the
            // tile mode chosen in PreExecuteCoreOverride.
            pass++;
        }
        protected override void PostExecuteOverride()
        {
            functionComposer = null;
            base.PostExecuteOverride();
        }
        protected override void Execute2d(Image2d input, Image2d output, TileContext tileContext)
        {
            output.InitializeFrom(input, Image2dInitializeModes.Extent);
            IIRFilter2d primitive = new IIRFilter2d();

            primitive.FilterType = filterType;
            primitive.Coefficients = coefficients;

            // A single pass filters both axes in one call; otherwise, the pass number selects the
            // axis.
            if (nPasses == 1)
            {
                primitive.Dimension = ProcessingDimensions.XY;
            }
            else
            {
                primitive.Dimension = (pass > 0) ? ProcessingDimensions.Y : ProcessingDimensions.X;
            }
            primitive.ExecuteSite = ExecuteSite;
            primitive.Execute(input, output);
            primitive.ExecuteSite = null;
        }
    }
}
