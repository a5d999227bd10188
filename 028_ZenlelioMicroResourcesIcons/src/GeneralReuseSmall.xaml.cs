/*
 * A user control with no behavior of its own; everything it shows is declared in its XAML.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace Zenlelio.Micro.Resources.Icons
{
    /// <summary>
    /// Interaction logic for GeneralReUseSmall.xaml
    /// </summary>
    public partial class GeneralReuseSmall : UserControl
    {
        #region Contructors

        public GeneralReuseSmall()
        {
            // Builds the element tree declared in the XAML.
            InitializeComponent();
        }

        #endregion
    }
}
