// Placeholder art for the light-path icon PathOfLightMicroscopeManager (the product's drawing is absent): a blank 16x16 icon with the properties that the device view models bind.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Zenlelio.Micro.Resources.Icons
{
    public partial class PathOfLightMicroscopeManager : Viewbox
    {
        #region constructor

        public PathOfLightMicroscopeManager()
        {
            InitializeComponent();
        }

        #endregion

        #region public properties

        public static readonly DependencyProperty LaserSafetyVisibilityProperty = DependencyProperty.Register("LaserSafetyVisibility", typeof(Visibility), typeof(PathOfLightMicroscopeManager), new UIPropertyMetadata(Visibility.Visible));

        public Visibility LaserSafetyVisibility
        {
            get { return (Visibility)GetValue(LaserSafetyVisibilityProperty); }
            set { SetValue(LaserSafetyVisibilityProperty, value); }
        }

        #endregion
    }
}
