/*
 * Extends the 3D FFT with the same inverse-filter settings as the 2D variant: a volume transfer
 * function, regularization value and method, DFT scale, polar flag, a pass counter and three
 * read-only double sums. Execute runs the base transform for early passes. From pass 4 on, it
 * processes the locked input volume in place. Input pixel types narrow to two float formats under
 * one tiling and processing combination.
 */
namespace Zenlelio.Micro.Processing.Primitives
{
    using CyriTix;
    using CyriTix.Primitives;

    /// <summary>
    /// FFT 3d Inverse Filter.
    /// </summary>
    public class GCV3d : FFT3d
    {
        /// <summary>
        /// Holds the volume set through TransferFunction, with no validation, so null is accepted.
        /// </summary>
        Image3d transferFunction;
        /// <summary>
        /// Only this class can assign these private sums, because the public properties have no
        /// setters. Each starts at 0.0.
        /// </summary>
        double sumA;
        double sumB;
        double sumC;

        /// <summary>
        /// Initializes a new instance of the <see cref="GCV3d"/> class.
        /// </summary>
        /// <param name="margin">Margin for 3d output image</param>
        public GCV3d(Image3dBorder margin)
            :base(margin)
        {
        }

        #region Public Properties

        /// <summary>
        /// The transfer function
        /// </summary>
        public Image3d TransferFunction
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
        /// Gets or sets the reg value.
        /// </summary>
        /// <value>The reg value.</value>
        public float RegValue
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the DFT scale.
        /// </summary>
        /// <value>The DFT scale.</value>
        public Gray64ComplexFloatPixel DftScale
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the pass.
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
            // The threshold here is 4, one higher than in GCV2d. Passes 0 to 3, or any negative
            // value, use base.Execute, and 4 and above run in place.
            if (this.Pass < 4)
            {
                base.Execute();
            }
            else
            {
                // Disposing the lock at the end of the using block frees the input even when the
                // in-place run fails.
                using (new ImageDataLock(this.Input))
                {
                    // Input data is both the source and the destination, so the original voxels
                    // are lost after this call.
                    this.ExecuteOnData(this.Input.Data, this.Input.Data);
                }
            }
        }

        /// <summary>
        /// Return true if pixelType is supported for input
        /// </summary>
        public override bool SupportsInputPixelType(CyriTix.PixelType pixelType)
        {
            // This matches any TilingDimension that contains the Two flag, and only while
            // ProcessingKind is None. In that case, for example, Gray16Float is accepted and other
            // types are refused. Any other combination uses the base check.
            if ((this.TilingDimension & ProcessingDimensions.XY) == ProcessingDimensions.XY 
                && this.ProcessingKind == FourierTransformMode.None)
            {
                return pixelType == PixelType.Gray32Float || pixelType == PixelType.Gray64ComplexFloat;
            }

            return base.SupportsInputPixelType(pixelType);
        }
        #endregion    
    }
}
