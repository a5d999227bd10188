// Stand-in for TimeTextBox of the absent control library Zenlelio.Micro.CoreControls: a text box for a time.
using System.Windows.Controls;

namespace Zenlelio.Micro.CoreControls
{
    public class TimeTextBox : TextBox
    {
    }
}
