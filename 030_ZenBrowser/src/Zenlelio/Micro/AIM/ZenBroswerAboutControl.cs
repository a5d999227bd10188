/*
 * Code-behind for the about dialog's content; the constructor only loads the layout defined in
 * XAML.
 */
using System.Windows;
using System.Windows.Controls;

namespace Zenlelio.Micro.AIM
{
    /// <summary>
    /// Ineraction logic for zenbrosteraboutcontrol.xaml
    /// </summary>
    public partial class ZenBroswerAboutControl : UserControl
    {
        public ZenBroswerAboutControl()
        {
            this.InitializeComponent();
        }
    }
}
