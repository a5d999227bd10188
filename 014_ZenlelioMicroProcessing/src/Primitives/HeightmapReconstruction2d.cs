/*
 * Runs a reconstruction step from two single-channel float images into one output. The three
 * images come from the constructor, the properties or the Execute overload. Execute locks all
 * three together and passes their raw data with ExecuteSite to ExecuteOnData.
 */
using CyriTix;
using CyriTix.Primitives;
using Zenlelio.Micro.Reflection;
using Zenlelio.Micro.Processing.Ipp;

namespace Zenlelio.Micro.Processing.Primitives
{
    public partial class HeightmapReconstruction2d : ImageProcessingPrimitive2d
    {

        #region Constructors

        public HeightmapReconstruction2d()
        {
        }

        public HeightmapReconstruction2d(Image2d input, Image2d input2, Image2d output)
        {
            this.Input = input;
            this.Input2 = input2;
            this.Output = output;
        }

        #endregion

        public Image2d Input { get; set; }
        public Image2d Input2 { get; set; }
        public Image2d Output { get; set; }


        #region Methods

        public void Execute(Image2d input, Image2d input2, Image2d output)
        {
            Input = input;
            Input2 = input2;
            Output = output;
            Execute();
        }

        public override void Execute()
        {
            // The images stay locked for the whole run, and the using block releases them even on
            // an exception.
            using (new ImageDataLock(new Image2d[] { Input, Input2, Output }))
            {
                ExecuteOnData(Input.Data, Input2.Data, Output.Data, ExecuteSite);
            }
        }

        public override bool SupportsInputPixelType(PixelType pixelType)
        {
            // Only Gray32Float passes; every other pixel type is refused.
            switch (pixelType)
            {
                case PixelType.Gray32Float:
                    return true;
            }
            return false;
        }

        #endregion
    }
}
