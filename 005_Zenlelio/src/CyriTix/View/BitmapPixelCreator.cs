using Zenlelio.Micro.Diagnostics;
using CyriTix.Primitives;
using Zenlelio.Micro.Interfaces;
using Zenlelio.Micro.Utilities;

namespace CyriTix.View
{
    public static partial class BitmapPixelCreator
    {
        /// <summary>
        /// Indicates whether the resulting bitmap should have a white background.
        /// For example, for non-fluorescence contrast methods like brightfield, we show with a white background.
        /// </summary>
        /// <returns></returns>
        internal static bool GetIsBackgroundWhite(ImageAccessor imageAccessor)
        {
            // We need a sample with ndimensions
            if (imageAccessor != null && imageAccessor.Container is ImageDocument)
            {
                var document = (ImageDocument)imageAccessor.Container;

                var metadata = document.Metadata;

                if (metadata.HasInformation && metadata.Information.HasImage &&
                    metadata.Information.Image.HasDimensions && metadata.Information.Image.Dimensions.HasChannels)
                {
                    var channels = metadata.Information.Image.Dimensions.Channels;
                    foreach (var channel in channels)
                    {
                        if (channel.ContrastMethod != "Brightfield")
                        {
                            // If there is at least one channel that is non-Brightfield (=fluorescent),
                            // then we return false for "IsBackgroundWhite".
                            return false;
                        }
                    }

                    // At this point we know that all channels are brightfield, 
                    // and thus we return true for IsBackgroundWhite.
                    return true;
                }
            }

            return false;
        }
    }
}
