// Stand-in for MiniButton of the absent control library Zenlelio.Micro.CoreControls: a small (close) button.
using System.Windows.Controls;

namespace Zenlelio.Micro.CoreControls
{
    public class MiniButton : Button
    {
    }
}
