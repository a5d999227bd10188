// Stand-in for ExtendedSpinTextBoxSlider of the absent control library Zenlelio.Micro.CoreControls: a slider with a number box.
using System.Windows.Controls;

namespace Zenlelio.Micro.CoreControls
{
    public class ExtendedSpinTextBoxSlider : Slider
    {
    }
}
