/*
 * Opens access to the input and output images, passes their data to ExecuteOnData and ends access
 * afterwards. It accepts every pixel type.
 */
using CyriTix;
using CyriTix.Primitives;

namespace Zenlelio.Micro.Processing.Primitives
{
    public partial class FlipVertical2d : ImageProcessingPrimitive2d1In1Out
    {
        public FlipVertical2d(){}
 
        /// <summary>
        /// Lets a caller give the input and output images at construction, before Execute is
        /// called.
        /// </summary>
        public FlipVertical2d(Image2d input, Image2d output) : base(input, output) { }

        public override void Execute()
        {
            Input.BeginAccess();
            Output.BeginAccess();

            ExecuteOnData(Input.Data, Output.Data);

            Input.EndAccess();
            Output.EndAccess();
        }

        public override bool SupportsInputPixelType(PixelType pixelType)
        {
            return true;
        }
    }
}
