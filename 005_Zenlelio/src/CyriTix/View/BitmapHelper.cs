using System;
using System.Threading;
using System.Windows.Media.Imaging;
using Zenlelio.Micro.Diagnostics;

namespace CyriTix.View
{
    public static partial class BitmapHelper
    {
        private static LiveInfoItem createBitmapSourceTicksCounter = LiveInfoItems.Open(LiveInfoCategories.Imaging, LiveInfoCategories.ImagingCounters.CreateBitmapSourceTicks);

        private static LiveInfoItem numCreateBitmapSourceCounter = LiveInfoItems.Open(LiveInfoCategories.Imaging, LiveInfoCategories.ImagingCounters.NumCreateBitmapSource);

        private static Type bitmapPixelCreatorType = typeof(BitmapPixelCreator);

        public static Type BitmapPixelCreatorType
        {
            get { return bitmapPixelCreatorType; }
            set { bitmapPixelCreatorType = value; }
        }

        public static BitmapSource CreateBitmapSource(ImageAccessor imageAccessor, SubsetBounds bounds, DisplaySetting displaySetting, double scale)
        {
            return CreateBitmapSource(imageAccessor, bounds, displaySetting, scale, CancellationToken.None);
        }
    }
}
