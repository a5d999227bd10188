/*
 * WPF user control whose appearance comes wholly from its XAML markup, with no logic of its own.
 */
namespace Zenlelio.Micro.Resources.Icons
{

    

    using System.Windows;
    using System.Windows.Controls;

    /// <summary>
    /// Interaction logic for ActionStop.xaml
    /// </summary>
    public partial class ActionStop : UserControl
    {
        public ActionStop()
        {
            // Loads that markup into the control; without this call it shows nothing.
            InitializeComponent();
        }
    }
}
