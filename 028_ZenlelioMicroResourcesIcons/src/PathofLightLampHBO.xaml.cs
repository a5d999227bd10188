/*
 * A user control drawn from its XAML that adds one boolean dependency property, IsOn, which
 * callers can set or bind.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace Zenlelio.Micro.Resources.Icons
{
    /// <summary>
    /// Interaction logic for PathofLightLampHBO.xaml
    /// </summary>
    public partial class PathofLightLampHBO : UserControl
    {
        #region	Contructors

        public PathofLightLampHBO()
        {
            // Loads the XAML, which can then bind to IsOn.
            InitializeComponent();
        }

        #endregion

        /// <summary>
        /// Defaults to false, so IsOn reads false until it is set, styled or bound.
        /// </summary>
        public static readonly DependencyProperty IsOnProperty = DependencyProperty.Register("IsOn", typeof(bool), typeof(PathofLightLampHBO), new UIPropertyMetadata(false));

        /// <summary>
        /// CLR wrapper only; bindings write through the property system, not this setter.
        /// </summary>
        public bool IsOn
        {
            get { return (bool)GetValue(IsOnProperty); }
            set { SetValue(IsOnProperty, value); }
        }
    }
}
