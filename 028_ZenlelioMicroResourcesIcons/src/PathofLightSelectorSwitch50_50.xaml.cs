/*
 * Code-behind for a ContentControl icon; its constructor only loads the XAML markup through
 * InitializeComponent.
 */
using System.Windows;
using System.Windows.Controls;

namespace Zenlelio.Micro.Resources.Icons
{
    public partial class PathofLightSelectorSwitch50_50 : ContentControl
    {
        #region « constructors and destructor »

        public PathofLightSelectorSwitch50_50()
        {
            InitializeComponent();
        }

        #endregion
    }
}
