// Stand-in for ExtendedSlider of the absent control library Zenlelio.Micro.CoreControls: the suite's slider.
using System.Windows.Controls;

namespace Zenlelio.Micro.CoreControls
{
    public class ExtendedSlider : Slider
    {
    }
}
