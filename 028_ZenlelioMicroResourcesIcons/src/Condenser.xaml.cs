/*
 * A Viewbox subclass whose drawing comes from its XAML and is scaled to the space it receives.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace Zenlelio.Micro.Resources.Icons
{
    public partial class Condenser : Viewbox
    {
        #region Contructors

        public Condenser()
        {
            // Loads the markup that supplies the Viewbox child.
            InitializeComponent();
        }

        #endregion
    }
}
