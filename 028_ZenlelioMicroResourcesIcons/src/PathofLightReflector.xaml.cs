/*
 * Builds a UserControl from its XAML markup in the constructor and adds no properties, state or
 * event handling.
 */
using System.Windows;
using System.Windows.Controls;

namespace Zenlelio.Micro.Resources.Icons
{
    /// <summary>
    /// Interaction logic for PathofLightReflector.xaml
    /// </summary>
    public partial class PathofLightReflector : UserControl
    {
        #region constructor

        public PathofLightReflector()
        {
            InitializeComponent();
        }

        #endregion
    }
}
