/*
 * Builds a UserControl from its XAML markup through InitializeComponent and adds no members beyond
 * its constructor.
 */
using System.Windows;
using System.Windows.Controls;

namespace Zenlelio.Micro.Resources.Icons
{
    /// <summary>
    /// Interaction logic for ToolheaderPanorama.xaml
    /// </summary>
    public partial class ToolheaderPanorama : UserControl
    {
        #region constructor

        public ToolheaderPanorama()
        {
            InitializeComponent();
        }

        #endregion
    }
}
