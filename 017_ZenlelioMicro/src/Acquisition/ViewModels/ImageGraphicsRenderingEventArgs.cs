/*
 * Carries to its handlers the ImageGraphics element an event concerns. The element is set once in
 * the constructor and cannot be replaced afterwards.
 */
using Zenlelio.Micro.ViewModels;

namespace Zenlelio.Micro.Acquisition.ViewModels
{
    public class ImageGraphicsRenderingEventArgs : System.EventArgs
    {
        #region Constructors

        public ImageGraphicsRenderingEventArgs(ImageGraphics imageGraphics)
        {
            ImageGraphics = imageGraphics;
        }

        #endregion Constructors

        #region Properties

        public ImageGraphics ImageGraphics { get; private set; }

        #endregion Properties
    }
}
