/*
 * Creates a UserControl from its companion XAML markup through InitializeComponent; the class has
 * no members beyond the constructor.
 */
using System.Windows;
using System.Windows.Controls;

namespace Zenlelio.Micro.Resources.Icons
{
    /// <summary>
    /// Interaction logic for PathofLightApoTome.xaml
    /// </summary>
    public partial class PathofLightApoTome : UserControl
    {
        #region constructor

        public PathofLightApoTome()
        {
            InitializeComponent();
        }

        #endregion
    }
}
