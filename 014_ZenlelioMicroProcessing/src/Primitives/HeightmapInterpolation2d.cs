/*
 * Runs an interpolation step over two single-channel float inputs and writes two outputs. Execute
 * locks all four images and passes their data with ExecuteSite to ExecuteOnData.
 * BadContrastThreshold starts at zero, and MorePixelsForInterpolation can only be read from
 * outside.
 */
using CyriTix;
using CyriTix.Primitives;
using Zenlelio.Micro.Processing.Ipp;
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.Processing.Primitives
{
    public partial class HeightmapInterpolation2d : ImageProcessingPrimitive2d
    {
        public HeightmapInterpolation2d()
        {
            morePixelsForInterpolation = false;
        }

        public HeightmapInterpolation2d(Image2d input, Image2d input2, Image2d output, Image2d output2)
        {
            this.Input = input;
            this.Input2 = input2;
            this.Output = output;
            this.Output2 = output2;
        }

        public Image2d Input { get; set; }
        public Image2d Input2 { get; set; }
        public Image2d Output { get; set; }
        public Image2d Output2 { get; set; }
        public double BadContrastThreshold { get; set; }

        bool morePixelsForInterpolation;
        public bool MorePixelsForInterpolation { get { return morePixelsForInterpolation; } }

        /// <summary>
        /// Stores the four images, so a later argument-less Execute works on the same ones.
        /// </summary>
        public void Execute(Image2d input, Image2d input2, Image2d output, Image2d output2)
        {
            Input = input;
            Input2 = input2;
            Output = output;
            Output2 = output2;
            Execute();
        }

        public override void Execute()
        {
            // The lock covers all four images for the whole run and is released even if the run
            // throws.
            using (new ImageDataLock(new Image2d[4] { Input, Input2, Output, Output2 }))
            {
                ExecuteOnData(Input.Data, Input2.Data, Output.Data, Output2.Data, ExecuteSite);
            }
        }

        public override bool SupportsInputPixelType(PixelType pixelType)
        {
            switch (pixelType)
            {
                case PixelType.Gray32Float:
                    return true;
            }
            return false;
        }

        public override CyriTix.Primitives.Image2dBorder GetBorder2d()
        {
            // Adds one pixel on every side, filled by BorderMode.Repeat, so each pixel can read its
            // direct neighbours.
            return new Image2dBorder(1, BorderMode.Repeat);
        }
    }
}
