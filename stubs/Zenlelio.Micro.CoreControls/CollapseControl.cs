// Stand-in for CollapseControl of the absent control library Zenlelio.Micro.CoreControls: the panel that holds a view-options area beside a document.
using System.Windows.Controls;

namespace Zenlelio.Micro.CoreControls
{
    public class CollapseControl : ContentControl
    {
    }
}
