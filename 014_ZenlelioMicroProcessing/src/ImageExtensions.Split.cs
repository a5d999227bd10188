using System;
using CyriTix;

namespace Zenlelio.Micro.Processing
{
    /// <summary>
    /// The processing functions of this namespace name ImageExtensions and mean the subset helpers
    /// of CyriTix.ImageExtensions: these hand on to them (plain static, so extension calls stay
    /// unambiguous).
    /// </summary>
    public static partial class ImageExtensions
    {
        public static void ExecuteImageAccessorCollection(ImageAccessorCollection input, ImageAccessorCollection output, Action<ImageAccessor[], ImageAccessor[]> executer)
        {
            CyriTix.ImageExtensions.ExecuteImageAccessorCollection(input, output, executer);
        }

        public static void ExecuteImageAccessorCollections(ImageAccessorCollection[] inputs, ImageAccessorCollection[] outputs, Action<ImageAccessor[], ImageAccessor[]> executer)
        {
            CyriTix.ImageExtensions.ExecuteImageAccessorCollections(inputs, outputs, executer);
        }

        public static SubsetBounds GetCorrectBounds(ImageAccessor imageAccessor, bool includeXY, bool includeM = false)
        {
            return CyriTix.ImageExtensions.GetCorrectBounds(imageAccessor, includeXY, includeM);
        }
    }
}
