// Placeholder art for the light-path icon PathOfLightShutterVertical (the product's drawing is absent): a blank 16x16 icon with the properties that the device view models bind.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Zenlelio.Micro.Resources.Icons
{
    public partial class PathOfLightShutterVertical : Viewbox
    {
        #region constructor

        public PathOfLightShutterVertical()
        {
            InitializeComponent();
        }

        #endregion

        #region public properties

        public static readonly DependencyProperty IsClosedProperty = DependencyProperty.Register("IsClosed", typeof(bool), typeof(PathOfLightShutterVertical), new UIPropertyMetadata(false));

        public bool IsClosed
        {
            get { return (bool)GetValue(IsClosedProperty); }
            set { SetValue(IsClosedProperty, value); }
        }

        #endregion
    }
}
