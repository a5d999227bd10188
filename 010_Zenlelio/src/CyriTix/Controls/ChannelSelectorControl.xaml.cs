/*
 * Hosts the channel buttons and holds the switches that decide which channel features are offered.
 * None of its dependency properties has a change callback or coercion, so setting them runs no
 * code in this class. IsColorChooserEnabled is registered as an inheriting attached property, so a
 * value set here reaches every descendant ChannelButtonControl, which joins the property as an
 * owner. OnTargetUpdated watches the Tag of the named panel and, whenever a binding updates it,
 * switches the item template of the panel between small and large channel buttons.
 */
namespace CyriTix.Controls
{
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Data;
    using Zenlelio.Micro.CoreControls;
    using CyriTix.View;

    /// <summary>
    /// Control to manage adjustment of color and weight to individual or merged
    /// channels.
    /// </summary>
    public partial class ChannelSelectorControl : ExtendedUserControl
    {
        /// <summary>
        /// Identifies the <see cref="ChannelSelectorControl.IsColorChooserEnabled"/>
        /// dependency property.
        /// </summary>
        public static readonly DependencyProperty IsColorChooserEnabledProperty =
            DependencyProperty.RegisterAttached(
                "IsColorChooserEnabled",
                typeof(bool),
                typeof(ChannelSelectorControl),
                new FrameworkPropertyMetadata(true, FrameworkPropertyMetadataOptions.Inherits));

        /// <summary>
        /// Identifies the
        /// <see cref="ChannelSelectorControl.ChannelColorModes"/> dependency
        /// property.
        /// </summary>
        public static readonly DependencyProperty ChannelColorModesProperty = DependencyProperty.Register(
            "ChannelColorModes",
            typeof(ChannelColorModes),
            typeof(ChannelSelectorControl),
            new FrameworkPropertyMetadata(ChannelColorModes.All));

        /// <summary>
        /// Identifies the
        /// <see cref="ChannelSelectorControl.IsQuickColorSetupControlAvailable"/>
        /// dependency property.
        /// </summary>
        public static readonly DependencyProperty IsQuickColorSetupControlAvailableProperty = DependencyProperty.Register(
            "IsQuickColorSetupControlAvailable",
            typeof(bool),
            typeof(ChannelSelectorControl),
            new FrameworkPropertyMetadata(true));

        /// <summary>
        /// Identifies the
        /// <see cref="ChannelSelectorControl.IsRangeIndicatorAvailable"/>
        /// dependency property.
        /// </summary>
        public static readonly DependencyProperty IsRangeIndicatorAvailableProperty = DependencyProperty.Register(
            "IsRangeIndicatorAvailable",
            typeof(bool),
            typeof(ChannelSelectorControl),
            new FrameworkPropertyMetadata(true));

        /// <summary>
        /// Identifies the
        /// <see cref="ChannelSelectorControl.IsMergeChannelsAvailable"/>
        /// dependency property.
        /// </summary>
        public static readonly DependencyProperty IsMergeChannelsAvailableProperty = DependencyProperty.Register(
            "IsMergeChannelsAvailable",
            typeof(bool),
            typeof(ChannelSelectorControl),
            new FrameworkPropertyMetadata(true));

        /// <summary>
        /// Identifies the
        /// <see cref="ChannelSelectorControl.AreOnlyChannelButtonsVisible"/>
        /// dependency property.
        /// </summary>
        public static readonly DependencyProperty AreOnlyChannelButtonsVisibleProperty = DependencyProperty.Register(
            "AreOnlyChannelButtonsVisible",
            typeof(bool),
            typeof(ChannelSelectorControl),
            new FrameworkPropertyMetadata(false));

        /// <summary>
        /// Initializes a new instance of the
        /// <see cref="ChannelSelectorControl"/> class.
        /// </summary>
        public ChannelSelectorControl()
        {
            // Builds the content defined in markup, including the named panel used by
            // OnTargetUpdated, so nothing may touch panel before this call.
            this.InitializeComponent();
        }

        /// <summary>
        /// Gets or sets a value indicating whether the color chooser for
        /// the channel buttons is enabled.
        /// </summary>
        public bool IsColorChooserEnabled
        {
            get
            {
                // Because the property inherits, this returns the value set on an ancestor unless
                // one is set locally, and true if none is set anywhere.
                return (bool)GetValue(IsColorChooserEnabledProperty);
            }

            set
            {
                // A value set here flows down to descendant elements, including
                // ChannelButtonControl, which checks it before opening a color popup.
                SetValue(IsColorChooserEnabledProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the smaller channel buttons
        /// are visible.
        /// </summary>
        public bool AreOnlyChannelButtonsVisible
        {
            get
            {
                // False by default; setting it runs no code in this class.
                return (bool)GetValue(AreOnlyChannelButtonsVisibleProperty);
            }

            set
            {
                SetValue(AreOnlyChannelButtonsVisibleProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the quick color setup
        /// control is available.
        /// </summary>
        public bool IsQuickColorSetupControlAvailable
        {
            get
            {
                // True by default; setting it runs no code in this class.
                return (bool)GetValue(IsQuickColorSetupControlAvailableProperty);
            }

            set
            {
                SetValue(IsQuickColorSetupControlAvailableProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the range indicator is
        /// available.
        /// </summary>
        public bool IsRangeIndicatorAvailable
        {
            get
            {
                // True by default, with no callback attached.
                return (bool)GetValue(IsRangeIndicatorAvailableProperty);
            }

            set
            {
                SetValue(IsRangeIndicatorAvailableProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether channels should be merged.
        /// </summary>
        public bool IsMergeChannelsAvailable
        {
            get
            {
                return (bool)GetValue(IsMergeChannelsAvailableProperty);
            }

            set
            {
                SetValue(IsMergeChannelsAvailableProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the channel colors which can be selected.
        /// </summary>
        public ChannelColorModes ChannelColorModes
        {
            get
            {
                // Defaults to AllColors; unlike ChannelColorPopup, this class attaches no coercion
                // or callback to it.
                return (ChannelColorModes)GetValue(ChannelColorModesProperty);
            }

            set
            {
                SetValue(ChannelColorModesProperty, value);
            }
        }

        /// <summary>
        /// Handles events indicating that data has been
        /// transferred from one depenency property to another
        /// (typically to or from a view).
        /// </summary>
        /// <remarks>Only for events coming from the channel buttons control is handled.</remarks>
        /// <param name="sender">the instance to which the dependency
        /// property belongs.</param>
        /// <param name="e">The <see cref="System.Windows.Data.DataTransferEventArgs"/> instance containing the event data.</param>
        private void OnTargetUpdated(object sender, System.Windows.Data.DataTransferEventArgs e)
        {
            // The handler receives target updates from any binding that reports them, so it reacts
            // only when the sender is panel and the changed property is Tag.
            // ItemsControl.TagProperty is the inherited FrameworkElement.TagProperty, so the
            // comparison matches any Tag update on panel.
            if (sender == this.panel && e.Property == ItemsControl.TagProperty)
            {
                // A Tag that is null or not a bool counts as false and gives large buttons; only a
                // boxed true selects the small ones.
                bool smallButtons = this.panel.Tag is bool && (bool)this.panel.Tag;

                string dataTemplateKey = smallButtons ?
                    "smallChannelButtons" :
                    "largeChannelButtons";

                // FindResource searches upward from panel and throws if the key is missing, so
                // both template keys must be reachable from panel.
                var dataTemplate = (DataTemplate)this.panel.FindResource(
                    dataTemplateKey);

                // Replacing ItemTemplate makes the panel show its existing items again with the
                // new template.
                this.panel.ItemTemplate = dataTemplate;
            }
        }
    }
}
