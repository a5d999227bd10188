/*
 * Constructs a UserControl from its XAML markup through InitializeComponent and adds nothing else
 * in code.
 */
using System.Windows;
using System.Windows.Controls;

namespace Zenlelio.Micro.Resources.Icons
{
    /// <summary>
    /// Interaction logic for OverlayText.xaml
    /// </summary>
    public partial class OverlayText : UserControl
    {
        #region constructor

        public OverlayText()
        {
            InitializeComponent();
        }

        #endregion
    }
}
