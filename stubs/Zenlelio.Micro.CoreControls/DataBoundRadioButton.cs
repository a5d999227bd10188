// Stand-in for DataBoundRadioButton of the absent control library Zenlelio.Micro.CoreControls: the radio button of button bars.
using System.Windows.Controls;

namespace Zenlelio.Micro.CoreControls
{
    public class DataBoundRadioButton : RadioButton
    {
    }
}
