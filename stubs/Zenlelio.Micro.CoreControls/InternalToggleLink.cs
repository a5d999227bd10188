// Stand-in for InternalToggleLink of the absent control library Zenlelio.Micro.CoreControls: a link-like toggle button.
using System.Windows.Controls.Primitives;

namespace Zenlelio.Micro.CoreControls
{
    public class InternalToggleLink : ToggleButton
    {
    }
}
