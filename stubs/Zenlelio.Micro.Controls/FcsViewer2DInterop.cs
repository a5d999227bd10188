// Stand-in for FcsViewer2DInterop of the absent native FCS viewer wrapper: the content control that carries the native display object.
using System.Windows.Controls;

namespace Zenlelio.Micro.Controls
{
    /// <summary>
    /// A ContentControl that holds the native FCS display object (a diagram, table, fit
    /// parameter or coincidence display) that FcsViewerHost2D shows.
    /// </summary>
    public class FcsViewer2DInterop : ContentControl
    {
        public object ViewerObject { get; set; }
    }
}
