/*
 * Declares a one-input, three-output splitter that turns a colour image into separate red, green
 * and blue planar images. The pixel work comes from ComponentSplitter. The constructor offers
 * grayscale output types with Gray8 as the default and reserves three output slots, mapped by
 * index: 0 is blue, 1 is green and 2 is red. Because Execute2d passes the outputs in reverse
 * order, the splitter's first output lands in the red slot.
 */
using CyriTix;
using Zenlelio.Micro.Processing.Primitives;
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.Processing
{
    [Function("SplitRgb", "Splits RGB image into its components.")]
    [ImageProcessing(1, 3, AffectedImageParts.Pixels, CanExecuteAsync = true, CanProcessInPlace = false, CanProcessMultiBlockImages = false, CanProcessRois = false, CanUseDirtyHandling = false,
        SupportedImageTypes = SupportedImageTypes.IImage)]
    public class SplitRgb : ComponentSplitter
    {
        public SplitRgb()
        {
            Metadata.Add(new FunctionPropertyMetadata("OutputPixelType", new MetadataListItemCollection(
                PixelType.Gray8, "@PixelTypes_Gray8|8 bit integer",
                PixelType.Gray16, "@PixelTypes_Gray16|16 bit integer",
                PixelType.Gray32Float, "@PixelTypes_Gray32Float|32 bit float",
                PixelType.Gray64ComplexFloat, "@PixelTypes_Gray64ComplexFloat|64 bit complex"), PixelType.Gray8, ShowAllMode.ShowNever));

            // The slots must exist before Execute2d writes outputs2d[0] to outputs2d[2], or before
            // the colour properties index into them.
            OutputImages.Add(null);
            OutputImages.Add(null);
            OutputImages.Add(null);
        }

        [FunctionProperty(FunctionPropertyCategories.OutputImage, 2)]
        public IImage OutputBlue
        {
            get { return OutputImages[0]; }
            set { OutputImages[0] = value; }
        }

        [FunctionProperty(FunctionPropertyCategories.OutputImage, 1)]
        public IImage OutputGreen
        {
            get { return OutputImages[1]; }
            set { OutputImages[1] = value; }
        }

        [FunctionProperty(FunctionPropertyCategories.PrimaryOutputImage, 0)]
        public IImage OutputRed
        {
            get { return OutputImages[2]; }
            set { OutputImages[2] = value; }
        }

        public override bool SupportsInputPixelType(PixelType pixelType)
        {
            bool baseController = base.SupportsInputPixelType(pixelType);
            // This tightens the base rule from two components to three: a two-component type
            // passes the base check but fails here.
            return PixelHelper.GetComponentCount(pixelType) >= 3 ? baseController : false;
        }
    }
}
