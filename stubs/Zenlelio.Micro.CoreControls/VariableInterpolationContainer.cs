// Stand-in for VariableInterpolationContainer of the absent control library Zenlelio.Micro.CoreControls: the container of an image pane.
using System.Windows.Controls;

namespace Zenlelio.Micro.CoreControls
{
    public class VariableInterpolationContainer : ContentControl
    {
    }
}
