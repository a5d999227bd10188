/*
 * Builds a UserControl from its companion XAML markup in the constructor; the class defines no
 * state, properties or handlers.
 */
using System.Windows;
using System.Windows.Controls;

namespace Zenlelio.Micro.Resources.Icons
{
    /// <summary>
    /// Interaction logic for OverlayEllipseCylinder.xaml
    /// </summary>
    public partial class OverlayEllipseCylinder : UserControl
    {
        #region constructor

        public OverlayEllipseCylinder()
        {
            InitializeComponent();
        }

        #endregion
    }
}
