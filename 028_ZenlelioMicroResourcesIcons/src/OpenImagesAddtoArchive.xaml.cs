/*
 * A user control with no behavior of its own; everything it shows is declared in its XAML markup.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace Zenlelio.Micro.Resources.Icons
{
    /// <summary>
    /// Interaction logic for OpenImagesAddtoArchive.xaml
    /// </summary>
    public partial class OpenImagesAddtoArchive : UserControl
    {
        #region Contructors

        public OpenImagesAddtoArchive()
        {
            // Loads the paired XAML into this instance.
            InitializeComponent();
        }

        #endregion
    }
}
