/*
 * Locks the data of both the input and output images together, passes it to ExecuteOnData, and
 * releases it when the using block ends, even after an exception. It accepts every pixel type and
 * produces output of the input's size.
 */
using CyriTix;
using CyriTix.Primitives;

namespace Zenlelio.Micro.Processing.Primitives
{
    public partial class FlipHorizontal2d : ImageProcessingPrimitive2d1In1Out
    {
        public override void Execute()
        {
            using (var dl = new ImageDataLock(new Image2d[] {Input, Output}))
            {
                ExecuteOnData(Input.Data, Output.Data);
            }
        }

        public override bool SupportsInputPixelType(PixelType pixelType)
        {
            return true;
        }

        public static readonly Image2dTileMode TileMode = Image2dTileMode.SameSizeInAndOut;
    }
}
