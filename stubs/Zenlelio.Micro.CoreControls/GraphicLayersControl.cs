// Stand-in for GraphicLayersControl of the absent control library Zenlelio.Micro.CoreControls: shows the graphic layers of an image (its items).
using System.Windows.Controls;

namespace Zenlelio.Micro.CoreControls
{
    public class GraphicLayersControl : ItemsControl
    {
    }
}
