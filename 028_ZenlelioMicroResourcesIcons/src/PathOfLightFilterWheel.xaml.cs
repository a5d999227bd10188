// Placeholder art for the light-path icon PathOfLightFilterWheel (the product's drawing is absent): a blank 16x16 icon with the properties that the device view models bind.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Zenlelio.Micro.Resources.Icons
{
    public partial class PathOfLightFilterWheel : Viewbox
    {
        #region constructor

        public PathOfLightFilterWheel()
        {
            InitializeComponent();
        }

        #endregion

        #region public properties

        public static readonly DependencyProperty IsColoredProperty = DependencyProperty.Register("IsColored", typeof(bool), typeof(PathOfLightFilterWheel), new UIPropertyMetadata(false));

        public bool IsColored
        {
            get { return (bool)GetValue(IsColoredProperty); }
            set { SetValue(IsColoredProperty, value); }
        }

        #endregion
    }
}
