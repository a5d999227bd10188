// Placeholder art for the light-path icon PathOfLightDefiniteFocus (the product's drawing is absent): a blank 16x16 icon with the properties that the device view models bind.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Zenlelio.Micro.Resources.Icons
{
    public partial class PathOfLightDefiniteFocus : Viewbox
    {
        #region constructor

        public PathOfLightDefiniteFocus()
        {
            InitializeComponent();
        }

        #endregion

        #region public properties

        public static readonly DependencyProperty IsOnProperty = DependencyProperty.Register("IsOn", typeof(bool), typeof(PathOfLightDefiniteFocus), new UIPropertyMetadata(false));

        public bool IsOn
        {
            get { return (bool)GetValue(IsOnProperty); }
            set { SetValue(IsOnProperty, value); }
        }

        public static readonly DependencyProperty IsWorkingProperty = DependencyProperty.Register("IsWorking", typeof(bool), typeof(PathOfLightDefiniteFocus), new UIPropertyMetadata(false));

        public bool IsWorking
        {
            get { return (bool)GetValue(IsWorkingProperty); }
            set { SetValue(IsWorkingProperty, value); }
        }

        #endregion
    }
}
