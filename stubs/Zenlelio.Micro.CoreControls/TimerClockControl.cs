// Stand-in for TimerClockControl of the absent control library Zenlelio.Micro.CoreControls: shows a timer's clock.
using System.Windows.Controls;

namespace Zenlelio.Micro.CoreControls
{
    public class TimerClockControl : ContentControl
    {
    }
}
