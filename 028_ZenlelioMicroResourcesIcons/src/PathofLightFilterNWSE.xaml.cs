/*
 * A user control with no behavior of its own; everything it shows is declared in its XAML markup.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace Zenlelio.Micro.Resources.Icons
{
    /// <summary>
    /// Interaction logic for PathofLightFilterNWSE.xaml
    /// </summary>
    public partial class PathofLightFilterNWSE : UserControl
    {
        #region	Contructors

        public PathofLightFilterNWSE()
        {
            // Loads the paired XAML into this instance.
            InitializeComponent();
        }

        #endregion
    }
}
