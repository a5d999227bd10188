/*
 * Builds a ContentControl from its XAML markup through InitializeComponent; all of its appearance
 * lives in that markup and none in this class.
 */
using System.Windows;
using System.Windows.Controls;

namespace Zenlelio.Micro.Resources.Icons
{
    /// <summary>
    /// Interaction logic for MiscellaneousShowXYCoordinate.xaml
    /// </summary>
    public partial class MiscellaneousShowXYCoordinate : ContentControl
    {
        #region constructor

        public MiscellaneousShowXYCoordinate()
        {
            InitializeComponent();
        }

        #endregion
    }
}
