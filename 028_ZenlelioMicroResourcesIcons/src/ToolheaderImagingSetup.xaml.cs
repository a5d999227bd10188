/*
 * Creates a UserControl from its companion XAML markup in the constructor; the class defines no
 * state, properties or handlers of its own.
 */
using System.Windows;
using System.Windows.Controls;

namespace Zenlelio.Micro.Resources.Icons
{
    /// <summary>
    /// Interaction logic for ToolheaderImagingSetup.xaml
    /// </summary>
    public partial class ToolheaderImagingSetup : UserControl
    {
        #region constructor

        public ToolheaderImagingSetup()
        {
            InitializeComponent();
        }

        #endregion
    }
}
