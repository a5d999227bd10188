/*
 * Thumbnail tab control with an image, header text and close button, laid out in one of three
 * preview modes. Changing ThumbnailPreviewMode moves the image and the button grid between grid
 * rows and sets sizes and margins, then refits the header; changing Header refits it as well.
 * UpdateHeader measures the text and, when MaxWidth is a number and the header has more than 13
 * characters, shortens it with an ellipsis in the middle until it fits the width left for it.
 * OnCloseDocument raises the Close routed event, and UseCloseButton only stores a flag that
 * defaults to true.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Controls.Primitives;

namespace Zenlelio.Micro.Controls
{
    /// <summary>
    /// Interaction logic for ThumbnailControl.xaml
    /// </summary>
    public partial class ThumbnailControl : ContentControl
    {
        /// <summary>
        /// Represents the Close routed event
        /// </summary>
        public static readonly RoutedEvent CloseEvent;

        
        /// <summary>
        /// Direct routing means Close is raised only on this control and does not bubble to its
        /// parents, so handlers must be attached to the control itself.
        /// </summary>
        static ThumbnailControl()
        {
            // init CloseEvent
            ThumbnailControl.CloseEvent = EventManager.RegisterRoutedEvent("Close",
                RoutingStrategy.Direct, typeof(RoutedEventHandler), typeof(ThumbnailControl));
        }
        
        /// <summary>
        /// Initializes a new instance of the ThumbnailControl class
        /// </summary>
        public ThumbnailControl()
        {
            InitializeComponent();
            
        }

        
        /// <summary>
        /// Event that is fired when the close button is used
        /// </summary>
        public event RoutedEventHandler Close
        {
            // The accessors go through AddHandler and RemoveHandler so Close is a real routed
            // event and can be attached in XAML.
            add { AddHandler(CloseEvent, value); }
            remove { RemoveHandler(CloseEvent, value); }
        }

        #region dependency properties

        /// <summary>
        /// This is the thumbnail
        /// </summary>
        public ImageSource Thumbnail
        {
            get { return (ImageSource)GetValue(ThumbnailProperty); }
            set { SetValue(ThumbnailProperty, value); }
        }
        /// <summary>
        /// Identifies the Thumbnail dependency property.
        /// </summary>
        public static readonly DependencyProperty ThumbnailProperty =
            DependencyProperty.Register("Thumbnail",
            typeof(ImageSource),
            typeof(ThumbnailControl),
            new UIPropertyMetadata(null));

        /// <summary>
        /// This is the thumbnail preview mode
        /// </summary>
        public ThumbnailPreviewMode ThumbnailPreviewMode
        {
            get { return (ThumbnailPreviewMode)GetValue(ThumbnailPreviewModeProperty); }
            set { SetValue(ThumbnailPreviewModeProperty, value); }
        }
        /// <summary>
        /// Identifies the ThumbnailPreviewMode dependency property.
        /// </summary>
        public static readonly DependencyProperty ThumbnailPreviewModeProperty =
            DependencyProperty.Register("ThumbnailPreviewMode",
            typeof(ThumbnailPreviewMode),
            typeof(ThumbnailControl),
            new UIPropertyMetadata(ThumbnailPreviewMode.Non, ThumbnailPreviewModeChanged));
        /// <summary>
        /// WPF calls this only when the value changes, so it does not run for the default Non until
        /// the mode is set to something else.
        /// </summary>
        private static void ThumbnailPreviewModeChanged(DependencyObject d,
            DependencyPropertyChangedEventArgs e)
        {
            ThumbnailControl control = d as ThumbnailControl;
            if (control == null)
            {
                return;
            }

            // Non hides the image with Hidden, which still reserves its space, and leaves Height
            // at whatever an earlier mode set.
            if (control.ThumbnailPreviewMode == ThumbnailPreviewMode.Non)
            {
                control.thumbnailImage.Visibility = Visibility.Hidden;
                control.thumbnailImage.Margin = new Thickness(0, 0, 0, 0);
                Grid.SetRow(control.thumbnailImage, 1);
                Grid.SetColumnSpan(control.thumbnailImage, 1);
                Grid.SetRow(control.buttonGrid, 1);
                control.buttonGrid.VerticalAlignment = VerticalAlignment.Center;
                control.closeButton.Margin = new Thickness(3, 0, 0, 0);
            }
            else if (control.ThumbnailPreviewMode == ThumbnailPreviewMode.Small)
            {
                control.thumbnailImage.Visibility = Visibility.Visible;
                control.thumbnailImage.Margin = new Thickness(-3, 0, 8, 0);
                control.thumbnailImage.Height = 30;
                Grid.SetRow(control.thumbnailImage, 1);
                Grid.SetColumnSpan(control.thumbnailImage, 1);
                Grid.SetRow(control.buttonGrid, 1);
                control.buttonGrid.VerticalAlignment = VerticalAlignment.Top;
                control.closeButton.Margin = new Thickness(3, 0, 0, 0);
            }
            else if (control.ThumbnailPreviewMode == ThumbnailPreviewMode.Large)
            {
                control.thumbnailImage.Visibility = Visibility.Visible;
                control.thumbnailImage.Margin = new Thickness(-3, 0, 0, 0);
                control.thumbnailImage.Height = 60;
                // Large puts the image across both columns of row 0 and moves the button grid to
                // row 0 as well, with the close button shifted 18 left and 3 down.
                Grid.SetRow(control.thumbnailImage, 0);
                Grid.SetColumnSpan(control.thumbnailImage, 2);
                Grid.SetRow(control.buttonGrid, 0);
                control.buttonGrid.VerticalAlignment = VerticalAlignment.Top;
                control.closeButton.Margin = new Thickness(-18, 3, 0, 0);
            }
            // The width available to the header depends on the mode, so the header is refitted
            // after every layout change.
            control.UpdateHeader();
        }

        /// <summary>
        /// If close button visible
        /// </summary>
        public bool UseCloseButton
        {
            get { return (bool)GetValue(UseCloseButtonProperty); }
            set { SetValue(UseCloseButtonProperty, value); }
        }

        /// <summary>
        /// The property controls the the visibility of the close button.
        /// </summary>
        public static readonly DependencyProperty UseCloseButtonProperty =
            DependencyProperty.Register("UseCloseButton",
            typeof(Boolean),
            typeof(ThumbnailControl),
            new UIPropertyMetadata(true));




        /// <summary>
        /// This is the Header
        /// </summary>
        public string Header
        {
            get { return (string)GetValue(HeaderProperty); }
            set { SetValue(HeaderProperty, value); }
        }
        /// <summary>
        /// Identifies the Header dependency property.
        /// </summary>
        public static readonly DependencyProperty HeaderProperty =
            DependencyProperty.Register("Header",
            typeof(string),
            typeof(ThumbnailControl),
            new UIPropertyMetadata(HeaderChanged));
        private static void HeaderChanged(DependencyObject d,
            DependencyPropertyChangedEventArgs e)
        {
            ThumbnailControl control = d as ThumbnailControl;
            if (control == null)
            {
                return;
            }
            control.UpdateHeader();
        }
        private void UpdateHeader()
        {
            // Hidden rather than Collapsed, so an empty header keeps its slot in the layout.
            if (string.IsNullOrEmpty(Header))
            {
                headerText.Visibility = Visibility.Hidden;
            }
            else
            {
                headerText.Visibility = Visibility.Visible;
            }
            // The full header is restored first, so every fit starts from the whole text rather
            // than an earlier shortened one.
            headerText.Text = Header;
            string text = headerText.Text;
            // Fitting needs a text and a MaxWidth that is a number; otherwise the full header is
            // shown as is.
            if (string.IsNullOrEmpty(text) || double.IsNaN(MaxWidth))
            {
                return;
            }
            int charNum = text.Length;
            // The shortest form kept is 3 leading characters, "..." and 7 trailing ones, so
            // headers of 13 characters or fewer are never shortened.
            if (charNum <= 13)
            {
                return;
            }

            // Measuring with unlimited space gives each element its natural desired width.
            Size size = new Size(double.PositiveInfinity, double.PositiveInfinity);
            headerText.Measure(size);
            thumbnailImage.Measure(size);
            closeButton.Measure(size);
            
            double thumbnailWidth = thumbnailImage.DesiredSize.Width;
            double closeButtonWidth = closeButton.DesiredSize.Width;
            double allowedTextWidth = MaxWidth;
            // Non subtracts the close button's left margin and width, Small also subtracts the
            // image's width and right margin, and Large subtracts nothing. Example: MaxWidth 200,
            // Small, image width 40, right margin 8, button margin 3, button width 16 leaves 200 -
            // 40 - 8 - 3 - 16 = 133.
            if (ThumbnailPreviewMode == Controls.ThumbnailPreviewMode.Non)
            {
                allowedTextWidth = allowedTextWidth - closeButton.Margin.Left - closeButtonWidth;
            }
            else if (ThumbnailPreviewMode == Controls.ThumbnailPreviewMode.Small)
            {
                allowedTextWidth = allowedTextWidth - thumbnailWidth - thumbnailImage.Margin.Right
                    - closeButton.Margin.Left - closeButtonWidth;
            }
            if (headerText.DesiredSize.Width > allowedTextWidth)
            {
                // i is decremented inside the Substring call. For a 20-character header the tries
                // keep 10, 9, and so on down to 3 leading characters plus the last 7; if none
                // fits, the 13-character form from the last try stays.
                for (int i = charNum - 10; i >= 3; )
                {
                    string str = text.Substring(0, i--) + "..."
                        + text.Substring(charNum - 7);
                    headerText.Text = str;
                    headerText.Measure(size);
                    if (headerText.DesiredSize.Width <= allowedTextWidth)
                    {
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// The event source is this control, so handlers can tell which thumbnail asked to close.
        /// </summary>
        private void OnCloseDocument(object sender, RoutedEventArgs e)
        {
            this.RaiseEvent(new RoutedEventArgs(ThumbnailControl.CloseEvent, this));
        }
        #endregion
    }
}
