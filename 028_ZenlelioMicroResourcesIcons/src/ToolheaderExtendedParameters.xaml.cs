/*
 * Builds a UserControl whose content comes entirely from its XAML markup, loaded by
 * InitializeComponent, with no extra properties or behavior.
 */
using System.Windows;
using System.Windows.Controls;

namespace Zenlelio.Micro.Resources.Icons
{
    /// <summary>
    /// Interaction logic for ToolheaderExtendedParameters.xaml
    /// </summary>
    public partial class ToolheaderExtendedParameters : UserControl
    {
        #region constructor

        public ToolheaderExtendedParameters()
        {
            InitializeComponent();
        }

        #endregion
    }
}
