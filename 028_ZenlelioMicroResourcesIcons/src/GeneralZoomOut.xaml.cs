/*
 * A user control with no behavior of its own; everything it shows is declared in its XAML.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace Zenlelio.Micro.Resources.Icons
{
    /// <summary>
    /// Interaction logic for GeneralZoomOut.xaml
    /// </summary>
    public partial class GeneralZoomOut : UserControl
    {
        #region Constructors

        public GeneralZoomOut()
        {
            // Loads the paired XAML into this instance.
            InitializeComponent();
        }

        #endregion
    }
}
