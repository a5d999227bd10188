using System;
using CyriTix;
using CyriTix.Primitives;

namespace Zenlelio.Micro.Processing.Primitives
{
    /// <summary>
    /// Generates a gray White Noise Image.
    /// </summary>
    public partial class Noise2D : ImageProcessingPrimitive2d1In1Out
    {
        private readonly Random random;

        /// <summary>
        /// Initializes a new instance of <see cref="Noise2D"/>.
        /// </summary>
        /// <param name="rand">The rand.</param>
        /// <param name="input">The input image.</param>
        /// <param name="output">The output image.</param>
        public Noise2D(Random rand, Image2d input, Image2d output)
        {
            random = rand;
            Input = input;
            Output = output;
        }

        /// <summary>
        /// Initializes a new instance of <see cref="Noise2D"/>.
        /// </summary>
        /// <param name="rand">A random number provider.</param>
        public Noise2D(Random rand)
            : this(rand, null, null)
        {
        }

        /// <summary>
        /// The Do-method.
        /// </summary>
        public override void Execute()
        {
            using (new ImageDataLock(Output))
            {
                ExecuteOnData(Output.Data);
            }
        }

        /// <summary>
        /// Checks whether a certain pixel type is supported as an input parameter for the function
        /// </summary>
        /// <param name="pixelType">Pixel type of the Input source.</param>
        /// <returns><see langword="true"/> if the pixel type is supported, <see langword="false"/> otherwise.</returns>
        public override bool SupportsInputPixelType(PixelType pixelType)
        {
            return pixelType == PixelType.Gray8 || pixelType == PixelType.Gray16 || pixelType == PixelType.Gray32Float;
        }
    }
}
