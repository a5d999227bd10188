// Stand-in for View3dRuler of the product's absent 3D view library (namespace Zenlelio.Micro.Graphics.Models3D): the 2.5D view's 3D viewport with rulers; it keeps the mouse mode the view selects (IsSelectedMode: 0 none, 1 crossing, 2 zoom, 3 pan) and renders as a plain Viewport3D.
using System.Windows.Controls;

namespace Zenlelio.Micro.Graphics.Models3D
{
    public class View3dRuler : Viewport3D
    {
        public int IsSelectedMode { get; set; }
    }
}
