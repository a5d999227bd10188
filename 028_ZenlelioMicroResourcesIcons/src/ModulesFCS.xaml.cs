/*
 * WPF ContentControl whose whole content is declared in XAML.
 */
namespace Zenlelio.Micro.Resources.Icons
{

    

    using System.Windows;
    using System.Windows.Controls;

    public partial class ModulesFCS : ContentControl
    {
        public ModulesFCS()
        {
            // Builds that content from the markup.
            InitializeComponent();
        }
    }
}
