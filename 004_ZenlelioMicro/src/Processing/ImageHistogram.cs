/*
 * Computes an intensity histogram of the input image by running ImageHistogram2d on each 2D plane
 * or tile and merging the partial results into the shared HistogramCollection exposed as
 * Histogram. PreExecuteOverride must run first: it resets that collection to empty histograms
 * sized for the pixel type, and for scaled non-integer input it turns tiling off.
 * ExecuteImageAccessor2dArray can downsample an oversized plane with Resample, then passes it
 * through the composer to InternalExecute2dAccessor. That method either leaves multi-block data to
 * the base implementation or wraps a single block as an Image2d and calls Execute2d directly. The
 * composer exists only while ExecuteCore runs and splits progress among these steps.
 */
using System;
using System.Linq;
using System.Windows;
using CyriTix;
using Zenlelio.Micro.Processing.Numerics;
using CyriTix.Primitives;
using Zenlelio.Micro.Reflection;
using Zenlelio.Micro.Processing.Primitives;
using Zenlelio.Micro.Utilities;

namespace Zenlelio.Micro.Processing
{
    /// <summary>
    /// Calculate an image2d's histogram, total sum and average.
    /// </summary>
    [Function("ImageHistogram", "Calculates the histogram and statistics of an image")]
    public class ImageHistogram : ImageProcessingFunction
    {
        #region Fields

        private ImageProcessingFunction.FunctionComposer composer;
        private HistogramCollection histogram;
        private int histogramLength;
        private bool scaleHistogram;
        private int maximum2dDataSize;
        private StatisticsEvaluationMode evaluationMode;
        private bool oldUseTiling;
        private int savedHistogramLength;

        #endregion

        #region Construction

        public ImageHistogram() :base()
        {
            histogram = new HistogramCollection();
            // The default bin count is 65536, which is also the upper bound the HistogramLength
            // setter allows.
            this.histogramLength = 1 << 16;
            this.scaleHistogram = true;
            // Any value of zero or less turns downsampling off, because
            // ExecuteImageAccessor2dArray only resamples when the value is positive.
            this.maximum2dDataSize = -1;

            this.TileMode = Image2dTileMode.Duplicate;
            this.UseDirtyHandling = false;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets the bitmap to process.
        /// </summary>
        [FunctionProperty(FunctionPropertyCategories.Parameter)]
        public IImage Input
        {
            get { return this.InputImages.GetItemSafe(0); }
            set { this.InputImages.SetItemSafe(0, value); }
        }

        /// <summary>
        /// Gets the histogramm.
        /// </summary>
        [FunctionProperty]
        public HistogramCollection Histogram
        {
            get { return histogram; }
        }

        /// <summary>Gets or sets the histogram resolution length.</summary>
        /// <value>The histogram resolution.</value>
        [FunctionProperty]
        public int HistogramLength
        {
            get { return this.histogramLength; }
            // Values are clipped into the range 2 to 65536, so a request for 100000 bins becomes
            // 65536.
            set { this.histogramLength = IpMath.Clip(value, 1 << 16, 2); }
        }

        /// <summary>
        /// Gets or sets a value indicating whether a float image should be scaled before the histogram is calculated.
        /// </summary>
        [FunctionProperty]
        public bool ScaleHistogram
        {
            get { return this.scaleHistogram; }
            set { this.scaleHistogram = value; }
        }

        /// <summary>Gets or sets the maximum2d data size.</summary>
        /// <value>The maximum2d data size.</value>
        [FunctionProperty]
        public int Maximum2dDataSize
        {
            get { return this.maximum2dDataSize; }
            set { this.maximum2dDataSize = value; }
        }

        /// <summary>Gets or sets the evaluation mode.</summary>
        /// <value>The evaluation mode.</value>
        [FunctionProperty]
        public StatisticsEvaluationMode EvaluationMode
        {
            get { return this.evaluationMode; }
            set { this.evaluationMode = value; }
        }

        #endregion

        #region Methods

        /// <summary>Determines whether the specified pixel type is supported as input.</summary>
        /// <param name="pixelType">Type of the pixel.</param>
        /// <returns>
        ///   <c>true</c> if the specified pixel type is supported; otherwise, <c>false</c>.
        /// </returns>
        public override bool SupportsInputPixelType(PixelType pixelType)
        {
            // The decision is delegated to ImageHistogram2d, so only pixel types that Execute2d
            // can process are accepted.
            return new ImageHistogram2d().SupportsInputPixelType(pixelType);
        }

        /// <summary>Gets the progress info.</summary>
        /// <returns>Progress information.</returns>
        public override ProgressInfo GetProgressInfo()
        {
            // The field is copied into a local, so a reset to null at the end of ExecuteCore
            // cannot happen between the null check and the call.
            ImageProcessingFunction.FunctionComposer pi = this.composer;
            ProgressInfo pi2 = base.GetProgressInfo();
            if (pi != null)
            {
                return pi.GetProgressInfo(pi2);
            }
            return pi2;
        }

        /// <summary>Executes the implementation of the execution of a function.</summary>
        protected override void ExecuteCore()
        {
            // ExecuteImageAccessor2dArray depends on this composer being set, so it only works
            // inside this try block.
            this.composer = new ImageProcessingFunction.FunctionComposer(this);
            try
            {
                base.ExecuteCore();
            }
            finally
            {
                this.composer = null;
            }
        }

        /// <summary>Called before execute overrides <see cref="M:Ormp.Function.PreExecute" />.</summary>
        protected override void PreExecuteOverride()
        {
            base.PreExecuteOverride();
            this.savedHistogramLength = histogramLength;
            this.oldUseTiling = this.UseTiling;
            if (this.Input != null)
            {
                ImageAccessor imageAccessor = ImageProcessingFunction.GetObjectAsImageAccessor(this.Input);
                if (imageAccessor == null)
                    throw new ArgumentException("No valid image object");
                PixelType pixelType = imageAccessor.PixelType;
                if (PixelHelper.GetIsInteger(pixelType))
                {
                    // Integer types never need more bins than distinct values. For a type whose
                    // maximum is 255, a length of 65536 is cut to 256. The field itself is
                    // overwritten for this run and restored in PostExecuteOverride.
                    histogramLength = Math.Min(histogramLength, (int)PixelHelper.GetMaxValue(pixelType) + 1);
                }
                else if (scaleHistogram)
                {
                    // For scaled non-integer input each plane reaches Execute2d whole.
                    this.UseTiling = false;
                }
                // The array comes from ImageHistogram2d, so the collection lines up by index with
                // the histograms each Execute2d call produces, which the merge loop requires.
                Histogram[] list = ImageHistogram2d.GetNewHistogramArray(histogramLength, pixelType, evaluationMode, scaleHistogram);
                // Clearing first keeps results from an earlier run out of the merge.
                histogram.Clear();
                foreach (Histogram hist in list)
                    histogram.Add(hist);
            }
        }

        /// <summary>Executes the image accessor2d array.</summary>
        /// <param name="inputImageAccessorArray">The input image array.</param>
        /// <param name="outputImageAccessorArray">The output image array.</param>
        protected override void ExecuteImageAccessor2dArray(ImageAccessor[] inputImageAccessorArray, ImageAccessor[] outputImageAccessorArray)
        {
            // Each loop iteration gets an equal share of progress. With a TotalLoopCount of 4 the
            // share is 0.25; when resampling happens, the resample and the histogram steps get
            // 0.125 each.
            double weight = 1.0 / this.TotalLoopCount;
            ImageAccessor input = inputImageAccessorArray[0];
            if (this.maximum2dDataSize > 0 && this.maximum2dDataSize < input.Bounds.GetTotalSize())
            {
                weight *= .5;
                // Both axes use the square root of the size ratio, so the pixel count lands near
                // the limit. For example, 4,000,000 pixels with a limit of 1,000,000 gives a scale
                // of 0.5 per axis and about 1,000,000 pixels.
                double scale = Math.Sqrt(this.maximum2dDataSize) / Math.Sqrt(input.Bounds.GetTotalSize());
                Resample resample = new Resample();
                resample.Input = input;
                resample.ScaleX = scale;
                resample.ScaleY = scale;
                resample.ForceSizes = true;
                resample.Output = ImageAccessor.CreateStandaloneInstance(resample.GetOutputBounds(input), input.PixelType);
                // Nearest-neighbour sampling copies existing pixel values and never blends them,
                // so the downsampled histogram contains only intensities present in the source.
                resample.Interpolation = Interpolation.NearestNeighbour;
                resample.Dimension3rd = ThirdProcessingDimension.Single;
                this.composer.ExecuteSubFunction(resample, weight);
                // From here on the histogram is taken from the resampled copy, not from the
                // original accessor.
                input = resample.Output as ImageAccessor;
            }
            this.composer.ExecuteDelegateFunction(this.InternalExecute2dAccessor, new ImageAccessor[] { input }, null, weight);
        }

        /// <summary>Called after execution overrides <see cref="M:Ormp.Function.PostExecute" />.</summary>
        protected override void PostExecuteOverride()
        {
            // This restores the flag and length saved in PreExecuteOverride.
            this.UseTiling = oldUseTiling;
            this.histogramLength = savedHistogramLength;
        }

        /// <summary>Executes the specified input image on a 2d basis.</summary>
        /// <param name="input">The input image.</param>
        /// <param name="output">The output image.</param>
        protected override void Execute2d(Image2d[] input, Image2d[] output, TileContext tileContext)
        {
            // This local shares its name with the field; this.histogram below refers to the shared
            // collection that receives the merge.
            ImageHistogram2d histogram = new ImageHistogram2d();
            histogram.HistogramLength = histogramLength;
            histogram.ScaleHistogram = scaleHistogram;
            histogram.EvaluationMode = evaluationMode;
            // The execute site is lent only for the duration of this call and cleared right after.
            histogram.ExecuteSite = this.ExecuteSite;
            histogram.Execute(input[0], null);
            histogram.ExecuteSite = null;
            // Each partial histogram is merged into the entry at the same index. Locking the
            // target entry keeps concurrent Execute2d calls on other planes or tiles from
            // interleaving their merges.
            for (int i = 0; i < this.histogram.Count; i++)
            {
                Histogram localHist = this.histogram[i];
                lock (localHist)
                    localHist.Merge(histogram.Histogram[i]);
            }
        }

        private void InternalExecute2dAccessor(ImageAccessor[] inputAccessorArray, ImageAccessor[] outputAccessorArray)
        {
            ImageSubBlockCollection imageSubBlockCollection = inputAccessorArray[0].GetSubBlocks();
            // Data split into several sub-blocks is left to the base implementation.
            if(imageSubBlockCollection != null && imageSubBlockCollection.Count > 1)
            {
              base.ExecuteImageAccessor2dArray(inputAccessorArray, outputAccessorArray);
              return;
            }

            Image2d image2d = null;
            try
            {
                // A null or empty sub-block collection makes this indexing throw, which also falls
                // back to the base path.
                image2d = Image2d.CreateProxy(imageSubBlockCollection[0]);
            }
            catch
            {
                base.ExecuteImageAccessor2dArray(inputAccessorArray, outputAccessorArray);
                image2d = null;
            }

            if (image2d != null)
            {
                try
                {
                    // The tile context covers the whole proxy image, so Execute2d treats it as a
                    // single tile.
                    TileContext context = new TileContext(new Int32Rect(0, 0, image2d.Width, image2d.Height));
                    this.Execute2d(new Image2d[] { image2d }, null, context);
                }
                finally
                {
                    // This cleanup runs even when Execute2d throws, and the proxy is disposed
                    // after every use.
                    inputAccessorArray.EnableSwap(true);
                    image2d.Dispose();
                }
            }
        }

        #endregion
    }
}
