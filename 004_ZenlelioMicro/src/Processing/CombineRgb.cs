/*
 * Declares a three-input, one-output function that merges separate blue, green and red planar
 * images into one colour image, leaving the pixel work to the ComponentCombiner base class. The
 * constructor registers the selectable colour output pixel types with Bgr24 as the default and
 * reserves three input slots. The colour properties then map onto those slots by index: 0 is blue,
 * 1 is green and 2 is red.
 */
using CyriTix;
using Zenlelio.Micro.Processing.Primitives;
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.Processing
{
    [Function("CombineRgb", "Combines RGB components to a single RGB image.")]
    [ImageProcessing(3, 1, AffectedImageParts.Pixels, CanExecuteAsync = true, CanProcessInPlace = false, CanProcessMultiBlockImages = false, CanProcessRois = false, CanUseDirtyHandling = false,
        SupportedImageTypes = SupportedImageTypes.IImage)]
    public class CombineRgb : ComponentCombiner
    {
        public CombineRgb()
        {
            Metadata.Add(new FunctionPropertyMetadata("OutputPixelType", new MetadataListItemCollection(
                PixelType.Bgr24, "@PixelTypes_Bgr24|3x8 bit colour integer",
                PixelType.Bgr48, "@PixelTypes_Bgr48|3x16 bit colour integer",
                PixelType.Bgr96Float, "@PixelTypes_Bgr96Float|3x32 bit colour float",
                PixelType.Bgr192ComplexFloat, "@PixelTypes_Bgr192ComplexFloat|3x64 bit colour complex"), PixelType.Bgr24, ShowAllMode.ShowNever));
            OutputPixelType = PixelType.Bgr24;

            // The three null slots must exist before any colour property indexes into InputImages,
            // and their count matches the three inputs declared in the ImageProcessing attribute.
            InputImages.Add(null);
            InputImages.Add(null);
            InputImages.Add(null);
        }

        [FunctionProperty(FunctionPropertyCategories.InputImage, 2)]
        public IImage InputBlue
        {
            get { return InputImages[0]; }
            set { InputImages[0] = value; }
        }

        [FunctionProperty(FunctionPropertyCategories.InputImage, 1)]
        public IImage InputGreen
        {
            get { return InputImages[1]; }
            set { InputImages[1] = value; }
        }

        /// <summary>
        /// Red is the primary property shown to the user even though it sits in the last slot,
        /// index 2.
        /// </summary>
        [FunctionProperty(FunctionPropertyCategories.PrimaryInputImage, 0)]
        public IImage InputRed
        {
            get { return InputImages[2]; }
            set { InputImages[2] = value; }
        }
    }
}
