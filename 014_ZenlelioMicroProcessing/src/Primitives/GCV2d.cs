/*
 * Extends the 2D FFT with inverse-filter settings: a transfer-function image, a regularization
 * value and method, a DFT scale, a polar flag, and three read-only double sums. Callers set Pass
 * before calling Execute. Low passes run the ordinary base transform, and later passes rewrite the
 * input image in place while it is locked. In one tiling and processing configuration, input is
 * limited to two float pixel types.
 */
namespace Zenlelio.Micro.Processing.Primitives
{
    using CyriTix;
    using CyriTix.Primitives;

    /// <summary>
    /// FFT 2d Inverse Filter.
    /// </summary>
    public class GCV2d : FFT2d
    {
        /// <summary>
        /// Backing field for TransferFunction. The property does no checks, so a null image or an
        /// image of any size is stored as it is.
        /// </summary>
        Image2d transferFunction;
        /// <summary>
        /// The sums are private and have getter-only properties, so only GCV2d can change them.
        /// Each reads 0.0 until it is assigned.
        /// </summary>
        double sumA;
        double sumB;
        double sumC;

        /// <summary>
        /// Initializes a new instance of the <see cref="GCV2d"/> class.
        /// </summary>
        /// <param name="margin">Margin for 2d output image</param>
        public GCV2d(Image2dBorder margin)
            :base(margin)
        {
        }

        #region Public Properties

        public Image2d TransferFunction
        {
            get
            {
                return this.transferFunction;
            }

            set
            {
                this.transferFunction = value;
            }
        }

        /// <summary>
        /// Gets the SumA.
        /// </summary>
        /// <value>The SumA.</value>
        public double SumA
        {
            get
            {
                return this.sumA;
            }
        }

        /// <summary>
        /// Gets the SumB.
        /// </summary>
        /// <value>The SumB.</value>
        public double SumB
        {
            get
            {
                return this.sumB;
            }
        }

        /// <summary>
        /// Gets the SumC.
        /// </summary>
        /// <value>The SumC.</value>
        public double SumC
        {
            get
            {
                return this.sumC;
            }
        }

        /// <summary>
        /// Gets or sets the regularization value.
        /// </summary>
        /// <value>The reg value.</value>
        public float RegValue
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the DFT scale value.
        /// </summary>
        /// <value>The DFT scale.</value>
        public Gray64ComplexFloatPixel DftScale
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the pass value.
        /// </summary>
        /// <value>The pass.</value>
        public int Pass
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the reg method.
        /// </summary>
        /// <value>The reg method.</value>
        public Regularization Regularization
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets a value indicating whether [TF is polar].
        /// </summary>
        /// <value>
        /// <c>true</c> if [TF is polar]; otherwise, <c>false</c>.
        /// </value>
        public bool TFIsPolar
        {
            get;
            set; 
        }
        #endregion

        #region Public Override member functions

        /// <summary>
        /// Executes this instance.
        /// </summary>
        public override void Execute()
        {
            // Pass picks the route. Values up to 2, negatives included, run the base transform,
            // and 3 or more take the in-place branch.
            if (this.Pass < 3)
            {
                base.Execute();
            }
            else
            {
                // The lock covers the whole in-place run, and the using block releases it even if
                // ExecuteOnData throws.
                using (new ImageDataLock(this.Input))
                {
                    // Source and destination are the same buffer, so the input image is
                    // overwritten by the result.
                    this.ExecuteOnData(this.Input.Data, this.Input.Data);
                }
            }
        }

        /// <summary>
        /// Determines if a given element type is supported for input.
        /// </summary>
        /// <param name="pixelType">The pixelType to be evaluated.</param>
        /// <returns>'true' if the given pixelType is supported.</returns>
        public override bool SupportsInputPixelType(CyriTix.PixelType pixelType)
        {
            // This is a bitwise flag test, so any TilingDimension that includes Two qualifies.
            // With ProcessingKind None, only Gray16Float and Gray64Float pass. Any other
            // ProcessingKind defers to the base rules.
            if ((this.TilingDimension & ProcessingDimensions.XY) == ProcessingDimensions.XY && this.ProcessingKind == FourierTransformMode.None)
            {
                return pixelType == PixelType.Gray32Float || pixelType == PixelType.Gray64ComplexFloat;
            }

            return base.SupportsInputPixelType(pixelType);
        }
        #endregion    
    }
}
