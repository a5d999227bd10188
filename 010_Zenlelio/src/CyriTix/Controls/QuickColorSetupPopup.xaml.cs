/*
 * Offers quick color setups for the channels and a way to pick an extra reference palette for one
 * of them. OnSelectReferencePaletteName opens a PaletteSelectorPopup bound to a fresh
 * ChannelSetting and stores the QuickColorSetup of the clicked element in colorSetup. Each
 * PaletteName change on that setting is copied into colorSetup until the palette popup closes and
 * Popup_Closed clears it. FilterModeList decides which setup modes are listed: it maps each mode
 * to the channel color mode it needs and checks that mode against ChannelColorModes.
 */
namespace CyriTix.Controls
{
    using System;
    using System.ComponentModel;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Data;
    using CyriTix.View;
    using Zenlelio.Micro;

    /// <summary>
    /// Popup for adjusting the appearance of channels.
    /// </summary>
    public partial class QuickColorSetupPopup : Popup
    {
        /// <summary>
        /// Identifies the
        /// <see cref="QuickColorSetupPopup.ReferencePaletteName"/>
        /// dependency property.
        /// </summary>
        public static readonly DependencyProperty ReferencePaletteNameProperty = DependencyProperty.Register(
            "ReferencePaletteName",
            typeof(string),
            typeof(QuickColorSetupPopup),
            new UIPropertyMetadata("rainbow", new PropertyChangedCallback(ReferencePaletteName_Changed)));

        /// <summary>
        /// Identifies the
        /// <see cref="QuickColorSetupPopup.ChannelColorModes"/> dependency
        /// property.
        /// </summary>
        public static readonly DependencyProperty ChannelColorModesProperty = DependencyProperty.Register(
            "ChannelColorModes",
            typeof(ChannelColorModes),
            typeof(QuickColorSetupPopup),
            new FrameworkPropertyMetadata(ChannelColorModes.All));

        /// <summary>
        /// The channel setting for the reference color dialog.
        /// </summary>
        private ChannelSetting channelSetting;

        /// <summary>
        /// The color setup under operation. 
        /// </summary>
        private QuickColorSetup colorSetup;

        /// <summary>
        /// Initializes a new instance of the <see cref="QuickColorSetupPopup"/>
        /// class.
        /// </summary>
        public QuickColorSetupPopup()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Gets or sets the channel colors which can be selected.
        /// </summary>
        public ChannelColorModes ChannelColorModes
        {
            get
            {
                // AllColors by default; FilterModeList reads it each time an item is filtered.
                return (ChannelColorModes)GetValue(ChannelColorModesProperty);
            }

            set
            {
                SetValue(ChannelColorModesProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the name of the reference palette the color
        /// setup should use.
        /// </summary>
        public string ReferencePaletteName
        {
            get
            {
                return (string)GetValue(ReferencePaletteNameProperty);
            }

            set
            {
                SetValue(ReferencePaletteNameProperty, value);
            }
        }

        /// <summary>
        /// Handles changes of the
        /// <see cref="QuickColorSetupPopup.ReferencePaletteName"/>
        /// property.
        /// </summary>
        /// <param name="d">Dependency object of changed property.</param>
        /// <param name="e">Current value.</param>
        private static void ReferencePaletteName_Changed(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var sender = d as QuickColorSetupPopup;
            sender.ReferencePaletteNameChanged();
        }

        /// <summary>
        /// Handles changes of the
        /// <see cref="QuickColorSetupPopup.ReferencePaletteName"/>
        /// dependency property.
        /// </summary>
        /// <remarks>Nothing happens here.</remarks>
        private void ReferencePaletteNameChanged()
        {
        }

        /// <summary>
        /// Handles click events for selecting the reference palette.
        /// </summary>
        /// <param name="sender">the instance to which the dependency
        /// property belongs.</param>
        /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
        private void OnSelectReferencePaletteName(object sender, RoutedEventArgs e)
        {
            // Both the element and its DataContext must have the expected types; otherwise the
            // click is ignored and no popup opens.
            FrameworkElement element = sender as FrameworkElement;
            if (element != null)
            {
                // Each click replaces colorSetup, so only the setup of the most recently clicked
                // element receives palette changes.
                colorSetup = element.DataContext as QuickColorSetup;
                if (colorSetup != null)
                {
                    var paletteSelectorPopup = new PaletteSelectorPopup();
                    paletteSelectorPopup.PlacementTarget = sender as UIElement;
                    paletteSelectorPopup.Placement = PlacementMode.Right;
                    paletteSelectorPopup.StaysOpen = false;
                    // When the palette popup closes, colorSetup is cleared, which ends the copying
                    // in ChannelSetting_PropertyChanged.
                    paletteSelectorPopup.Closed += new EventHandler(this.Popup_Closed);

                    // A new ChannelSetting for each click serves only as the data context of the
                    // palette popup; a change of its PaletteName is the signal that a palette was
                    // picked.
                    channelSetting = new ChannelSetting();
                    channelSetting.PropertyChanged += this.ChannelSetting_PropertyChanged;

                    // The mode is switched before the popup opens, so the setup is in palette mode
                    // even if the popup closes without a choice.
                    colorSetup.Mode = QuickColorSetupMode.AdditionalReferencePalette;
                    paletteSelectorPopup.DataContext = channelSetting;
                    // DataContext is set before IsOpen, so the popup content binds to
                    // channelSetting from the start.
                    paletteSelectorPopup.IsOpen = true;
                    paletteSelectorPopup.Uid = "QuickColorSetup_PaletteSelector_PopupUid";
                    paletteSelectorPopup.Focus();
                }
            }
        }

        /// <summary>
        /// Handles changes of the property of the channel setting.
        /// </summary>
        /// <param name="sender">the instance to which the dependency
        /// property belongs.</param>
        /// <param name="e">The <see cref="PropertyChangedEventArgs"/> instance containing the event data.</param>
        private void ChannelSetting_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only PaletteName changes are acted on; other properties of the setting are ignored.
            switch (e.PropertyName)
            {
                case "PaletteName":
                    {
                        // colorSetup is null once the palette popup has closed, so later changes
                        // are dropped.
                        if (this.colorSetup != null)
                        {
                            // The name is read from the channelSetting field, which holds the
                            // setting created by the latest click. Mode is then set again, so the
                            // setup returns to palette mode even if it was switched while the
                            // popup was open.
                            this.colorSetup.ReferencePaletteName = this.channelSetting.PaletteName;
                            this.colorSetup.Mode = QuickColorSetupMode.AdditionalReferencePalette;
                        }
                    }

                    break;
            }
        }

        /// <summary>
        /// Handles closed event. The color setup is reset.
        /// </summary>
        /// <param name="sender">the instance to which the dependency
        /// property belongs.</param>
        /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
        private void Popup_Closed(object sender, EventArgs e)
        {
            // After this, ChannelSetting_PropertyChanged ignores palette changes until the next
            // click sets colorSetup again.
            colorSetup = null;
        }

        /// <summary>
        /// Filters the given mode with the color channel modes.
        /// </summary>
        /// <param name="sender">the instance to which the dependency
        /// property belongs.</param>
        /// <param name="e">The <see cref="FilterEventArgs"/> instance containing the event data.</param>
        private void FilterModeList(object sender, FilterEventArgs e)
        {
            // Each item must be a MetadataListItem whose Value holds a QuickColorSetupMode; any
            // other item makes these casts throw.
            MetadataListItem listItem = (MetadataListItem)e.Item;
            QuickColorSetupMode mode = (QuickColorSetupMode)listItem.Value;
            ChannelColorModes channelColorMode;
            switch (mode)
            {
                // The four reference brightness modes all depend on the Default channel color
                // mode.
                case QuickColorSetupMode.ReferenceDark:
                case QuickColorSetupMode.ReferenceMiddle:
                case QuickColorSetupMode.ReferenceBright:
                case QuickColorSetupMode.ReferenceHighlight:
                    {
                        channelColorMode = ChannelColorModes.Default;
                    }

                    break;

                case QuickColorSetupMode.AdditionalReference:
                    {
                        channelColorMode = ChannelColorModes.Custom;
                    }

                    break;

                case QuickColorSetupMode.Spectrum:
                    {
                        channelColorMode = ChannelColorModes.Spectrum;
                    }

                    break;

                case QuickColorSetupMode.Inverse:
                    {
                        channelColorMode = ChannelColorModes.Original;
                    }

                    break;

                case QuickColorSetupMode.AdditionalReferencePalette:
                    {
                        channelColorMode = ChannelColorModes.Palette;
                    }

                    break;

                // Modes not listed above need no channel color mode and are always shown, whatever
                // ChannelColorModes holds.
                default:
                    {
                        e.Accepted = true;
                        return;
                    }
            }

            // All flags of the required mode must be allowed. Example, assuming single-bit flags:
            // with ChannelColorModes set to Default | Custom, Spectrum & (Default | Custom) does
            // not equal Spectrum, so Spectrum is hidden, while the four reference modes and
            // AdditionalReference stay.
            e.Accepted = (channelColorMode & this.ChannelColorModes) == channelColorMode;
        }
    }
}
