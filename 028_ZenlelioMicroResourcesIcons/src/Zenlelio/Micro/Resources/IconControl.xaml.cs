namespace Zenlelio.Micro.Resources
{
    using System.Windows;
    using System.Windows.Controls;

    /// <summary>
    /// Common and reusable control implementation for Icon(Path) or Image(Raster)
    /// </summary>
    public partial class IconControl : ContentControl
    {
        /// <summary>
        /// Dependency property registration for 'IsHighlight'.
        /// </summary>
        public static readonly DependencyProperty IsHighlightProperty =
            DependencyProperty.RegisterAttached("IsHighlight", typeof(bool), typeof(IconControl), new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.Inherits));

        /// <summary>
        /// Method to create an instance of IconControl.
        /// </summary>
        public IconControl()
        {
            // Loads the shape defined in the matching XAML, so the content template exists before
            // any property is read.
            this.InitializeComponent();
        }

        /// <summary>
        /// Gets or sets a bool indicating whether the content shall be visualized as highlighted.
        /// </summary>
        public bool IsHighlight
        {
            // The value can come from an ancestor, because the property is registered with the
            // Inherits option.
            get { return (bool)this.GetValue(IsHighlightProperty); }
            // Setting it here also reaches every child element that does not set its own value.
            set { this.SetValue(IsHighlightProperty, value); }
        }

        /// <summary>
        /// Sets a bool value indicating whether content shall be visualized as highlighted by using attached property.
        /// </summary>
        /// <param name="element">Identification of an element.</param>
        /// <param name="value">Set to 'true' if content shall be visualized as highlighted.</param>
        public static void SetIsHighlight(UIElement element, bool value)
        {
            // Lets any element, not only an IconControl, start or override the inherited highlight
            // flag for its subtree.
            element.SetValue(IconControl.IsHighlightProperty, value);
        }

        /// <summary>
        /// Gets a bool value indicating whether content shall be visualized as highlighted by using attached property.
        /// </summary>
        /// <param name="element">Identification of an element.</param>
        /// <returns>True if content shall be visualized as highlighted.</returns>
        public static bool GetIsHighlight(UIElement element)
        {
            // Returns false when neither the element nor any ancestor has set the flag.
            return (bool)element.GetValue(IconControl.IsHighlightProperty);
        }
    }
}
