// Stand-in for GraphicElementControl of the absent control library Zenlelio.Micro.CoreControls: shows one graphic element (its Content).
using System.Windows.Controls;

namespace Zenlelio.Micro.CoreControls
{
    public class GraphicElementControl : ContentControl
    {
    }
}
