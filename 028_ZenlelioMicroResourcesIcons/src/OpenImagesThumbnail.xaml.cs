/*
 * Creates a UserControl whose content comes from its XAML markup, loaded by InitializeComponent,
 * with no extra properties or behavior.
 */
using System.Windows;
using System.Windows.Controls;

namespace Zenlelio.Micro.Resources.Icons
{
    /// <summary>
    /// Interaction logic for OpenImagesThumbnail.xaml
    /// </summary>
    public partial class OpenImagesThumbnail : UserControl
    {
        #region constructor

        public OpenImagesThumbnail()
        {
            InitializeComponent();
        }

        #endregion
    }
}
