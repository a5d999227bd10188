/*
 * Holds the shared state of the 2D affine filters: a 3×4 matrix, the interpolation mode, the
 * background pixel and a switch for the decimation filter. Tile processing first calls
 * TransformTileContext, which maps the corners of a tile's output rect through the matrix to find
 * the input rect to read. ModifyMatrix then rebuilds the stored matrix from that tile's input and
 * output origins. Before downscaling, DecimationFilter smooths the input in place with a
 * windowed-sinc kernel, but only for transforms whose axes are merely kept or swapped, with flips
 * or scaling. GetSpan derives output size from the inverse of the matrix's 2×2 part, and
 * PresetProgressStepsForDecimation sizes the progress range for the extra filter passes.
 */
namespace Zenlelio.Micro.Processing.Primitives
{
    using System;
    using System.Linq;
    using Zenlelio.Micro;
    using Zenlelio.Micro.Document;
    using CyriTix;
    using CyriTix.Primitives;
    using Zenlelio.Micro.Metadata;
    using Zenlelio.Micro.Processing.Numerics;
    using Zenlelio.Micro.Utilities;
    using System.Windows;

    /// <summary>
    /// Summary description for Affine2dBase.
    /// </summary>
    public abstract partial class AffineBase2d : FilterBase2d
    {
        #region Constants

        private const float DefaultBkg = 0;

        #endregion

        #region Fields

        private Interpolation interpolation;
        /// <summary>
        /// The constructors set this to identity. Rows 0 and 1 hold the x and y mapping: the 2×2
        /// linear part sits in columns 0–1 and the translation in column 3, as
        /// IsOrthometricIntegerTransform reads it.
        /// </summary>
        private Matrix matrix = new Matrix(3, 4);

        #endregion

        #region Constructors

        /// <summary>
        /// Creates Affine2dBase primitive.
        /// </summary>
        protected AffineBase2d()
            : base()
        {
            this.matrix.SetIdentity();
        }

        /// <summary>
        /// Creates Affine2dBase primitive.
        /// </summary>
        protected AffineBase2d(Image2d input, Image2d output)
        {
            this.Input = input;
            this.Output = output;
            this.matrix.SetIdentity();
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets the matrix values for the affine transform.
        /// </summary>
        public double[,] Matrix
        {
            // Converts between Matrix and a plain array in both directions. Setting it replaces
            // the whole matrix, including the translation column, and a later ModifyMatrix call
            // overwrites it again.
            get { return (double[,])matrix; }
            set { matrix = (Matrix)value; }
        }

        /// <summary>
        /// Gets or sets the Interpolation method to be used for the transformation.
        /// </summary>
        /// <remarks>The default is <see cref="Zenlelio.Micro.Processing.Numerics.Interpolation.None"/>.</remarks>
        public Interpolation Interpolation
        {
            get { return this.interpolation; }
            set { this.interpolation = value; }
        }

        /// <summary>
        /// Gets or sets whether to ignore the decimation filter.
        /// </summary>
        public bool IgnoreDecimationFilter { get; set; }

        /// <summary>
        /// Returns or sets the background value.
        /// </summary>
        public object BackgroundPixel { get; set; }

        /// <summary>
        /// Returns the background as an R, G, B float array.
        /// </summary>
        protected float[] Bv {
            // Always returns a new array. Colour pixels come back in Blue, Green, Red order, while
            // gray pixels and scalars repeat one value three times. Null and any unlisted type
            // give three zeros. Dispatch uses the runtime type's simple name, so a subclass of a
            // listed pixel type falls to the default.
            get {
                var bkg_value = this.BackgroundPixel;
                if (bkg_value == null) return new float[3];

                switch (bkg_value.GetType().Name) {
                    case "Gray8Pixel":
                        return new float[] { ((Gray8Pixel)bkg_value).Value, ((Gray8Pixel)bkg_value).Value, ((Gray8Pixel)bkg_value).Value };

                    case "Gray16Pixel":
                        return new float[] { ((Gray16Pixel)bkg_value).Value, ((Gray16Pixel)bkg_value).Value, ((Gray16Pixel)bkg_value).Value };

                    case "Gray32FloatPixel":
                        return new float[] { ((Gray32FloatPixel)bkg_value).Value, ((Gray32FloatPixel)bkg_value).Value, ((Gray32FloatPixel)bkg_value).Value };

                    case "Bgr24Pixel":
                        return new float[] { ((Bgr24Pixel)bkg_value).Blue, ((Bgr24Pixel)bkg_value).Green, ((Bgr24Pixel)bkg_value).Red };

                    case "Bgr48Pixel":
                        return new float[] { ((Bgr48Pixel)bkg_value).Blue, ((Bgr48Pixel)bkg_value).Green, ((Bgr48Pixel)bkg_value).Red };

                    case "Bgr96FloatPixel":
                        return new float[] { ((Bgr96FloatPixel)bkg_value).Blue, ((Bgr96FloatPixel)bkg_value).Green, ((Bgr96FloatPixel)bkg_value).Red };

                    case "Byte":
                    case "UInt16":
                    case "Single":
                    case "Double":
                        return new float[] { Convert.ToSingle(bkg_value), Convert.ToSingle(bkg_value), Convert.ToSingle(bkg_value) };

                    case "Byte[]":
                    case "UInt16[]":
                    case "Single[]":
                    case "Double[]":
                        {
                            int i = 0;
                            float[] bv = null;
                            // Arrays shorter than three are padded with zeros and longer ones keep
                            // every element: a Byte[] {7} gives {7, 0, 0}, and a Double[] of four
                            // values gives four floats.
                            bv = new float[Math.Max(3, ((Array)bkg_value).Length)];
                            foreach (var bc in (Array)bkg_value) bv[i++] = Convert.ToSingle(bc);
                            return bv;
                        }

                    default:
                        return new float[] { 0, 0, 0 };
                }
            }
        }

        #endregion

        #region Methods
        /// <summary>
        /// Transform TileContext by the image's affine matrix and
        /// set Input- and Output rects.
        /// </summary>
        /// <param name="tileContext"></param>
        /// <param name="overlapWeight"></param>
        public void TransformTileContext(TileContext tileContext, double overlapWeight)
        {
            // A weight of zero leaves OutputRect unchanged; otherwise the border is the rect size
            // times the weight, rounded. Example: X 200, Width 100 and weight 0.1 give a border of
            // 10, so X becomes 190 and Width becomes 120 before clipping to OutputBoundingRect.
            if (overlapWeight != 0.0)
            {
                int borderX = (int)(tileContext.OutputRect.Width * overlapWeight + 0.5);
                int borderY = (int)(tileContext.OutputRect.Height * overlapWeight + 0.5);
                Int32Rect enlargedOutputRect = tileContext.OutputRect;
                enlargedOutputRect.X -= borderX;
                enlargedOutputRect.Y -= borderY;
                enlargedOutputRect.Width += 2 * borderX;
                enlargedOutputRect.Height += 2 * borderY;

                // The passed context's OutputRect is overwritten, so the caller sees the enlarged,
                // clipped rect afterwards, and the input rect is derived from it.
                tileContext.OutputRect = enlargedOutputRect.Intersect(tileContext.OutputBoundingRect);
            }
            this.TransformTileContext(tileContext);
        }

        /// <summary>
        /// Transform TileContext by the image's affine matrix and
        /// set Input- and Output rects.
        /// </summary>
        /// <param name="tileContext"></param>
        /// <param name="useOverlap"></param>
        public void TransformTileContext(TileContext tileContext, bool useOverlap)
        {
            // true maps to a weight of 1.0, so the border equals the full tile width and height.
            this.TransformTileContext(tileContext, useOverlap ? 1.0 : 0.0);
        }

        /// <summary>
        /// Transform TileContext by the image's affine matrix and set
        /// Input- and Output rects.
        /// </summary>
        /// <param name="tileContext"></param>
        public void TransformTileContext(TileContext tileContext)
        {
            // Transform corners of output rect by Affine matrix
            double left = tileContext.OutputRect.X - 0.5;
            // The ±0.5 moves each corner from a pixel centre to the outer pixel edge, so the
            // transformed quad covers whole pixels. Example: X 10 and Width 20 give left 9.5 and
            // right 30.5.
            double top = tileContext.OutputRect.Y - 0.5;
            double right = (tileContext.OutputRect.X + tileContext.OutputRect.Width) + 0.5;
            double bottom = (tileContext.OutputRect.Y + tileContext.OutputRect.Height) + 0.5;
            var v = new double[][,]
                    {
                        new double[,] {{left},{top},{1}},
                        new double[,] {{right},{top},{1}},
                        new double[,] {{right},{bottom},{1}},
                        new double[,] {{left},{bottom},{1}}
                    };

            //  Construct the affine matrix of the image
            Matrix m = new Matrix();
            // The corners go through a matrix built by SetObbevikAffineMatrix from the stored
            // one, not through the stored matrix directly.
            m.SetObbevikAffineMatrix(this.matrix, 2);
            // When the input and output bounding rects differ, the half-sizes of both are passed
            // to GetOriginTransform; when they are equal, the built matrix is used as it is.
            if (tileContext.InputBoundingRect != tileContext.OutputBoundingRect)
            {
                var v1 = new double[,]
                {
                    {0.5 * tileContext.InputBoundingRect.Width},
                    {0.5 * tileContext.InputBoundingRect.Height}
                };
                var v2 = new double[,]
                {
                    {0.5 * tileContext.OutputBoundingRect.Width},
                    {0.5 * tileContext.OutputBoundingRect.Height}
                };
                m = m.GetOriginTransform((Matrix)v1, (Matrix)v2);
            }

            var vt = new Matrix[4];
            for (int i = 0; i < 4; i++)
            {
                // Each corner is a homogeneous column (x, y, 1), so the product includes the
                // translation.
                vt[i] = m * (Matrix)v[i];
            }
            // The code takes lowerBound as the top-left and upperBound as the bottom-right of the
            // four transformed corners; row 0 is x and row 1 is y.
            var upperBound = vt[0] | vt[1] | vt[2] | vt[3];
            var lowerBound = vt[0] & vt[1] & vt[2] & vt[3];
            // Rounds outward by half a pixel and adds one so that both end pixels are included.
            // With identity and corners 9.5 and 30.5: X = (int)9.0 = 9, the right edge = (int)31.0
            // = 31, and Width = 31 − 9 + 1 = 23. The casts truncate toward zero, so −0.8 becomes
            // 0, not −1.
            var rect = new Rect(
                (int)(lowerBound[0, 0] - 0.5),
                (int)(lowerBound[1, 0] - 0.5),
                (int)(upperBound[0, 0] + 0.5) - (int)(lowerBound[0, 0] - 0.5) + 1, 
                (int)(upperBound[1, 0] + 0.5) - (int)(lowerBound[1, 0] - 0.5) + 1);
            var bounds = new Rect(tileContext.InputBoundingRect.X, tileContext.InputBoundingRect.Y, tileContext.InputBoundingRect.Width, tileContext.InputBoundingRect.Height);
            // Clips to the input image. Rect.Intersect turns the rect into Rect.Empty when there
            // is no overlap, and the test below then stores Int32Rect.Empty.
            rect.Intersect(bounds);
            if (rect.IsEmpty)
            {
                tileContext.InputRect = Int32Rect.Empty;
            }
            else
            {
                tileContext.InputRect = new Int32Rect((int)rect.X, (int)rect.Y, (int)rect.Width, (int)rect.Height);
            }
        }

        /// <inheritdoc/>
        public virtual void ModifyMatrix(TileContext tileContext)
        {
            // Starts from the stored matrix, so a second call builds on the result of the first.
            // It must run after TransformTileContext has set this tile's InputRect, because the
            // negated origins of InputRect and OutputRect feed the second GetOriginTransform.
            var m = new Matrix((double[,])this.matrix);
            if (tileContext.InputBoundingRect != tileContext.OutputBoundingRect)
            {
                var v1 = new double[,]
                {
                    {0.5 * tileContext.InputBoundingRect.Width},
                    {0.5 * tileContext.InputBoundingRect.Height}
                };
                var v2 = new double[,]
                {
                    {0.5 * tileContext.OutputBoundingRect.Width},
                    {0.5 * tileContext.OutputBoundingRect.Height}
                };
                m = m.GetOriginTransform((Matrix)v1, (Matrix)v2);
            }

            var m1 = new double[,] { { -tileContext.InputRect.X }, { -tileContext.InputRect.Y } };
            var m2 = new double[,] { { -tileContext.OutputRect.X }, { -tileContext.OutputRect.Y } };
            // Overwrites the field, so every later use on this instance, including GetSpan and
            // DecimationFilter, sees the tile-adjusted matrix.
            this.matrix = m.GetOriginTransform((Matrix)m1, (Matrix)m2);
        }

        /// <summary>
        /// Get the output image span of an input image region after the position has been transformed.
        /// </summary>
        /// <param name="inputWidth">region horizontal size as input</param>
        /// <param name="inputHeight">region vertical size as input</param>
        /// <param name="outputWidth">output horizontal span based on the transformation</param>
        /// <param name="outputHeight">output vertical span based on the transformation</param>
        /// <returns>true if output horizontal or vertical span is different from the input span, otherwise false</returns>
        public bool GetSpan(int inputWidth, int inputHeight, out int outputWidth, out int outputHeight)
        {
            // Only the 2×2 linear part is inverted, so translation never affects the span. Each
            // output side is the rounded sum of the absolute contributions of both input sides.
            // Example: scale 0.5 on both axes inverts to 2, so 100×50 becomes 200×100; the swap
            // [[0,1],[1,0]] turns 100×50 into 50×100.
            var aMatrix = new Matrix(new double[,] { { matrix[0, 0], matrix[0, 1] }, { matrix[1, 0], matrix[1, 1] } });
            aMatrix.Inverse();
            outputWidth = (int)(Math.Abs(aMatrix[0, 0] * inputWidth) + Math.Abs(aMatrix[0, 1] * inputHeight) + 0.5);
            outputHeight = (int)(Math.Abs(aMatrix[1, 0] * inputWidth) + Math.Abs(aMatrix[1, 1] * inputHeight) + 0.5);
            // Returns true whenever either side changes, including changes caused only by
            // rounding.
            return (inputWidth != outputWidth || inputHeight != outputHeight);
        }

        /// <summary>
        /// Fusion transform of an input Image2d onto an output image.
        /// </summary>
        public void FusionTransform(Image2dData imageIn,
                                    Image2dData weights,
                                    Image2dData imageOut,
                                    Blender blender,
                                    ProjectionMethod fusionMethod)
        {
            // Average uses the weights image and Maximum ignores it. Any other method throws
            // before anything is written.
            switch (fusionMethod)
            {
                case ProjectionMethod.Average:
                    this.FusionTransformAverage(imageIn, weights, imageOut, blender);
                    break;
                case ProjectionMethod.Maximum:
                    this.FusionTransformMax(imageIn, imageOut, blender);
                    break;
                default:
                    throw new NotImplementedException("Method is not implemented.");
            }
        }

        /// <summary>
        /// Gets a copy of the metadata store of the specified reference image.
        /// </summary>
        /// <param name="referenceImage">
        /// The image document or image accessor from which to take the metadata.
        /// </param>
        /// <returns>
        /// The copied metadata store, or null if the reference image is not supported.
        /// </returns>
        public override ImageMetadataStore GetMetadata(object referenceImage)
        {
            // Any other type, including null, falls through to null.
            if (referenceImage is ImageDocument)
            {
                return (referenceImage as ImageDocument).Metadata.Clone(true);
            }

            if (referenceImage is ImageAccessor)
            {
                return (referenceImage as ImageAccessor).Metadata.Clone(true);
            }

            return null;
        }

        #endregion

        #region Helpers
        /// <summary>
        /// Compute the nearest integer for a float.
        /// </summary>
        private static int NINT(float x)
        {
            // Rounds half away from zero: 2.5 gives 3, −2.5 gives −3 and 1.4 gives 1.
            return (int)((x >= 0.0f) ? x + 0.5 : x - 0.5);
        }

        /// <summary>
        /// Generates a resampling kernel tuned for decimation (in one direction) (Sinc with Hamming window).
        /// </summary>
        /// <returns></returns>
        private float[] MakeDecimationKernel(double scale, int kernelSize)
        {
            // Each tap is a sinc with cutoff scale, weighted by a Hamming window. The taps are
            // then divided by their sum so the kernel totals 1. offset counts down from
            // kernelSize/2, so the centre tap has offset 0 and takes the limit value scale.
            var kernel = new float[kernelSize];
            float kernelSum = 0;
            int maxPos = kernelSize / 2;

            for (int t = 0, offset = maxPos; t < kernelSize; ++t, --offset)
            {
                double A = 0.54 - 0.46 * Math.Cos(2 * Math.PI * t / (kernelSize - 1));
                double v = Math.PI * offset;
                // Example with scale 0.5 and kernelSize 5: the offsets are 2, 1, 0, −1, −2 and the
                // windows are 0.08, 0.54, 1, 0.54, 0.08. This gives raw taps 0, 0.172, 0.5, 0.172,
                // 0, with sin π = 0 at ±2. Dividing by the sum 0.844 gives about 0.592 at the
                // centre and 0.204 beside it.
                kernelSum += kernel[t] = (float)((v != 0.0) ? (A * Math.Sin(scale * v) / v) : scale);
            }
            for (long i = 0; i < kernelSize; ++i)
            {
                kernel[i] /= kernelSum;
            }
            return kernel;
        }

        /// <summary>
        /// Run the decimation filter to apply in the x or y direction.
        /// </summary>
        /// <remarks>
        /// Will be used only if the transform is orthometric, otherwise the filter is ignored silently.
        /// </remarks>
        /// <param name="image">The input Image2d which is to be filtered 'in place'.</param>
        private unsafe void DecimationFilter(Image2dData image)
        {
            int[] axisVector;

            // We do not need a filter or it is not orthometric
            if (this.IgnoreDecimationFilter || this.interpolation == Interpolation.None || !this.IsOrthometricTransform(out axisVector))
            {
                return;
            }

            // axisVector gives the column holding each row's only non-zero entry, so these are
            // output-per-input step ratios. Example: matrix[0,0] = 2 gives scalingX 0.5, which
            // needs smoothing, while 0.5 gives 2, which does not.
            var scalingX = Math.Abs(1.0 / this.matrix[0, axisVector[0]]);
            var scalingY = Math.Abs(1.0 / this.matrix[1, axisVector[1]]);
            // The kernel length follows the filter border (TotalWidth + 1 and TotalHeight + 1).
            var border = this.CheckBorders(image, this.GetBorder2d());

            // Rows are filtered before columns, both in place on the same image, so the column
            // pass sees the row-smoothed values. An unlisted pixel type throws ArgumentException,
            // but only when that axis is actually downscaled.
            if (scalingX < 1.0)
            {
                this.SiteHelper.Message = "Decimation filter, rows ...";
                float[] kernelX = this.MakeDecimationKernel(scalingX, border.TotalWidth + 1);

                switch (image.PixelType)
                {
                    case PixelType.Gray8:
                        this.RunKernelX(image, new KernelByteSeparable(DecKernel), kernelX);
                        break;
                    case PixelType.Bgr24:
                        this.RunKernelX(image, new KernelByteSeparable(DecKernelBGR), kernelX);
                        break;
                    case PixelType.Gray16:
                        this.RunKernelX(image, new KernelWordSeparable(DecKernel), kernelX);
                        break;
                    case PixelType.Bgr48:
                        this.RunKernelX(image, new KernelWordSeparable(DecKernelBGR), kernelX);
                        break;
                    case PixelType.Gray32Float:
                        this.RunKernelX(image, new KernelFloatSeparable(DecKernel), kernelX);
                        break;
                    default:
                        throw new ArgumentException("Pixel type is not supported");
                }
            }
            if (scalingY < 1.0)
            {
                this.SiteHelper.Message = "Decimation filter, columns ...";
                var kernelY = this.MakeDecimationKernel(scalingY, border.TotalHeight + 1);

                switch (image.PixelType)
                {
                    case PixelType.Gray8:
                        this.RunKernelY(image, new KernelByteSeparable(DecKernel), kernelY);
                        break;
                    case PixelType.Bgr24:
                        this.RunKernelY(image, new KernelByteSeparable(DecKernel), kernelY);
                        break;
                    case PixelType.Gray16:
                        this.RunKernelY(image, new KernelWordSeparable(DecKernel), kernelY);
                        break;
                    case PixelType.Bgr48:
                        this.RunKernelY(image, new KernelWordSeparable(DecKernel), kernelY);
                        break;
                    case PixelType.Gray32Float:
                        this.RunKernelY(image, new KernelFloatSeparable(DecKernel), kernelY);
                        break;
                    default:
                        throw new ArgumentException("Pixel type is not supported");
                }
            }
        }

        /// <summary>
        /// Check if interpolation is possible that means we have an orthometric transform where the x and y axes are only flipped or translated.
        /// In this case the decimnation filter will be skipped.
        /// </summary>
        /// <param name="flipOrder">Output string. If interpolation is possible it returns the flip order (e.g. "x", "xy" or "yx").</param>
        /// <returns>'true' if interpolation is possible otherwise 'false'.</returns>
        private bool IsOrthometricIntegerTransform(out string flipOrder)
        {
            // flipOrder stays empty when the matrix is not orthometric.
            flipOrder = String.Empty;

            // Check if transform is orthometric (only flips and translations)
            int[] axisVector;
            if (!this.IsOrthometricTransform(out axisVector))
            {
                return false;
            }

            // Return flip order: e.g. "x", "xy" or "yx"
            for (int i = 0; i < axisVector.Length; i++)
            {
                // axisVector then holds 0 and 1 in some order, so flipOrder is always "xy" (axes
                // kept) or "yx" (axes swapped).
                flipOrder += (axisVector[i] == 0 ? "x" : (axisVector[i] == 1 ? "y" : String.Empty));
            }

            // If the translation is integer and the axis scaling is 1
            // interpolation is skipped
            if (this.Interpolation == Interpolation.None ||
                IpMath.IsInteger(this.Matrix[0, 3], 1E-4) &&
                IpMath.IsInteger(this.Matrix[1, 3], 1E-4) &&
                IpMath.Abs(this.Matrix[0, axisVector[0]]) == 1 &&
                IpMath.Abs(this.Matrix[1, axisVector[1]]) == 1)
            {
                // && binds tighter than ||, so Interpolation None alone returns true. Otherwise
                // both translations must be integers within 1e-4, and both non-zero entries must
                // have magnitude exactly 1. Example: a flip with −1 and shift 10 qualifies, but a
                // shift of 10.5 does not.
                return true;
            }
            return false;
        }

        /// <summary>
        /// Checks if we have an orthometric transform which means that the x and y axes are only flipped or translated.
        /// </summary>
        /// <returns>'True' if orthometric otherwise 'false'.</returns>
        private bool IsOrthometricTransform(out int[] axisVector)
        {
            // Only the 2×2 part is checked, and an entry counts as non-zero above 1e-10. Each row
            // needs exactly one non-zero entry, and the two rows must use different columns.
            // Identity gives {0, 1} and the swap [[0,1],[1,0]] gives {1, 0}, both true.
            // [[1,0],[2,0]] fails the column test, and a 45° rotation fails because each of its
            // rows has two non-zero entries.
            const double precision = 1E-10f;

            // Check if transform is orthometric (only flips and translations)
            axisVector = new int[2];
            for (int i = 0; i < 2; i++)
            {
                int counterZero = 0;
                int counterValue = 0;
                for (int j = 0; j < 2; j++)
                {
                    if (Math.Abs(this.Matrix[i, j]) > precision)
                    {
                        axisVector[i] = j;
                        counterValue++;
                    }
                    else
                    {
                        counterZero++;
                    }
                }
                if (counterValue != 1 || counterZero != 1)
                {
                    return false;
                }
            }
            if (axisVector[0] != axisVector[1])
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Use this method rather then <see cref="StageProgressSteps"/> to get the maximum progress steps
        /// in case of using the decimation filter.
        /// </summary>
        /// <param name="imageIn"></param>
        /// <param name="imageOut"></param>
        private void PresetProgressStepsForDecimation(Image2dData imageIn, Image2dData imageOut)
        {
            // Counts one stage per output row for the transform. It adds one per input row when x
            // is downscaled, and one per input column per band (three for colour) when y is
            // downscaled. Example: a 1000×800 colour input downscaled on both axes with a 400-row
            // output gives 400 + 800 + 3000 = 4200.
            var maxStages = imageOut.Height;

            int[] axisVector;

            if (this.interpolation != Interpolation.None && this.IsOrthometricTransform(out axisVector)) // We do not need a filter or it is not orthometric
            {
                var scalingX = Math.Abs(1.0 / this.matrix[0, axisVector[0]]);
                var bands = PixelHelper.GetIsColor(imageIn.PixelType) ? 3 : 1;
                if (scalingX < 1.0)
                {
                    maxStages += imageIn.Height;
                }
                var scalingY = Math.Abs(1.0 / this.matrix[1, axisVector[1]]);
                if (scalingY < 1.0)
                {
                    maxStages += imageIn.Width * bands;
                }
            }
            // To avoid progress over 100% if using decimation filter
            // a decorator must already be used.
            // If you are using a fixed decorator and the predefined progress
            // is already too high the decorator doesn't set a new value.
            // In that case the progress stays on 100 until the next primitive
            // has set a new progress value by its number of stages.
            this.ExecuteSite = new ExecuteSiteFixedMax(this.ExecuteSite, maxStages);
            // The shared SiteHelper is pointed at the wrapping site and reset, so its count starts
            // from zero against maxStages.
            this.SiteHelper.Site = this.ExecuteSite;
            this.SiteHelper.Reset();
            this.SiteHelper.Maximum = maxStages;
        }

        private ExecutionSiteHelper GetSiteHelper(string msg, int max)
        {
            // Returns the instance's own SiteHelper rather than a new one, so any earlier holder
            // of it sees the new site, maximum and message.
            ExecutionSiteHelper sh = this.SiteHelper;
            sh.Site = this.ExecuteSite;
            sh.Reset();
            sh.Maximum = max;
            sh.Message = msg;
            return sh;
        }
        #endregion
    }
}
