/*
 * Code-behind for a plain user control whose behaviour lies entirely in its markup; the
 * constructor only loads the component tree.
 */
using Zenlelio.Micro.CoreControls;
using System.Windows;
using System.Windows.Controls;

namespace Zenlelio.Micro.Processing.Controls
{
    /// <summary>
    /// Interaction logic for InteractiveImageSelectionControl.xaml
    /// </summary>
    public partial class InteractiveImageSelectionControl : UserControl
    {
        public InteractiveImageSelectionControl()
        {
            InitializeComponent();
        }
    }
}
