/*
 * Draws a focus gauge on a canvas: a border, a filled bar from the left edge whose width is
 * proportional to the current value, and a thicker vertical line at the maximum value. Data comes
 * from an ApoTomeFocusBarViewModel taken from the DataContext, and each FocusBarDataChanged event
 * triggers a full redraw. A left click on the canvas calls the view model's Reset. Brushes are
 * looked up from resources when the data context is set; only the bar brush has a fixed fallback
 * color.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;

using Zenlelio.Micro.Acquisition.Wizards;
using Zenlelio.Micro.CoreControls;

namespace Zenlelio.Micro.Acquisition.Controls
{
    /// <summary>
    /// Interaction logic for ApoTomeFocusBarControl.xaml
    /// </summary>
    public partial class ApoTomeFocusBarControl : ExtendedUserControl
    {
        /// <summary>
        /// The view model instance.
        /// </summary>
        private ApoTomeFocusBarViewModel focusBarViewModel;

        /// <summary>
        /// The brush which is used to paint the marker.
        /// </summary>
        private SolidColorBrush barBrush;

        /// <summary>
        /// The brush which is used to paint the marker of the maximum value.
        /// </summary>
        private SolidColorBrush maximumBrush;

        /// <summary>
        /// The brush which is used to paint the border.
        /// </summary>
        private SolidColorBrush borderBrush;

        /// <summary>
        /// Initializes a new instance of the ApoTomeFocusBarControl class.
        /// </summary>
        public ApoTomeFocusBarControl()
        {
            this.InitializeComponent();
            // Subscribing to data context changes lets the control attach to each new view model
            // and drop the old one.
            DataContextChanged += OnDataContextChanged;
        }

        /// <summary>
        /// Destructor.
        /// </summary>
        ~ApoTomeFocusBarControl()
        {
            if (this.focusBarViewModel != null)
            {
                this.focusBarViewModel.FocusBarDataChanged -= FocusBarViewModel_FocusBarDataChanged;
            }
        }

        /// <summary>
        /// Initializes the control when its being loaded.
        /// </summary>
        /// <param name="e">Event.</param>
        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);
            // Render returns at once while any brush is unset or the canvas has no usable size.
            this.Render();
        }

        /// <summary>
        /// Gets called when the data context for the control changed.
        /// </summary>
        /// <param name="sender">Event sender.</param>
        /// <param name="e">Event argument.</param>
        private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (this.focusBarViewModel != null)
            {
                // Detaching from the previous view model keeps it from triggering redraws after it
                // has been replaced.
                this.focusBarViewModel.FocusBarDataChanged -= this.FocusBarViewModel_FocusBarDataChanged;
            }

            // Any other data context type leaves the field null, and Render then draws only the
            // border.
            this.focusBarViewModel = this.DataContext as ApoTomeFocusBarViewModel;
            if (this.focusBarViewModel != null)
            {
                this.focusBarViewModel.FocusBarDataChanged += this.FocusBarViewModel_FocusBarDataChanged;
            }

            // The lookup repeats only while a brush is missing, so later data context changes
            // reuse the brushes already found.
            if (this.barBrush == null || this.maximumBrush == null || this.borderBrush == null)
            {
                this.barBrush = this.TryFindResource("barBrush") as SolidColorBrush;
                if (this.barBrush == null)
                {
                    // Only the bar brush gets a fallback; a missing maximum or border brush still
                    // stops Render from drawing.
                    this.barBrush = new SolidColorBrush(Color.FromRgb(116, 142, 203));
                }

                this.maximumBrush = this.TryFindResource("maximumBrush") as SolidColorBrush;
                this.borderBrush = this.TryFindResource("borderBrush") as SolidColorBrush;
            }
        }

        /// <summary>
        /// Gets called with every focus bar data change to update UI.
        /// </summary>
        /// <param name="sender">Event sender.</param>
        /// <param name="e">Event argument.</param>
        private void FocusBarViewModel_FocusBarDataChanged(object sender, EventArgs e)
        {
            this.Render();
        }

        /// <summary>
        /// Gets called when the user presses on the control.
        /// </summary>
        /// <param name="sender">Event sender.</param>
        /// <param name="e">Event argument.</param>
        private void Canvas_LeftMouseButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Clicks that arrive before a view model is attached are ignored.
            if (this.focusBarViewModel == null || this.canvas == null)
            {
                return;
            }

            this.focusBarViewModel.Reset();
        }

        /// <summary>
        /// Render the control.
        /// </summary>
        private void Render()
        {
            if (this.canvas == null || this.barBrush == null || this.borderBrush == null || this.maximumBrush == null)
            {
                return;
            }

            double borderThickness = 1;
            double canvasWidth = this.canvas.ActualWidth - 2 * borderThickness;
            double canvasHeight = this.canvas.ActualHeight - (2 * borderThickness);

            double xCoordOffset = borderThickness;
            double yCoordOffset = borderThickness;

            // A canvas under 3 units in either direction leaves no inner area, so nothing is drawn
            // and the old shapes remain.
            if (canvasHeight < 1 || canvasWidth < 1)
            {
                return;
            }

            // Every redraw rebuilds all shapes, so earlier children never accumulate.
            this.canvas.Children.Clear();

            // 1. Draw the surrounding rectangle.
            Rectangle rect = new Rectangle();
            rect.Width = this.canvas.ActualWidth;
            rect.Height = this.canvas.ActualHeight;
            Canvas.SetTop(rect, 0);
            Canvas.SetLeft(rect, 0);
            rect.Stroke = this.borderBrush;
            rect.StrokeThickness = borderThickness;
            rect.Fill = Brushes.Transparent;
            this.canvas.Children.Add(rect);

            // These -1 defaults make the check below stop after the border when no view model is
            // attached.
            double drawRange = -1.0;
            double current = -1.0;
            double maximum = -1.0;

            if (this.focusBarViewModel != null)
            {
                drawRange = this.focusBarViewModel.Range;
                current = this.focusBarViewModel.Current;
                maximum = this.focusBarViewModel.Maximum;
            }

            // Any of the three values at 0 or below stops after the border; this also keeps the
            // division below from using a zero range.
            if ((maximum <= 0.0) || (current <= 0.0) || (drawRange <= 0.0))
            {
                return;
            }

            // Example: inner width 300 and range 100 give a factor of 3. Current 40 then draws a
            // bar 120 wide, and maximum 70 puts the line at 210, both shifted right by the 1-unit
            // border.
            double scaleFactor = canvasWidth / drawRange;

            Rectangle marker = new Rectangle();
            marker.Width = (scaleFactor * current);
            marker.Height = canvasHeight;
            Canvas.SetLeft(marker, xCoordOffset);
            Canvas.SetTop(marker, yCoordOffset);
            // The bar is added before the maximum line, so the line is painted over it and stays
            // visible.
            marker.Stroke = this.barBrush;
            marker.Fill = this.barBrush;
            this.canvas.Children.Add(marker);

            // Draw the maximum value line.
            Line maximumLine = new Line();
            maximumLine.Stroke = this.maximumBrush;
            maximumLine.StrokeThickness = 2.0;
            // The line's coordinates are relative to its own canvas position, which SetLeft and
            // SetTop below move inside the border.
            maximumLine.X1 = scaleFactor * maximum;
            maximumLine.Y1 = 0;
            maximumLine.X2 = scaleFactor * maximum;
            maximumLine.Y2 = canvasHeight;
            Canvas.SetLeft(maximumLine, xCoordOffset);
            Canvas.SetTop(maximumLine, yCoordOffset);
            this.canvas.Children.Add(maximumLine);
        }
    }
}
