/*
 * A Canvas whose code-behind does nothing but load the content declared in its XAML.
 */
using System.Windows;
using System.Windows.Controls;

using Zenlelio.Micro.Interfaces;
using Zenlelio.Micro.Controls;

namespace CyriTix.Controls
{
    /// <summary>
    /// Interaction logic for FocusBarControl.xaml
    /// </summary>
    public partial class FocusBarControl : Canvas
    {
        public FocusBarControl()
        {
            this.InitializeComponent();
        }
    }
}
