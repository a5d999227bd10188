// Stand-in for InternalLink of the absent control library Zenlelio.Micro.CoreControls: a link-like button that runs a command.
using System.Windows.Controls;

namespace Zenlelio.Micro.CoreControls
{
    public class InternalLink : Button
    {
    }
}
