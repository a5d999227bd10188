// Stand-in for the camera component assembly's scaling information of a data grabber (a camera): the distance one pixel covers, the image frame it reads and the largest frame it can read, as its parameters give them.
using System.Globalization;
using System.Windows;
using Zenlelio.Micro.Hardware;

namespace Zenlelio.Micro.Components.Cameras
{
    public class DataGrabberScalingInformation
    {
        public IDataGrabberComponent DataGrabber { get; set; }

        /// <summary>
        /// Width and height one camera pixel covers (micrometers, before the magnification).
        /// </summary>
        public Size ImagePixelDistance { get; set; }

        /// <summary>
        /// The frame the camera reads, in pixels of the full sensor.
        /// </summary>
        public Rect ImageRectangle { get; set; }

        /// <summary>
        /// The size of the full sensor in pixels.
        /// </summary>
        public Size MaxImageSize { get; set; }

        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "{0}: pixel distance {1}, image frame {2}, maximum size {3}",
                DataGrabber != null ? DataGrabber.ComponentId : string.Empty, ImagePixelDistance, ImageRectangle, MaxImageSize);
        }
    }
}
