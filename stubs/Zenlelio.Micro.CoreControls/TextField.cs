// Stand-in for TextField of the absent control library Zenlelio.Micro.CoreControls: a field that shows a text (its Content).
using System.Windows.Controls;

namespace Zenlelio.Micro.CoreControls
{
    public class TextField : ContentControl
    {
    }
}
