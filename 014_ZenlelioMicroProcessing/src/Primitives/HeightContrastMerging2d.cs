/*
 * Runs a merge step that takes three single-channel float images and writes one output. The images
 * can be given to the constructor, set as properties or passed to Execute. In each case Execute
 * locks all four together and passes their raw data with ExecuteSite to ExecuteOnData.
 */
using CyriTix.Primitives;
using CyriTix;
using System.Diagnostics.CodeAnalysis;
using Zenlelio.Micro.Processing;
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.Processing.Primitives
{
    /// <summary>
    /// Does HeightContrastMerging from Input 1, 2 and 3 to Output.
    /// </summary>

    public partial class HeightContrastMerging2d : ImageProcessingPrimitive2d
    {
        public HeightContrastMerging2d()
        {
            // Both bounds start as NaN; the properties are write-only, so values can be given but
            // not read back.
            minimumValue = float.NaN;
            maximumValue = float.NaN;
        }

        public HeightContrastMerging2d(Image2d input, Image2d input2, Image2d input3, Image2d output)
        {
            this.Input = input;
            this.Input2 = input2;
            this.Input3 = input3;
            this.Output = output;
        }

        public Image2d Input { get; set; }
        public Image2d Input2 { get; set; }
        public Image2d Input3 { get; set; }
        public Image2d Output { get; set; }

        float minimumValue;
        public float MinimumValue
        {
            set { minimumValue = value; }
        }


        float maximumValue;
        public float MaximumValue
        {
            set { maximumValue = value; }
        }

        public void Execute(Image2d input, Image2d input2, Image2d input3, Image2d output)
        {
            // The images stay stored after the call, so a later Execute() without arguments reuses
            // them.
            Input = input;
            Input2 = input2;
            Input3 = input3;
            Output = output;
            Execute();
        }

        public override void Execute()
        {
            // All four images are locked for the whole run and released by the using block even on
            // an exception.
            using (new ImageDataLock(new Image2d[4] { Input, Input2, Input3, Output }))
            {
                ExecuteOnData(Input.Data, Input2.Data, Input3.Data, Output.Data, ExecuteSite);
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
    }
}
