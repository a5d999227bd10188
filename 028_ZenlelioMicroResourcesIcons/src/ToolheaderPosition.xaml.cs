/*
 * Constructs a UserControl whose visual tree is declared in its XAML markup and loaded in the
 * constructor, with no further logic.
 */
using System.Windows;
using System.Windows.Controls;

namespace Zenlelio.Micro.Resources.Icons
{
    /// <summary>
    /// Interaction logic for ToolheaderPosition.xaml
    /// </summary>
    public partial class ToolheaderPosition : UserControl
    {
        #region constructor

        public ToolheaderPosition()
        {
            InitializeComponent();
        }

        #endregion
    }
}
