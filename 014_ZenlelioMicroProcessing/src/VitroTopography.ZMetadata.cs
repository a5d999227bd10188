/*
 * The z metadata look-up the topography functions call (absent; ConfocalTopography reaches it
 * through a using static): the image's dimension Z metadata when it holds valid positions, null
 * otherwise (as ImageAccessor.FocusPosition tests it).
 */
using CyriTix;
using Zenlelio.Micro.Metadata;

namespace Zenlelio.Micro.Processing
{
    public partial class VitroTopography
    {
        internal static DimensionsZMetadata GetZMetadata(IImage image)
        {
            DimensionsZMetadata zMetadata = image?.GetMetadata()?.Information.Image.Dimensions.Z;
            return zMetadata != null && zMetadata.HasValidData ? zMetadata : null;
        }
    }
}
