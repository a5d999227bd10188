/*
 * A button control that opens a QuickColorSetupPopup under itself on each click. The popup gets
 * this control's ChannelColorModes flags and DataContext, so it works on the same bound object. It
 * closes again when it loses focus, because StaysOpen is false.
 */
using System.Windows;
using System.Windows.Controls;
using CyriTix.View;

namespace CyriTix.Controls
{
    /// <summary>
    /// Control with a button that opens a popup for quick selection of the channel color setup.
    /// </summary>
    public partial class QuickColorSetupControl : UserControl
    {
        public QuickColorSetupControl()
        {
            InitializeComponent();
        }

        // default is all supported color modes
        public static readonly DependencyProperty ChannelColorModesProperty = DependencyProperty.Register("ChannelColorModes", typeof(ChannelColorModes), typeof(QuickColorSetupControl),
                                                                                                          new FrameworkPropertyMetadata(ChannelColorModes.Grayscale | ChannelColorModes.Custom | ChannelColorModes.Pseudo | ChannelColorModes.PseudoPhysicalColor | ChannelColorModes.RGB | ChannelColorModes.Overlay));
        /// <summary>
        /// Only SetValue and GetValue are used, so bindings, styles and defaults behave like any
        /// dependency property. XAML may set the value without calling this wrapper, so extra logic
        /// placed here would not always run.
        /// </summary>
        public ChannelColorModes ChannelColorModes
        {
            set
            {
                SetValue(ChannelColorModesProperty, value);
            }
            get
            {
                return (ChannelColorModes)GetValue(ChannelColorModesProperty);
            }
        }

        void OnChooseMode(object sender, RoutedEventArgs e)
        {
            // A fresh popup is built on every click. The mode flags and DataContext are assigned,
            // not bound, at this moment, so later changes on this control do not reach a popup
            // that is already open.
            new QuickColorSetupPopup()
                {
                    ChannelColorModes = ChannelColorModes,
                    PlacementTarget = sender as UIElement,
                    Placement = System.Windows.Controls.Primitives.PlacementMode.Bottom,
                    StaysOpen = false,
                    DataContext = this.DataContext,
                    IsOpen = true,
                    Uid = "QuickColorSetup_QuickSelect_PopupUid"
                }.Focus();
        }
    }
}
