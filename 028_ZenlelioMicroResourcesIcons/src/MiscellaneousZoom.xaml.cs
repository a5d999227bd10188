/*
 * Code-behind for a ContentControl icon; its constructor only loads the XAML markup via
 * InitializeComponent.
 */
using System.Windows;
using System.Windows.Controls;

namespace Zenlelio.Micro.Resources.Icons
{
    public partial class MiscellaneousZoom : ContentControl
    {
        #region « constructors and destructor »

        public MiscellaneousZoom()
        {
            InitializeComponent();
        }

        #endregion
    }
}
