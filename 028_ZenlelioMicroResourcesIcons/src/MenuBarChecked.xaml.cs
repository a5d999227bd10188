/*
 * A user control with no logic of its own; everything it shows is declared in its XAML markup.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace Zenlelio.Micro.Resources.Icons
{
    /// <summary>
    /// Interaction logic for MenuBarChecked.xaml
    /// </summary>
    public partial class MenubarChecked : UserControl
    {
        #region Contructors

        public MenubarChecked()
        {
            // Loads the paired XAML into this instance.
            InitializeComponent();
        }

        #endregion
    }
}
