using System.Windows.Controls;
using System.Windows;

namespace Zenlelio.Micro.Interfaces
{
    /// <summary>
    /// A visuliza graphic element consisting of more than one page.
    /// </summary>
    public interface IMultiPageVisualizeGraphicElement : IVisualizeGraphicElement
    {
        /// <summary>
        /// Pages are indexed for drawing and for page visuals.
        /// </summary>
        void SetPrintingMode(bool mode);
        int GetPageCount();
        void SetCurrentDrawingPage(int pageIndex);
        int GetCurrentDrawingPage();
        Size GetPageSizeInPixels();
        Canvas GetPageVisual(int index);
        Thickness GetMargins();
        string GetOrientation();
    }
}
