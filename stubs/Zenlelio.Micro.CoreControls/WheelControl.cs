// Stand-in for WheelControl of the absent control library Zenlelio.Micro.CoreControls: a thumb wheel that sets a value.
using System.Windows.Controls;

namespace Zenlelio.Micro.CoreControls
{
    public class WheelControl : Slider
    {
    }
}
