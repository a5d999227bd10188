/*
 * A Viewbox subclass whose drawing comes from its XAML and scales to fit.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace Zenlelio.Micro.Resources.Icons
{
    public partial class Import : Viewbox
    {
        #region Contructors

        public Import()
        {
            // Loads the markup that supplies the child.
            InitializeComponent();
        }

        #endregion
    }
}
