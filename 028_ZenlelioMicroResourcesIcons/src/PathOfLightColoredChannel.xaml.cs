/*
 * Builds a UserControl whose visual content is declared in its XAML markup and loaded in the
 * constructor, with no further logic.
 */
using System.Windows;
using System.Windows.Controls;

namespace Zenlelio.Micro.Resources.Icons
{
    /// <summary>
    /// Interaction logic for PathOfLightColoredChannel.xaml
    /// </summary>
    public partial class PathOfLightColoredChannel : UserControl
    {
        #region constructor

        public PathOfLightColoredChannel()
        {
            InitializeComponent();
        }

        #endregion
    }
}
