/*
 * Draws a horizontal alignment gauge on a canvas: a border, a vertical center line, and a filled
 * marker that grows right of center for positive values and left for negative ones. The control
 * takes its data from an ApoTomeAlignmentBarViewModel found in the DataContext. It subscribes to
 * that view model's AlignmentBarDataChanged event and redraws everything from scratch on each
 * event. Brushes come from resources looked up when the data context is set, so nothing is drawn
 * before that lookup has found them.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;

using Zenlelio.Micro.Acquisition.Wizards;
using Zenlelio.Micro.CoreControls;

namespace Zenlelio.Micro.Acquisition.Controls
{
    /// <summary>
    /// Interaction logic for ApoTomeAlignmentBarControl.xaml
    /// </summary>
    public partial class ApoTomeAlignmentBarControl : ExtendedUserControl
    {
        /// <summary>
        /// View model instance.
        /// </summary>
        private ApoTomeAlignmentBarViewModel alignmentBarViewModel;

        /// <summary>
        /// The brush which is used to paint the marker.
        /// </summary>
        private SolidColorBrush barBrush;

        /// <summary>
        /// The brush which is used to paint the border and the center line.
        /// </summary>
        private SolidColorBrush borderBrush;

        /// <summary>
        /// Initializes a new instance of the ApoTomeAlignmentBarControl class.
        /// </summary>
        public ApoTomeAlignmentBarControl()
        {
            this.InitializeComponent();
            // Subscribing here lets the control pick up the view model whenever it is assigned or
            // replaced after construction.
            DataContextChanged += OnDataContextChanged;
            SizeChanged += (s, e) => this.Render();
            this.Loaded += this.OnLoaded;
            this.Unloaded += this.OnUnloaded;
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            if (this.alignmentBarViewModel != null)
            {
                this.alignmentBarViewModel.AlignmentBarDataChanged -= this.AlignmentBarViewModel_AlignmentBarDataChanged;
                this.alignmentBarViewModel.AlignmentBarDataChanged += this.AlignmentBarViewModel_AlignmentBarDataChanged;
            }
            this.Render();
        }

        private void OnUnloaded(object sender, RoutedEventArgs e)
        {
            if (this.alignmentBarViewModel != null)
            {
                this.alignmentBarViewModel.AlignmentBarDataChanged -= this.AlignmentBarViewModel_AlignmentBarDataChanged;
            }
        }

        /// <summary>
        /// Destructor.
        /// </summary>
        ~ApoTomeAlignmentBarControl()
        {
            if (this.alignmentBarViewModel != null)
            {
                this.alignmentBarViewModel.AlignmentBarDataChanged -= AlignmentBarViewModel_AlignmentBarDataChanged;
            }
        }

        /// <summary>
        /// Render the content after GUI was initialized.
        /// </summary>
        /// <param name="e">Event.</param>
        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);
            // Render returns without drawing if the brushes have not been looked up yet or the
            // canvas has no usable size.
            this.Render();
        }

        /// <summary>
        /// Gets called when the data context for the control changed.
        /// </summary>
        /// <param name="sender">Event sender.</param>
        /// <param name="e">Event arguments.</param>
        private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (this.alignmentBarViewModel != null)
            {
                // Unhooking the old view model first keeps a replaced view model from triggering
                // redraws of this control.
                this.alignmentBarViewModel.AlignmentBarDataChanged -= this.AlignmentBarViewModel_AlignmentBarDataChanged;
            }

            // A data context of any other type leaves the field null, and Render then draws the
            // marker as if the value were 0.
            this.alignmentBarViewModel = this.DataContext as ApoTomeAlignmentBarViewModel;
            if (this.alignmentBarViewModel != null)
            {
                this.alignmentBarViewModel.AlignmentBarDataChanged += this.AlignmentBarViewModel_AlignmentBarDataChanged;
            }

            // Resources are looked up only while a brush is still missing. TryFindResource yields
            // null for an unknown key, and with no fallback here a missing brush keeps Render from
            // drawing at all.
            if (this.barBrush == null || this.borderBrush == null)
            {
                this.barBrush = this.TryFindResource("barBrush") as SolidColorBrush;
                this.borderBrush = this.TryFindResource("borderBrush") as SolidColorBrush;
            }

            this.Render();
        }

        /// <summary>
        /// Gets called with every alignment bar data change to update UI.
        /// </summary>
        /// <param name="sender">Event sender.</param>
        /// <param name="e">Event arguments.</param>
        private void AlignmentBarViewModel_AlignmentBarDataChanged(object sender, EventArgs e)
        {
            this.Render();
        }

        /// <summary>
        /// Renders the control.
        /// </summary>
        private void Render()
        {
            // Also guards against running before the canvas from the markup exists.
            if (this.canvas == null || this.barBrush == null || this.borderBrush == null)
            {
                return;
            }

            double borderThickness = 1.0;
            // Example: an ActualWidth of 202 leaves an inner width of 200 after the 1-unit border
            // on each side.
            double canvasWidth = this.canvas.ActualWidth - (2.0 * borderThickness);
            double canvasHeight = this.canvas.ActualHeight - (2.0 * borderThickness);

            double xCoordOffset = borderThickness;
            double yCoordOffset = borderThickness;

            // A canvas under 3 units in either direction has no inner area, so nothing is drawn
            // and the previous shapes are left in place.
            if (canvasHeight < 1 || canvasWidth < 1)
            {
                return;
            }

            // Each redraw rebuilds every shape, so children from an earlier call never pile up.
            this.canvas.Children.Clear();

            // 1. Draw the surrounding rectangle.
            Rectangle rect = new Rectangle();
            rect.Width  = this.canvas.ActualWidth;
            rect.Height = this.canvas.ActualHeight;
            Canvas.SetTop(rect, 0.0);
            Canvas.SetLeft(rect, 0.0);
            rect.Stroke = this.borderBrush;
            rect.StrokeThickness = borderThickness;
            rect.Fill = Brushes.Transparent;
            this.canvas.Children.Add(rect);

            // Half the inner width is the room on one side of center; an inner width of 200 gives
            // 100.
            double widthPerUnit = (canvasWidth / 2.0);

            // 2. Draw the center line.
            Line centerLine = new Line();
            centerLine.X1 = widthPerUnit + xCoordOffset;
            centerLine.Y1 = 0 + yCoordOffset;
            centerLine.X2 = widthPerUnit + xCoordOffset;
            centerLine.Y2 = canvasHeight + yCoordOffset;
            centerLine.Stroke = this.borderBrush;
            centerLine.StrokeThickness = borderThickness;
            this.canvas.Children.Add(centerLine);

            double scaledCurrent = 0.0;

            if (this.alignmentBarViewModel != null)
            {
                // Without a view model the value stays 0, which gives a zero-width marker.
                scaledCurrent = this.alignmentBarViewModel.Current;
            }

            // 3. Draw the current marker.
            double tempPercentage, barWidth, xPosScaledBar;

            if (scaledCurrent >= 0)
            {
                // The width approaches but never reaches half the bar: 1 - 0.5^v is 0.5 for v = 1
                // and 0.75 for v = 2. With widthPerUnit 100 the marker is then 50 or 75 wide,
                // starting at x = 100.
                tempPercentage = (1 - Math.Pow(0.5, scaledCurrent));
                barWidth = tempPercentage * widthPerUnit;
                xPosScaledBar = widthPerUnit;
            }
            else
            {
                tempPercentage = (1 - Math.Pow(0.5, Math.Abs(scaledCurrent)));
                barWidth = tempPercentage * widthPerUnit;
                // Negative values mirror the positive case: v = -2 gives a width of 75 and a left
                // edge of 100 - 75 = 25, so the marker ends at center.
                xPosScaledBar = widthPerUnit - barWidth;
            }

            Rectangle marker = new Rectangle();
            marker.Width = barWidth;
            marker.Height = canvasHeight;
            Canvas.SetLeft(marker, xPosScaledBar + xCoordOffset);
            Canvas.SetTop(marker, borderThickness);
            marker.Stroke = this.barBrush;
            marker.Fill = this.barBrush;
            this.canvas.Children.Add(marker);

            // Draw the center line once more, on top of the marker.
            Line centerLine2 = new Line();
            // A Canvas paints later children over earlier ones, so only a line added after the
            // marker stays visible across the filled area.
            centerLine2.X1 = widthPerUnit + xCoordOffset;
            centerLine2.Y1 = 0 + yCoordOffset;
            centerLine2.X2 = widthPerUnit + xCoordOffset;
            centerLine2.Y2 = canvasHeight + yCoordOffset;
            centerLine2.Stroke = this.borderBrush;
            centerLine2.StrokeThickness = borderThickness;
            this.canvas.Children.Add(centerLine2);
        }
    }
}
