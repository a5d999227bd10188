/*
 * Inverts a 2D image of type Gray8, Gray16 or Gray32. Execute locks the data of both images
 * for the duration of ExecuteOnData and releases the lock in a finally block.
 */
using CyriTix;
using CyriTix.Primitives;

namespace Zenlelio.Micro.Processing.Primitives
{
    /// <summary>
    /// Invert primitive function
    /// </summary>
    public partial class Invert2d : ImageProcessingPrimitive2d1In1Out
    {
        /// <summary>
        /// Initializes a new instance of <see cref="Invert2d"/>.
        /// </summary>
        public Invert2d()
            : base()
        { }

        /// <summary>
        /// Invert primitive
        /// </summary>
        /// <param name="input">The parameter input</param>
        /// <param name="output">The calculated data</param>
        public Invert2d(Image2d input, Image2d output)
            : base(input, output)
        { }

        /// <summary>
        /// Calculates the invert primitive
        /// </summary>
        public override void Execute()
        {
            // Held only while ExecuteOnData runs, and released even when it throws.
            var dataLock = new ImageDataLock(Input, Output);
            try
            {
                ExecuteOnData(Input.Data, Output.Data);
            }
            finally
            {
                if (dataLock != null) dataLock.Dispose();
            }
        }

        /// <inheritdoc />
        public override bool SupportsInputPixelType(PixelType pixelType)
        {
            // Any pixel type not listed falls through to false.
            switch (pixelType)
            {
                case PixelType.Gray8:
                case PixelType.Gray16:
                case PixelType.Gray32:
                    return true;
            }
            return false;
        }
    }
}
