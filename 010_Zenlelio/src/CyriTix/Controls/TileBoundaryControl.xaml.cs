/*
 * Draws an outline and a text label for every image sub-block that overlaps the viewport. The
 * colour is picked from the brightness of a sample of the first sub-block's pixels. OnRender holds
 * all the logic, and the four dependency properties all carry AffectsRender, so changing
 * ImageAccessor, Zoom, Viewport or IsRenderEnabled schedules a redraw. Pen widths and font sizes
 * are divided by Zoom, so outlines and labels get smaller in drawing units as the zoom rises.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace CyriTix.Controls
{
    /// <summary>
    /// Interaction logic for TileBoundaryControl.xaml
    /// </summary>
    public partial class TileBoundaryControl : UserControl
    {
        /// <summary>
        /// DependencyProperty as the backing store for the ImageAccessor member. 
        /// This enables animation, styling, binding, etc. 
        /// </summary>
        public static readonly DependencyProperty ImageAccessorProperty =
            DependencyProperty.Register("ImageAccessor", typeof(ImageAccessor), typeof(TileBoundaryControl),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender));

        /// <summary>
        /// DependencyProperty as the backing store for the Zoom member. 
        /// This enables animation, styling, binding, etc. 
        /// </summary>
        public static readonly DependencyProperty ZoomProperty =
            DependencyProperty.Register("Zoom", typeof(double), typeof(TileBoundaryControl),
            new FrameworkPropertyMetadata(1d, FrameworkPropertyMetadataOptions.AffectsRender));

        /// <summary>
        /// DependencyProperty as the backing store for the Viewport member.
        /// This enables animation, styling, binding, etc.
        /// </summary>
        public static readonly DependencyProperty ViewportProperty =
            DependencyProperty.Register("Viewport", typeof(Rect), typeof(TileBoundaryControl),
            new FrameworkPropertyMetadata(default(Rect), FrameworkPropertyMetadataOptions.AffectsRender));

        /// <summary>
        /// DependencyProperty as the backing store for the IsRenderEnabled property.
        /// This enables animation, styling, binding, etc.
        /// </summary>
        public static readonly DependencyProperty IsRenderEnabledProperty =
            DependencyProperty.Register("IsRenderEnabled", typeof(bool), typeof(TileBoundaryControl),
            new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.AffectsRender));

        /// <summary>
        /// Initializes a new instance of the <see cref="TileBoundaryControl"/> class.
        /// </summary>
        public TileBoundaryControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Gets or sets the zoom ratio of this control.
        /// </summary>
        public double Zoom
        {
            get { return (double)GetValue(ZoomProperty); }
            set { SetValue(ZoomProperty, value); }
        }

        /// <summary>
        /// Gets or sets the Viewport of this control in
        /// the DeviceIndependent Size.
        /// </summary>
        public Rect Viewport
        {
            get { return (Rect)GetValue(ViewportProperty); }
            set { SetValue(ViewportProperty, value); }
        }

        /// <summary>
        /// Gets or sets the imageaccessor.
        /// </summary>
        public ImageAccessor ImageAccessor
        {
            get { return (ImageAccessor)GetValue(ImageAccessorProperty); }
            set { SetValue(ImageAccessorProperty, value); }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the tile boundary control is rendering
        /// or not. This property is used to control (e. g. in an ref=TabControl) when the
        /// tile boundary control is visible, so it does not spend the ressources
        /// if it is not visible.
        /// </summary>
        public bool IsRenderEnabled
        {
            get { return (bool)GetValue(IsRenderEnabledProperty); }
            set { SetValue(IsRenderEnabledProperty, value); }
        }

        /// <summary>
        /// Called when [render].
        /// </summary>
        /// <param name="drawingContext">The drawing context.</param>
        protected override void OnRender(DrawingContext drawingContext)
        {
            // Both defaults (false and null) make this return early, so the control draws nothing
            // until a host enables it and supplies an accessor.
            if (!IsRenderEnabled || (ImageAccessor == null))
            {
                return;
            }

            // Clamps a zero or negative Zoom to the smallest positive double so the divisions by
            // effectiveZoom below never divide by zero.
            double effectiveZoom = Math.Max(Zoom, double.Epsilon);

            // Requests sub-blocks for the accessor's whole bounds at this zoom, not just the
            // viewport; the viewport filter is applied to each block inside the loop.
            ImageSubBlockCollection subBlocks = ImageAccessor.GetSubBlocksCoveringBounds(ImageAccessor.Bounds, effectiveZoom, null);
            if (subBlocks.Count == 0)
            {
                return;
            }
            // Samples at most a 10x10 corner of the first sub-block as 8-bit gray to judge the
            // image brightness; cloning the bounds leaves the sub-block's own bounds unchanged
            // while the copy is shrunk.
            ImageSubBlock sb = subBlocks[0];
            SubsetBounds bounds = sb.Bounds.Clone();
            bounds.SizeX = Math.Min(bounds.SizeX, 10);
            bounds.SizeY = Math.Min(bounds.SizeY, 10);
            byte[] mini = new byte[100];
            sb.CopyPixelsToArray(bounds, Int32Rect.Empty, mini, bounds.SizeX, 0, PixelType.Gray8,
                new Int32Rect(0, 0, bounds.SizeX, bounds.SizeY), Int32Rect.Empty, null, BoundsOrigin.LowerLeft);
            // Averages the sampled buffer bytes; a mean above 150 counts as bright and gets blue
            // outlines and text, otherwise lawn green, e.g. a mean of 200 gives blue.
            float meanValue = 0;
            int sampleCount = bounds.SizeX * bounds.SizeY;
            for (int i = 0; i < sampleCount; i++)
            {
                meanValue += mini[i];
            }
            meanValue /= sampleCount;
            Brush textColor = (meanValue > 150) ? Brushes.Blue : Brushes.LawnGreen;


            // Pen width is 1/Zoom drawing units, e.g. 0.25 at Zoom 4, so outlines thin out as the
            // zoom rises.
            Pen backgroundPen = new Pen(textColor, 1 / effectiveZoom);
            Typeface f = new Typeface(new FontFamily("Calibri"), FontStyles.Normal, FontWeights.Normal, FontStretches.Normal);
            // Starts at an extreme point that a real label position is not expected to match, so
            // the first label is drawn.
            Point lastVisibleFormattedTextPosition = new Point(int.MinValue, int.MinValue);
            // These offsets shift every rectangle so the accessor's start corner lands on the
            // control's origin, e.g. StartX 1000 moves a block at X 1200 to 200.
            int xOffset = -ImageAccessor.Bounds.StartX;
            int yOffset = -ImageAccessor.Bounds.StartY;

            foreach (ImageSubBlock sub in subBlocks)
            {
                Rect rm = new Rect(sub.Bounds.StartX, sub.Bounds.StartY,
                                   sub.Bounds.SizeX, sub.Bounds.SizeY);

                // The viewport test uses the unshifted sub-block coordinates, so Viewport must be
                // given in that same space; the shift is applied only afterwards, for drawing.
                if (rm.IntersectsWith(Viewport))
                {
                    rm.Offset(xOffset, yOffset);
                    #region Draw
                    drawingContext.DrawRectangle(null, backgroundPen, rm);
                    // The label shows the block's start X,Y, its StartM value and the inverse of
                    // Scale, e.g. Scale 0.25 prints Scale=1/4.00.
                    string dmg = string.Format("{0},{1} M={2} Scale=1/{3:F2}", sub.Bounds.StartX,
                                                sub.Bounds.StartY, sub.Bounds.StartM, 1d/sub.Scale);

                    {
                        double focusPosition = sub.Metadata.FocusPosition;
                        // The focus line is appended only when FocusPosition is a number; NaN
                        // leaves it out.
                        if (!double.IsNaN(focusPosition))
                        {
                            dmg += string.Format("\nZ={0:F2} µm", focusPosition);
                        }
                    }

                    const double smallestFontIn12Pixel = 12;
                    // Font size is 12/Zoom, e.g. 24 at Zoom 0.5, capped at 10000 so very small
                    // zooms still give a bounded size.
                    double fontSize = Math.Min(10000, smallestFontIn12Pixel/effectiveZoom);
                    var formattedText = new FormattedText(dmg, CultureInfo.CurrentUICulture, FlowDirection.LeftToRight, 
                                                          f, fontSize, textColor);
                    var locationOfText = new Point(rm.Left + 5, rm.Top + 2);
                    // Skips a label whose position equals the last drawn one, so blocks stacked at
                    // the same place, such as ones differing only in StartM, don't overprint; only
                    // the immediately preceding label is compared, and the outline is still drawn.
                    if (!locationOfText.Equals(lastVisibleFormattedTextPosition))
                    {
                        lastVisibleFormattedTextPosition = locationOfText;
                        drawingContext.DrawText(formattedText, locationOfText);
                    }
                    #endregion
                }
            }
        }
    }
}
