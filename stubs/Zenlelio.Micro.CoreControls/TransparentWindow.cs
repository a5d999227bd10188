// Stand-in for TransparentWindow of the absent control library Zenlelio.Micro.CoreControls: a see-through panel laid over a view.
using System.Windows.Controls;
using System.Windows.Media;

namespace Zenlelio.Micro.CoreControls
{
    public class TransparentWindow : ContentControl
    {
        public TransparentWindow()
        {
            Background = Brushes.Transparent;
        }
    }
}
