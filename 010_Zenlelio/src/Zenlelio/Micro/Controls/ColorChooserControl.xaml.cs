/*
 * Presents a colour choice as three radio buttons (a preset colour, a custom colour and none) and
 * exposes the result through a two-way bindable Color property. Choosing none writes Transparent
 * into Color. Each time the control becomes visible, it falls back to the preset option when
 * neither the preset nor the custom option is checked. The custom side takes its state from the
 * view model assigned in the constructor.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;

using Zenlelio.Micro;
using Zenlelio.Micro.CoreControls;
using Zenlelio.Micro.Resources;
using Zenlelio.Micro.ViewModels;


namespace Zenlelio.Micro.Controls
{
    public partial class ColorChooserControl : ExtendedUserControl
    {
        /// <summary>
        /// Defaults to opaque white and binds two-way by default, so a plain binding on Color
        /// writes the user's pick back to its source.
        /// </summary>
        public static readonly DependencyProperty ColorProperty = DependencyProperty.Register( "Color", typeof( System.Windows.Media.Color ), typeof( ColorChooserControl ), new FrameworkPropertyMetadata( System.Windows.Media.Colors.White, (FrameworkPropertyMetadataOptions.AffectsRender | FrameworkPropertyMetadataOptions.BindsTwoWayByDefault)));

        /// <summary>
        /// A plain flag defaulting to false with no metadata options, so changing it neither
        /// re-renders nor binds two-way by default.
        /// </summary>
        public static readonly DependencyProperty HasNoneOptionProperty = DependencyProperty.Register( "HasNoneOption", typeof( bool ), typeof( ColorChooserControl ), new FrameworkPropertyMetadata( false, FrameworkPropertyMetadataOptions.None ) );

        public static readonly DependencyProperty CustomColorSelectionProperty = DependencyProperty.Register("CustomColorSelection", typeof(CustomColorViewModel), typeof(ColorChooserControl), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender));

        public ColorChooserControl()
        {
            InitializeComponent();

            // Assigned after InitializeComponent, so each new control starts with
            // CustomColorViewModel.Instance as its custom selection; a binding or later assignment
            // can replace it.
            CustomColorSelection = CustomColorViewModel.Instance;

            // Runs on every visibility change, including hiding, but acts only when the control
            // becomes visible.
            this.IsVisibleChanged += (s, e) =>
                                        {
                                            if (IsVisible)
                                            {
                                                // IsChecked is a nullable bool, so null counts as
                                                // unchecked. The none option is not tested, so if
                                                // none was checked when the control was hidden,
                                                // showing it again moves the selection to the preset
                                                // option. On the first show with nothing checked,
                                                // the preset option is selected too.
                                                if ((custom.IsChecked == null || !custom.IsChecked.Value) &&
                                                    (color.IsChecked == null || !color.IsChecked.Value))
                                                {
                                                    color.IsChecked = true;
                                                }
                                            }
                                        };
        }

        /// <summary>
        /// Builds a new collection on every read, so no caller can change a shared palette. The
        /// arguments alternate colour and label, giving eighteen entries from black and white
        /// through greys to blue green.
        /// </summary>
        public static MetadataListItemCollection DefaultColors { get { return new MetadataListItemCollection(System.Windows.Media.Colors.Black, "@S_Black|Black", System.Windows.Media.Colors.White, "@S_White|White", System.Windows.Media.Color.FromRgb(102, 102, 102), "@S_DarkGray|Dark Gray", System.Windows.Media.Color.FromRgb(179, 179, 179), "@S_LightGray|Light Gray", System.Windows.Media.Color.FromRgb(0, 204, 255), "@S_LightBlue|Light Blue", System.Windows.Media.Color.FromRgb(0, 0, 255), "@S_Blue|Blue", System.Windows.Media.Color.FromRgb(0, 255, 0), "@S_Green|Green", System.Windows.Media.Color.FromRgb(0, 153, 51), "@S_LimeGreen|Lime Green", System.Windows.Media.Color.FromRgb(255, 255, 0), "@S_Yellow|Yellow", System.Windows.Media.Color.FromRgb(153, 153, 51), "@S_Olive|Olive", System.Windows.Media.Color.FromRgb(255, 0, 0), "@S_Red|Red", System.Windows.Media.Color.FromRgb(153, 0, 0), "@S_DarkRed|Dark Red", System.Windows.Media.Color.FromRgb(255, 0, 255), "@S_Violet|Violet", System.Windows.Media.Color.FromRgb(153, 0, 204), "@S_Purple|Purple", System.Windows.Media.Color.FromRgb(255, 102, 0), "@S_Orange|Orange", System.Windows.Media.Color.FromRgb(204, 78, 0), "@S_DarkOrange|Dark Orange", System.Windows.Media.Color.FromRgb(0, 255, 255), "@S_Turquoise|Turquoise", System.Windows.Media.Color.FromRgb(51, 204, 153), "@S_BlueGreen|Blue Green" ); } }

        public System.Windows.Media.Color Color
        {
            get { return (System.Windows.Media.Color)GetValue( ColorProperty ); }
            set { SetValue( ColorProperty, value ); }
        }

        public bool HasNoneOption
        {
            get { return (bool)GetValue( HasNoneOptionProperty ); }
            set { SetValue( HasNoneOptionProperty, value ); }
        }

        public CustomColorViewModel CustomColorSelection
        {
            get { return (CustomColorViewModel)GetValue( CustomColorSelectionProperty ); }
            set { SetValue( CustomColorSelectionProperty, value ); }
        }

        private void OnNoneChecked(object sender, RoutedEventArgs e)
        {
            // Transparent has alpha 0, so consumers see the none choice as a fully see-through
            // colour rather than as a separate flag. Marking the event handled stops Checked from
            // bubbling further.
            Color = System.Windows.Media.Colors.Transparent;
            e.Handled = true;
        }
    }
}
