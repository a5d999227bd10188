// Placeholder art for the light-path icon PathOfLightMirror (the product's drawing is absent): a blank 16x16 icon with the properties that the device view models bind.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Zenlelio.Micro.Resources.Icons
{
    public partial class PathOfLightMirror : Viewbox
    {
        #region constructor

        /// <summary>
        /// InitializeComponent is generated from the XAML part of this partial class and builds the
        /// visual content; without the call the Viewbox stays empty.
        /// </summary>
        public PathOfLightMirror()
        {
            InitializeComponent();
        }

        #endregion

        #region public properties

        /// <summary>
        /// Each of the eight direction properties follows one pattern: a Visibility dependency
        /// property registered on this class with Visible as default, so every direction is shown
        /// until a binding or setter changes it. The registered name must equal the wrapper's name,
        /// because XAML and bindings find the property by that string.
        /// </summary>
        public static readonly DependencyProperty WestVisibilityProperty = DependencyProperty.Register("WestVisibility", typeof(Visibility), typeof(PathOfLightMirror), new UIPropertyMetadata(Visibility.Visible));

        /// <summary>
        /// Bindings and XAML set the value through SetValue directly and skip this wrapper, so
        /// logic added to the getter or setter would not run for them.
        /// </summary>
        public Visibility WestVisibility
        {
            get { return (Visibility)GetValue(WestVisibilityProperty); }
            set { SetValue(WestVisibilityProperty, value); }
        }

        /// <summary>
        /// Same default as West; this class only stores the value, and what Hidden or Collapsed
        /// does to the drawing depends on how the visual part reads it.
        /// </summary>
        public static readonly DependencyProperty EastVisibilityProperty = DependencyProperty.Register("EastVisibility", typeof(Visibility), typeof(PathOfLightMirror), new UIPropertyMetadata(Visibility.Visible));

        public Visibility EastVisibility
        {
            get { return (Visibility)GetValue(EastVisibilityProperty); }
            set { SetValue(EastVisibilityProperty, value); }
        }

        /// <summary>
        /// Changing the default in this metadata changes it for every instance that no binding
        /// sets.
        /// </summary>
        public static readonly DependencyProperty NorthVisibilityProperty = DependencyProperty.Register("NorthVisibility", typeof(Visibility), typeof(PathOfLightMirror), new UIPropertyMetadata(Visibility.Visible));

        public Visibility NorthVisibility
        {
            get { return (Visibility)GetValue(NorthVisibilityProperty); }
            set { SetValue(NorthVisibilityProperty, value); }
        }

        public static readonly DependencyProperty SouthVisibilityProperty = DependencyProperty.Register("SouthVisibility", typeof(Visibility), typeof(PathOfLightMirror), new UIPropertyMetadata(Visibility.Visible));

        public Visibility SouthVisibility
        {
            get { return (Visibility)GetValue(SouthVisibilityProperty); }
            set { SetValue(SouthVisibilityProperty, value); }
        }

        /// <summary>
        /// The four diagonal directions are registered the same way; a further direction needs both
        /// a static field and a wrapper whose names match the registered string.
        /// </summary>
        public static readonly DependencyProperty SouthWestVisibilityProperty = DependencyProperty.Register("SouthWestVisibility", typeof(Visibility), typeof(PathOfLightMirror), new UIPropertyMetadata(Visibility.Visible));

        public Visibility SouthWestVisibility
        {
            get { return (Visibility)GetValue(SouthWestVisibilityProperty); }
            set { SetValue(SouthWestVisibilityProperty, value); }
        }

        public static readonly DependencyProperty SouthEastVisibilityProperty = DependencyProperty.Register("SouthEastVisibility", typeof(Visibility), typeof(PathOfLightMirror), new UIPropertyMetadata(Visibility.Visible));

        public Visibility SouthEastVisibility
        {
            get { return (Visibility)GetValue(SouthEastVisibilityProperty); }
            set { SetValue(SouthEastVisibilityProperty, value); }
        }

        public static readonly DependencyProperty NorthWestVisibilityProperty = DependencyProperty.Register("NorthWestVisibility", typeof(Visibility), typeof(PathOfLightMirror), new UIPropertyMetadata(Visibility.Visible));

        public Visibility NorthWestVisibility
        {
            get { return (Visibility)GetValue(NorthWestVisibilityProperty); }
            set { SetValue(NorthWestVisibilityProperty, value); }
        }

        public static readonly DependencyProperty NorthEastVisibilityProperty = DependencyProperty.Register("NorthEastVisibility", typeof(Visibility), typeof(PathOfLightMirror), new UIPropertyMetadata(Visibility.Visible));

        public Visibility NorthEastVisibility
        {
            get { return (Visibility)GetValue(NorthEastVisibilityProperty); }
            set { SetValue(NorthEastVisibilityProperty, value); }
        }

        #endregion
    }
}
