// Stand-in for ElementContentPresenter of the absent control library Zenlelio.Micro.CoreControls: shows the content of an ElementPopup.
using System.Windows.Controls;

namespace Zenlelio.Micro.CoreControls
{
    public class ElementContentPresenter : ContentControl
    {
    }
}
