// Placeholder art for the light-path icon PathOfLightLED (the product's drawing is absent): a blank 16x16 icon with the properties that the device view models bind.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Zenlelio.Micro.Resources.Icons
{
    public partial class PathOfLightLED : Viewbox
    {
        #region constructor

        public PathOfLightLED()
        {
            InitializeComponent();
        }

        #endregion

        #region public properties

        public static readonly DependencyProperty ColorProperty = DependencyProperty.Register("Color", typeof(Brush), typeof(PathOfLightLED), new UIPropertyMetadata(null));

        public Brush Color
        {
            get { return (Brush)GetValue(ColorProperty); }
            set { SetValue(ColorProperty, value); }
        }

        public static readonly DependencyProperty IsOnProperty = DependencyProperty.Register("IsOn", typeof(bool), typeof(PathOfLightLED), new UIPropertyMetadata(false));

        public bool IsOn
        {
            get { return (bool)GetValue(IsOnProperty); }
            set { SetValue(IsOnProperty, value); }
        }

        #endregion
    }
}
