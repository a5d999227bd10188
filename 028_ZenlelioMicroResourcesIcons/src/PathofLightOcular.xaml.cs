/*
 * Code-behind for a UserControl icon; its constructor only loads the XAML markup via
 * InitializeComponent.
 */
using System.Windows;
using System.Windows.Controls;

namespace Zenlelio.Micro.Resources.Icons
{
    public partial class PathofLightOcular : UserControl
    {
        #region « constructors and destructor »

        public PathofLightOcular()
        {
            InitializeComponent();
        }

        #endregion
    }
}
