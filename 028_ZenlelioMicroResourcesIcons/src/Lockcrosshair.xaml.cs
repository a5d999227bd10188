/*
 * Builds a Viewbox from its XAML markup through InitializeComponent, so the drawing scales to the
 * space it is given.
 */
using System.Windows;
using System.Windows.Controls;

namespace Zenlelio.Micro.Resources.Icons
{
    /// <summary>
    /// Interaction logic for Lockcrosshair.xaml
    /// </summary>
    public partial class LockCrossHair : Viewbox
    {
        #region constructor

        public LockCrossHair()
        {
            InitializeComponent();
        }
     
        #endregion
    }
}
