using System;
using CyriTix;
using CyriTix.Primitives;

namespace Zenlelio.Micro.Processing.Primitives
{
    /// <summary>
    /// Generates a gray White Noise Image.
    /// </summary>
    public partial class Noise3D : ImageProcessingPrimitive3d1In1Out
    {
        private readonly Random random;

        /// <summary>
        /// Initializes a new instance of <see cref="Noise3D"/>.
        /// </summary>
        /// <param name="rand">The rand.</param>
        /// <param name="input">The input image.</param>
        /// <param name="output">The output image.</param>
        public Noise3D(Random rand, Image3d input, Image3d output)
        {
            random = rand;
            Input = input;
            Output = output;
        }

        /// <summary>
        /// Initializes a new instance of <see cref="Noise3D"/>.
        /// </summary>
        /// <param name="rand">A random number provider.</param>
        public Noise3D(Random rand)
            : this(rand, null, null)
        {
        }

        /// <summary>
        /// The Do-method is a generic epression based "Gray" function executor.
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
        /// <returns><c>True</c> if the pixel type is supported, false otherwise.</returns>
        public override bool SupportsInputPixelType(PixelType pixelType)
        {
            return pixelType == PixelType.Gray8 || pixelType == PixelType.Gray16 || pixelType == PixelType.Gray32Float;
        }
    }
}
