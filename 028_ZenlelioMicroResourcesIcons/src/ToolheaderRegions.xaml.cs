/*
 * Builds a ContentControl from its companion XAML markup through InitializeComponent and adds no
 * properties or behavior.
 */
using System.Windows;
using System.Windows.Controls;

namespace Zenlelio.Micro.Resources.Icons
{
    /// <summary>
    /// Interaction logic for ToolheaderRegions.xaml
    /// </summary>
    public partial class ToolheaderRegions : ContentControl
    {
        #region constructor

        public ToolheaderRegions()
        {
            InitializeComponent();
        }

        #endregion
    }
}
