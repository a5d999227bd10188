/*
 * A user control with no logic of its own; everything it shows is declared in its XAML.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace Zenlelio.Micro.Resources.Icons
{
    /// <summary>
    /// Interaction logic for OverlayAngle.xaml
    /// </summary>
    public partial class OverlayAngle : UserControl
    {
        #region	Constructors

        public OverlayAngle()
        {
            // Loads the paired XAML into this instance.
            InitializeComponent();
        }

        #endregion
    }
}
