// Stand-in for GraphicElementsControl of the absent control library Zenlelio.Micro.CoreControls: shows a list of graphic elements (its items).
using System.Windows.Controls;
using Zenlelio.Micro.Graphics;

namespace Zenlelio.Micro.CoreControls
{
    public class GraphicElementsControl : ItemsControl, IGraphicElementItemsHost
    {
    }
}
