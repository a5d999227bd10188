/*
 * User control whose only step is loading its XAML layout; it holds no state or logic.
 */
using System.Windows.Controls;
using Zenlelio.Micro.CoreControls;

namespace Zenlelio.Micro.Processing.Controls
{
    /// <summary>
    /// Interaction logic for EmptyControl.xaml
    /// </summary>
    public partial class EmptyControl : ExtendedUserControl
    {
        public EmptyControl()
        {
            // Initialize the control
            InitializeComponent();
        }
    }
}
