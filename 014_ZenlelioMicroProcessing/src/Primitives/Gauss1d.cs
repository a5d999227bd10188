/*
 * Smooths an image with a one-dimensional Gaussian of width Sigma along Dimension, and works only
 * on 32-bit float gray images. Execute opens access to both images, hands their raw data to
 * ExecuteOnData and always closes access again. The overload taking two images stores them in
 * Input and Output before delegating, so they remain set afterwards.
 */
using System.Linq;
using CyriTix.Primitives;
using CyriTix;
using Zenlelio.Micro.Processing.Primitives;
using Zenlelio.Micro.Processing;

namespace Zenlelio.Micro.Processing.Primitives
{
// ReSharper disable InconsistentNaming

    /// <summary>
    ///~ja一次元ガウシアン平滑化。
    /// </summary>
    public partial class Gauss1d : ImageProcessingPrimitive
    {
        #region Constructor...

        /// <summary>
        /// Initializes a new instance of the <see cref="Gauss1d"/> class.
        /// </summary>
        public Gauss1d()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Gauss1d"/> class.
        /// </summary>
        /// <param name="input">The input image.</param>
        /// <param name="output">The output image.</param>
        public Gauss1d(Image2d input, Image2d output)
        {
            Input = input;
            Output = output;
        }

        #endregion

        #region Function properties...

        /// <summary>
        /// Gets or sets the input IImage.
        /// </summary>       
        public Image2d Input { get; set; }

        /// <summary>
        /// Gets or sets the output IImage.
        /// </summary>
        public Image2d Output { get; set; }

        /// <summary>
        /// Gets or sets the Dimension.
        /// </summary>
        public ProcessingDimensions Dimension { get; set; }

        /// <summary>
        /// Gets or sets filter sigma.
        /// </summary>
        public double Sigma { get; set; }

        #endregion

        #region Public methods...

        /// <summary>
        /// Executes Gauss1D.
        /// </summary>
        public override void Execute()
        {
            // Both images are opened before their Data is read and closed in finally, so a failure
            // in ExecuteOnData still releases them.
            Input.BeginAccess();
            Output.BeginAccess();

            try
            {
                ExecuteOnData(Input.Data, Output.Data);
            }
            finally
            {
                Input.EndAccess();
                Output.EndAccess();
            }
        }

        /// <summary>
        /// Executes component one-dimensionally using data from the input and output.
        /// </summary>
        /// <param name="input">The input image.</param>
        /// <param name="output">The output image.</param>
        public void Execute(Image2d input, Image2d output)
        {
            // The images stay assigned after this call, so a later parameterless Execute reuses
            // them.
            Input = input;
            Output = output;
            Execute();
        }

        #region ImageProcessingPrimitive Overrides...

        /// <summary>
        /// Overrides 'SupportsInputPixelType'.
        /// </summary>
        /// <param name="pixelType">Name of pixeltype.</param>
        /// <returns>True if supported.</returns>
        public override bool SupportsInputPixelType(PixelType pixelType)
        {
            // Only Gray32Float is accepted. The derivative functions initialize their outputs in
            // this type before running it.
            return pixelType == PixelType.Gray32Float;
        }

        #endregion

        #endregion
    }
// ReSharper restore InconsistentNaming
}
