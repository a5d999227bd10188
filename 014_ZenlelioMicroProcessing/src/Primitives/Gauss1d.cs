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

        /// <summary>
        /// Convolves the float input with a normalized Gaussian of Sigma along Dimension (X: along
        /// each row, Y: along each column), with a radius of three sigma and the edge pixels
        /// repeated outside the image. A Sigma of zero or less copies the input.
        /// </summary>
        /// <param name="inputData">The input data.</param>
        /// <param name="outputData">The output data.</param>
        public unsafe void ExecuteOnData(Image2dData inputData, Image2dData outputData)
        {
            int width = inputData.Width;
            int height = inputData.Height;
            int radius = Sigma > 0 ? (int)System.Math.Ceiling(3 * Sigma) : 0;
            var kernel = new double[2 * radius + 1];
            double total = 0;
            for (int k = -radius; k <= radius; k++)
            {
                kernel[k + radius] = Sigma > 0 ? System.Math.Exp(-(k * k) / (2 * Sigma * Sigma)) : 1.0;
                total += kernel[k + radius];
            }

            for (int k = 0; k < kernel.Length; k++)
            {
                kernel[k] /= total;
            }

            bool alongX = Dimension != ProcessingDimensions.Y;
            int length = alongX ? width : height;
            int lines = alongX ? height : width;
            var line = new float[length];
            byte* input = (byte*)inputData.GetDataBuffer();
            byte* output = (byte*)outputData.GetDataBuffer();
            for (int n = 0; n < lines; n++)
            {
                for (int t = 0; t < length; t++)
                {
                    int x = alongX ? t : n;
                    int y = alongX ? n : t;
                    line[t] = ((float*)(input + (long)y * inputData.Stride))[x];
                }

                for (int t = 0; t < length; t++)
                {
                    double sum = 0;
                    for (int k = -radius; k <= radius; k++)
                    {
                        int u = t + k;
                        u = u < 0 ? 0 : (u >= length ? length - 1 : u);
                        sum += kernel[k + radius] * line[u];
                    }

                    int x = alongX ? t : n;
                    int y = alongX ? n : t;
                    ((float*)(output + (long)y * outputData.Stride))[x] = (float)sum;
                }
            }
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
