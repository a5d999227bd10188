namespace Zenlelio.Micro.ViewModels
{
    using System.Windows;
    using CyriTix;

    /// <summary>
    /// Plug-in contract of the focus ROI that a 2D image view shows for live and capture autofocus
    /// (see <see cref="Zenlelio.Micro.Reflection.PlugInHostAttribute"/>).
    /// </summary>
    public interface IFocusRoi
    {
        /// <summary>
        /// Hands over the layers view model of the hosting view.
        /// </summary>
        void Setup(object layersViewModel);

        void Initialize();

        void Uninitialize();

        void ShowFocusRoi(bool visible);

        object GetRoiGraphicElement();

        double CalculateSharpness(ImageAccessor image, Rect focusRoi, double maxImageSize);
    }
}
