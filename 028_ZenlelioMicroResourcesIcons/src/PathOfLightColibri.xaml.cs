// Placeholder art for the light-path icon PathOfLightColibri (the product's drawing is absent): a blank 16x16 icon with the properties that the device view models bind.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Zenlelio.Micro.Resources.Icons
{
    public partial class PathOfLightColibri : Viewbox
    {
        #region constructor

        /// <summary>
        /// InitializeComponent loads the icon's markup; the static DependencyProperty fields below
        /// are registered when the type is first used, so they exist before any instance is built.
        /// </summary>
        public PathOfLightColibri()
        {
            InitializeComponent();
        }

        #endregion

        #region public properties

        /// <summary>
        /// IsOn defaults to false, so a fresh icon reads as off until a binding sets it; the
        /// registered name "IsOn" must match the wrapper, because XAML and bindings set the value
        /// through GetValue and SetValue directly and skip the wrapper.
        /// </summary>
        public static readonly DependencyProperty IsOnProperty = DependencyProperty.Register("IsOn", typeof(bool), typeof(PathOfLightColibri), new UIPropertyMetadata(false));

        /// <summary>
        /// The wrapper only forwards to GetValue and SetValue; any check added here would be
        /// bypassed by bindings, so such logic belongs in the property metadata.
        /// </summary>
        public bool IsOn
        {
            get { return (bool)GetValue(IsOnProperty); }
            set { SetValue(IsOnProperty, value); }
        }

        /// <summary>
        /// The brushes Color1 to Color5 and ColorOff default to null, and a null Brush paints
        /// nothing, so a slot left unset stays empty rather than falling back to some colour.
        /// </summary>
        public static readonly DependencyProperty Color1Property = DependencyProperty.Register("Color1", typeof(Brush), typeof(PathOfLightColibri), new UIPropertyMetadata(null));

        public Brush Color1
        {
            get { return (Brush)GetValue(Color1Property); }
            set { SetValue(Color1Property, value); }
        }

        /// <summary>
        /// Each brush is registered on its own with this same owner type; registering one name
        /// twice on one owner throws during type initialization, so a new slot needs a fresh name.
        /// </summary>
        public static readonly DependencyProperty Color2Property = DependencyProperty.Register("Color2", typeof(Brush), typeof(PathOfLightColibri), new UIPropertyMetadata(null));

        public Brush Color2
        {
            get { return (Brush)GetValue(Color2Property); }
            set { SetValue(Color2Property, value); }
        }

        public static readonly DependencyProperty Color3Property = DependencyProperty.Register("Color3", typeof(Brush), typeof(PathOfLightColibri), new UIPropertyMetadata(null));

        public Brush Color3
        {
            get { return (Brush)GetValue(Color3Property); }
            set { SetValue(Color3Property, value); }
        }

        public static readonly DependencyProperty Color4Property = DependencyProperty.Register("Color4", typeof(Brush), typeof(PathOfLightColibri), new UIPropertyMetadata(null));

        public Brush Color4
        {
            get { return (Brush)GetValue(Color4Property); }
            set { SetValue(Color4Property, value); }
        }

        public static readonly DependencyProperty Color5Property = DependencyProperty.Register("Color5", typeof(Brush), typeof(PathOfLightColibri), new UIPropertyMetadata(null));

        public Brush Color5
        {
            get { return (Brush)GetValue(Color5Property); }
            set { SetValue(Color5Property, value); }
        }

        /// <summary>
        /// ColorOff, like the other brushes, has no changed callback in its metadata, so setting it
        /// runs no code in this class; any effect comes only from what binds to it.
        /// </summary>
        public static readonly DependencyProperty ColorOffProperty = DependencyProperty.Register("ColorOff", typeof(Brush), typeof(PathOfLightColibri), new UIPropertyMetadata(null));

        public Brush ColorOff
        {
            get { return (Brush)GetValue(ColorOffProperty); }
            set { SetValue(ColorOffProperty, value); }
        }

        /// <summary>
        /// The visibility slots default to Visible, the opposite of the brushes' null, so a slot is
        /// hidden only when Hidden or Collapsed is set explicitly.
        /// </summary>
        public static readonly DependencyProperty Color1VisibilityProperty = DependencyProperty.Register("Color1Visibility", typeof(Visibility), typeof(PathOfLightColibri), new UIPropertyMetadata(Visibility.Visible));

        public Visibility Color1Visibility
        {
            get { return (Visibility)GetValue(Color1VisibilityProperty); }
            set { SetValue(Color1VisibilityProperty, value); }
        }

        public static readonly DependencyProperty Color2VisibilityProperty = DependencyProperty.Register("Color2Visibility", typeof(Visibility), typeof(PathOfLightColibri), new UIPropertyMetadata(Visibility.Visible));

        public Visibility Color2Visibility
        {
            get { return (Visibility)GetValue(Color2VisibilityProperty); }
            set { SetValue(Color2VisibilityProperty, value); }
        }

        public static readonly DependencyProperty Color3VisibilityProperty = DependencyProperty.Register("Color3Visibility", typeof(Visibility), typeof(PathOfLightColibri), new UIPropertyMetadata(Visibility.Visible));

        public Visibility Color3Visibility
        {
            get { return (Visibility)GetValue(Color3VisibilityProperty); }
            set { SetValue(Color3VisibilityProperty, value); }
        }

        public static readonly DependencyProperty Color4VisibilityProperty = DependencyProperty.Register("Color4Visibility", typeof(Visibility), typeof(PathOfLightColibri), new UIPropertyMetadata(Visibility.Visible));

        public Visibility Color4Visibility
        {
            get { return (Visibility)GetValue(Color4VisibilityProperty); }
            set { SetValue(Color4VisibilityProperty, value); }
        }

        /// <summary>
        /// Color5Visibility completes the pairing: each numbered brush has a visibility property of
        /// the same number, registered the same way with Visible as its default.
        /// </summary>
        public static readonly DependencyProperty Color5VisibilityProperty = DependencyProperty.Register("Color5Visibility", typeof(Visibility), typeof(PathOfLightColibri), new UIPropertyMetadata(Visibility.Visible));

        public Visibility Color5Visibility
        {
            get { return (Visibility)GetValue(Color5VisibilityProperty); }
            set { SetValue(Color5VisibilityProperty, value); }
        }

        #endregion
    }
}
