/*
 * Draws an axis ruler or a wireframe grid for 3D views as a single DrawingVisual hosted by a
 * FrameworkElement. The constructor stores size, origin, scale, unit and direction parameters,
 * freezes the tick brush and pen, and calls UpdateVisual. UpdateVisual replaces the one child in
 * the visual collection with the result of CreateDrawingVisuals, which calls CreateRulerVisual for
 * the ruler modes and CreateWireframeGrid for the grid. Both ask RulerHelper.SetScaleBarDistance
 * for a step size and tick multiples, then turn tick indices into pixel positions the same way.
 * VisualChildrenCount and GetVisualChild expose the collection to WPF.
 */
namespace CyriTix.Controls
{
    using System;
    using System.Globalization;
    using System.Windows.Media;
    using Zenlelio.Micro.Application;
    using Zenlelio.Micro.CoreControls;
    using Zenlelio.Micro.Graphics;
    using System.Windows;
    
    /// <summary>
    /// Ruler 3d visual
    /// </summary>
    public class Ruler3dVisualHost : FrameworkElement
    {
        /// <summary>
        /// The three ruler modes draw the same horizontal ruler and differ only in the axis name
        /// passed in. WireframeGrid draws crossing lines over the whole area.
        /// </summary>
        public enum RulerMode
        {
            RulerX,
            RulerY,
            RulerZ,
            WireframeGrid
        };

        #region Constants and Fields
        /// <summary>
        /// Tick lengths in pixels. Indices divisible by smallStep get the 15-pixel bar, those
        /// divisible by middleStep get the 6-pixel bar, and the remaining largeStep multiples get
        /// the 2-pixel bar.
        /// </summary>
        private const int SmallScaleBarHeight = 2;
        private const int MiddleScaleBarHeight = 6;
        private const int LargeScaleBarHeight = 15;
        /// <summary>
        /// Used for label text, and passed to SetScaleBarDistance together with the zoom when it
        /// chooses the tick spacing.
        /// </summary>
        private int fontSize = 11;

        /// <summary>
        /// Holds at most one DrawingVisual at a time. It stays null until UpdateVisual first passes
        /// its zero check.
        /// </summary>
        private VisualCollection visualCollection;
        
        // position of the scale start in pixel, before any scaling operations are performed.
        private Point scaleOrigin = new Point(0, 0);

        /// <summary>
        /// Drawn in place of a number at the first tick when that tick is a labelled one. An empty
        /// name lets that tick show its number instead.
        /// </summary>
        private String scaleUnitName = "pixel";

        /// <summary>
        /// Horizontal and vertical scale parameters. A zero in any of the four makes UpdateVisual
        /// draw nothing, because zoom and unitInterval divide by them.
        /// </summary>
        private double scaleUnitH = 1;
        private double scaleUnitV = 1;
        private double maxScaleH = 1;
        private double maxScaleV = 1;

        /// <summary>
        /// Pixels per scale unit, recomputed from visualWidth / maxScaleH before each horizontal
        /// pass and from visualHeight / maxScaleV before the grid's vertical pass; for example, 500
        /// / 100 = 5.
        /// </summary>
        private double zoom = 1;

        /// <summary>
        /// Tick color for the ruler lines, arrow and labels in ruler mode; frozen in the
        /// constructor.
        /// </summary>
        private Brush brush;
        private Pen pen;

        private double visualWidth = 500;

        private double visualHeight = 16;

        /// <summary>
        /// When the arrow is shown, ticks stop arrowSize pixels before the far end so they do not
        /// run under it.
        /// </summary>
        private double arrowSize = 30;
        private bool isArrowVisible = true;

        private RulerMode rulerMode;

        private string axisName;

        /// <summary>
        /// Reversed mirrors tick positions so that counting starts at the far edge.
        /// </summary>
        private ChangeDirection scaleHChangeDirection;
        private ChangeDirection scaleVChangeDirection;

        /// <summary>
        /// Tick numbers are formatted with the invariant culture, so decimals always use a point
        /// (for example 1.5), while the text itself is shaped with the current UI culture.
        /// </summary>
        private System.Globalization.CultureInfo invariantCulture = System.Globalization.CultureInfo.InvariantCulture;
        #endregion

        #region Constructors
        public Ruler3dVisualHost(RulerMode rulerMode, double visualWidth, double visualHeight, bool isArrowVisible, double arrowSize, Point scaleOrigin, double maxScaleH, double maxScaleV, double scaleUnitH, double scaleUnitV, ChangeDirection scaleHChangeDirection, ChangeDirection scaleVChangeDirection, String scaleUnitName, string axisName)
        {
            this.rulerMode = rulerMode;

            this.visualWidth = visualWidth;
            this.visualHeight = visualHeight;
            this.isArrowVisible = isArrowVisible;
            this.arrowSize = arrowSize;
            this.scaleOrigin = scaleOrigin;
            this.scaleUnitName = scaleUnitName;
            this.scaleUnitH = scaleUnitH;
            this.scaleHChangeDirection = scaleHChangeDirection;
            this.scaleVChangeDirection = scaleVChangeDirection;
            this.scaleUnitV = scaleUnitV;
            this.axisName = axisName;
            this.maxScaleH = maxScaleH;
            this.maxScaleV = maxScaleV;

            // Width and Height are set to the visual size so layout reserves exactly the drawn
            // area. The tick loops also clip against these two values.
            this.Width = visualWidth;
            this.Height = visualHeight;

            // Aliased edges keep the one-pixel tick lines sharp instead of spreading them across
            // two pixels.
            RenderOptions.SetEdgeMode(this, EdgeMode.Aliased);

            // Looks up the themed tick brush in resources and falls back to a fixed grey when none
            // is found.
            this.brush = TryFindResource("Ruler_Ticks") as SolidColorBrush;
            if (this.brush == null)
            {
                this.brush = new SolidColorBrush(Color.FromArgb(255, 173, 178, 189));
            }

            // We use a pen only width with a default setting... all colors are brush settings, so there aren't any pen property settings to make
            this.pen = new Pen(this.brush, 1);

            this.brush.Freeze();
            this.pen.Freeze();

            // Built last, so every parameter above is already stored.
            this.UpdateVisual();
        }
        #endregion

        #region Methods

        protected override int VisualChildrenCount
        {
            get
            {
                // Zero before the first successful UpdateVisual, which matches the bound check in
                // GetVisualChild.
                if (this.visualCollection != null)
                {
                    return this.visualCollection.Count;
                }

                return 0;
            }
        }

        /// <summary>
        /// Update Visual
        /// </summary>
        public void UpdateVisual()
        {
            // Returns before touching the collection, so a host with a zero parameter keeps
            // whatever it drew before, which is nothing on the first call.
            if (this.maxScaleH == 0 || this.scaleUnitH == 0 || this.maxScaleV == 0 || this.scaleUnitV == 0)
            {
                return;
            }

            if (this.visualCollection == null)
            {
                // Created lazily with this element as parent, so the visuals join its visual tree.
                this.visualCollection = new VisualCollection(this);
            }
            
            // first, clear the old visuals
            this.visualCollection.Clear();

            // now add the new visual
            this.visualCollection.Add(this.CreateDrawingVisuals(this.rulerMode));
        }

        /// <summary>
        /// Show Ruler
        /// </summary>
        /// <param name="isRulerEnabled">is Ruler Enabled</param>
        public void ShowRuler(bool isRulerEnabled)
        {
            // Relies on the collection created by UpdateVisual. Opacity 0 hides the drawing but
            // keeps it in the tree, so it can be shown again without redrawing.
            if (this.visualCollection == null)
            {
                return;
            }

            if (isRulerEnabled)
            {
                foreach (DrawingVisual visual in this.visualCollection)
                {
                    visual.Opacity = 1;
                }
            }
            else
            {
                foreach (DrawingVisual visual in this.visualCollection)
                {
                    visual.Opacity = 0;
                }
            }
        }

        /// <summary>
        /// Clear visual drawings.
        /// </summary>
        public void ClearVisualDrawings()
        {
            // Removes the drawing without touching the stored parameters, so UpdateVisual can
            // rebuild it from them.
            if (this.visualCollection != null)
            {
                this.visualCollection.Clear();
            }
        }

        protected override Visual GetVisualChild(int index)
        {
            // The bounds match VisualChildrenCount, so WPF can only request index 0, and only
            // after a drawing exists.
            if (index < 0 || index >= this.visualCollection.Count)
            {
                throw new ArgumentOutOfRangeException("index");
            }

            return this.visualCollection[index];
        }

        #endregion

        #region Private Methods

        private DrawingVisual CreateDrawingVisuals(RulerMode rulerModeIn)
        {
            // All ruler modes use scaleHChangeDirection and the horizontal parameters. An unknown
            // mode yields null.
            switch (rulerModeIn)
            {
            case RulerMode.RulerX:
            case RulerMode.RulerY:
            case RulerMode.RulerZ:
                return this.CreateRulerVisual(this.scaleHChangeDirection);
            
            case RulerMode.WireframeGrid:
                return this.CreateWireframeGrid();

            default:
                return null;
            }
        }

        private DrawingVisual CreateWireframeGrid()
        {
            // Vertical lines come from the horizontal parameters and horizontal lines from the
            // vertical ones. Each is drawn only at tick indices that are multiples of smallStep.
            var drawingVisual = new DrawingVisual();

            using (var drawingContext = drawingVisual.RenderOpen())
            {
                // Uses its own brush and pen, built from the same resource and fallback as the
                // constructor's fields.
                SolidColorBrush brush = this.TryFindResource("Ruler_Ticks") as SolidColorBrush;
                if (brush == null)
                {
                    brush = new SolidColorBrush(Color.FromArgb(255, 173, 178, 189));
                }

                Pen pen = new Pen(brush, 1);

                brush.Freeze();
                pen.Freeze();

                // These start values are passed to SetScaleBarDistance by ref, which may replace
                // them. beginValue is the scale-unit step between neighbouring ticks.
                this.zoom = this.visualWidth / this.maxScaleH;
                double beginValue = 5;
                int smallStep = 10;
                int middleStep = 5;
                int largeStep = 1;

                RulerHelper.SetScaleBarDistance(this.maxScaleH, this.maxScaleH, this.scaleUnitH, this.zoom, this.fontSize, ref beginValue, ref smallStep, ref middleStep, ref largeStep);
                
                // Worked example, assuming the helper keeps beginValue 5: width 500 and maxScaleH
                // 100 give zoom 5 and an interval of 25 pixels, and with scaleUnitH 1 the
                // unitInterval is 25.
                double interval = beginValue * this.zoom;
                // Adding 0.5 before the cast rounds to nearest only for non-negative values. The
                // cast truncates toward zero, so -2.4 becomes -1.9 and then -1.
                long position = (long)((this.scaleOrigin.X * this.scaleUnitH / beginValue) + 0.5);
                double unitInterval = interval / this.scaleUnitH;
                long startNumber = 0;
                // Last tick index over the full width; for example, 500 * 1 / 25 + 0.5 gives 20.
                // arrowEndNumber keeps this full-width count even when the arrow shortens
                // endNumber.
                long endNumber = (long)((this.visualWidth * this.scaleUnitH / interval) + 0.5);
                long arrowEndNumber = (long)((this.visualWidth * this.scaleUnitH / interval) + 0.5);
                if (this.isArrowVisible)
                {
                    // With arrowSize 30 this becomes 470 / 25 + 0.5, truncated to 19, so no line
                    // reaches into the arrow space.
                    endNumber = (long)(((this.visualWidth - this.arrowSize) * this.scaleUnitH / interval) + 0.5);
                }

                for (long i = startNumber; i <= endNumber; i++)
                {
                    // Indices are shifted by the origin so that multiples of smallStep line up
                    // with it. The C# remainder keeps the sign, so -10 % 10 is still 0 and
                    // negative offsets still get lines.
                    long scalePosNum = i - position;
                    var value = i * unitInterval;
                    if (this.scaleHChangeDirection == ChangeDirection.Descending)
                    {
                        // Reversed lines count back from the full-width end: index 0 maps to 20 *
                        // 25 = 500, and index 1 maps to 475.
                        value = (arrowEndNumber - i) * unitInterval;
                    }

                    // Positions outside the element, beyond a half-pixel tolerance, are skipped.
                    if ((value < 0) || (value > this.Width + 0.5))
                    {
                        continue;
                    }

                    if (scalePosNum % smallStep == 0)
                    {
                        if (this.scaleHChangeDirection == ChangeDirection.Descending)
                        {
                            // A reversed line at the far edge is pulled in by one pixel (500
                            // becomes 499) so it stays inside the drawn area.
                            if (value + 0.5 >= this.Width)
                            {
                                value--;
                            }
                        }

                        drawingContext.DrawLine(pen, new Point(value, 0), new Point(value, this.visualHeight));
                    }
                }

                // The same steps repeat for the vertical axis with its own zoom, step sizes and
                // direction. The zoom field keeps this vertical value afterwards.
                this.zoom = this.visualHeight / this.maxScaleV;
                beginValue = 5;
                smallStep = 10;
                middleStep = 5;
                largeStep = 1;

                RulerHelper.SetScaleBarDistance(this.maxScaleV, this.maxScaleV, this.scaleUnitV, this.zoom, this.fontSize, ref beginValue, ref smallStep, ref middleStep, ref largeStep);

                interval = beginValue * this.zoom;
                position = (long)((this.scaleOrigin.Y * this.scaleUnitV / beginValue) + 0.5);
                unitInterval = interval / this.scaleUnitV;
                startNumber = 0;
                endNumber = (long)((this.visualHeight * this.scaleUnitV / interval) + 0.5);
                arrowEndNumber = (long)((this.visualHeight * this.scaleUnitV / interval) + 0.5);
                if (this.isArrowVisible)
                {
                    endNumber = (long)(((this.visualHeight - this.arrowSize) * this.scaleUnitV / interval) + 0.5);
                }

                for (long j = startNumber; j <= endNumber; j++)
                {
                    long scalePosNum = j - position;
                    var value = j * unitInterval;
                    if (this.scaleVChangeDirection == ChangeDirection.Descending)
                    {
                        value = (arrowEndNumber - j) * unitInterval;
                    }

                    if ((value < 0) || (value > this.Height + 0.5))
                    {
                        continue;
                    }

                    if (scalePosNum % smallStep == 0)
                    {
                        if (this.scaleVChangeDirection == ChangeDirection.Descending)
                        {
                            if (value + 0.5 >= this.Height)
                            {
                                value--;
                            }
                        }

                        // Horizontal grid lines span the full visual width.
                        drawingContext.DrawLine(pen, new Point(0, value), new Point(this.visualWidth, value));
                    }
                }

                // Closing the context commits the recorded lines to drawingVisual before it is
                // returned.
                drawingContext.Close();
            }

            return drawingVisual;
        }

        /// <summary>
        /// Creates the <see cref="DrawingVisual"/> which contains the visual image of the ruler
        /// to be displayed.
        /// </summary>
        /// <returns>The <see cref="DrawingVisual"/> that was created.</returns>
        private DrawingVisual CreateRulerVisual(ChangeDirection scaleChangeDirection)
        {
            // Retrieve the DrawingContext in order to create new drawing content.
            var drawingVisual = new DrawingVisual();
            using (var drawingContext = drawingVisual.RenderOpen())
            {
                // Same scale computation as the grid's horizontal pass. The tick loop below also
                // uses middleStep and largeStep to vary bar length.
                this.zoom = this.visualWidth / this.maxScaleH;
                double beginValue = 5;
                int smallStep = 10;
                int middleStep = 5;
                int largeStep = 1;

                RulerHelper.SetScaleBarDistance(this.maxScaleH, this.maxScaleH, this.scaleUnitH, this.zoom, this.fontSize, ref beginValue, ref smallStep, ref middleStep, ref largeStep);

                double interval = beginValue * this.zoom;

                double smallHeight = SmallScaleBarHeight;
                double middleHeight = MiddleScaleBarHeight;
                double largeHeight = LargeScaleBarHeight;
                // Ticks and the background band start one pixel below the top edge.
                double mgn = 1;

                // this is the position of the start of the scale bar in units...
                long position = (long)((this.scaleOrigin.X * this.scaleUnitH / beginValue) + 0.5);
                
                // the interval between scale bars in units
                double unitInterval = interval / this.scaleUnitH;

                // draw Ruler
                long startNumber = 0;
                long endNumber = (long)((this.visualWidth * this.scaleUnitH / interval) + 0.5);
                long arrowEndNumber = (long)((this.visualWidth * this.scaleUnitH / interval) + 0.5);
                // Without an arrow, the background band runs from y = 1 to the 15-pixel tick
                // height across the full width.
                Rect rulerRect = new Rect(new Point(0, mgn), new Point(this.visualWidth, largeHeight));
                if (this.isArrowVisible)
                {
                    endNumber = (long)(((this.visualWidth - this.arrowSize) * this.scaleUnitH / interval) + 0.5);

                    // The band is shortened by visualHeight * 0.5 * sin(60°), about 0.433 *
                    // visualHeight, to leave room for a triangular arrow. With visualHeight 40
                    // that is about 17.3 pixels, and the tip sits at (visualWidth, 10).
                    rulerRect = new Rect(new Point(0, mgn), new Point(this.visualWidth - this.visualHeight * 0.5 * Math.Sin(Math.PI / 3), largeHeight));
                    Point p1 = rulerRect.TopRight;
                    Point p2 = new Point(this.visualWidth, this.visualHeight * 0.5 * 0.5);
                    Point p3 = rulerRect.BottomRight;
                    if (scaleChangeDirection == ChangeDirection.Descending)
                    {
                        // Reversed rulers put the band's gap and the arrow tip on the left side
                        // instead.
                        rulerRect = new Rect(new Point(this.visualHeight * 0.5 * Math.Sin(Math.PI / 3), mgn), new Point(this.visualWidth, largeHeight));
                        p1 = new Point(0, this.visualHeight * 0.5 * 0.5);
                        p2 = new Point(this.visualHeight * 0.5 * Math.Sin(Math.PI / 3), mgn);
                        p3 = new Point(this.visualHeight * 0.5 * Math.Sin(Math.PI / 3), largeHeight);
                    }
                    var streamGeometry = new StreamGeometry();
                    using (var geometryContext = streamGeometry.Open())
                    {
                        // The triangle is filled and closed, and its two explicit segments are
                        // added unstroked.
                        geometryContext.BeginFigure(p1, true, true);
                        geometryContext.LineTo(p2, false, true);
                        geometryContext.LineTo(p3, false, true);
                    }

                    streamGeometry.Freeze();

                    drawingContext.DrawGeometry(this.brush, this.pen, streamGeometry);
                }

                // The band fill comes from the "Ruler_Layer1" resource and falls back to
                // ZenColorsObsolete.B17.
                SolidColorBrush rulerLayer1Brush = this.TryFindResource("Ruler_Layer1") as SolidColorBrush;

                if (rulerLayer1Brush == null)
                {
                    rulerLayer1Brush = ZenColorsObsolete.B17 as SolidColorBrush;
                }

                // The band sits beside the arrow and is drawn before the ticks, so the ticks paint
                // on top of it.
                drawingContext.DrawRectangle(rulerLayer1Brush, null, rulerRect);

                // Measured here for both directions, because its width reserves space that number
                // labels must not overlap.
                FormattedText axisFt = new FormattedText(this.axisName, System.Globalization.CultureInfo.CurrentUICulture,
                                                         FlowDirection.LeftToRight,
                                                         new Typeface(ApplicationOptions.FontFamily),
                                                         this.fontSize, this.brush);

                // Reversed rulers draw the axis name at the left end. Forward rulers draw it after
                // the tick loop, at the right end.
                if (scaleChangeDirection == ChangeDirection.Descending)
                {
                    drawingContext.DrawText(axisFt, new Point(0, 16));
                }

                // Trace with beginValue 5, smallStep 10, middleStep 5, largeStep 1 and origin 0:
                // index 0 gets the tall bar and the unit name, index 10 gets a tall bar labelled
                // "50" at x = 250, indices 5 and 15 get mid bars, and the rest get short bars.
                for (long i = startNumber; i <= endNumber; i++)
                {
                    long scalePosNum = i - position;
                    // The label value in scale units; for example, scalePosNum 10 * beginValue 5 =
                    // 50.
                    double unit = scalePosNum * beginValue;
                    var value = i * unitInterval;
                    if (scaleChangeDirection == ChangeDirection.Descending)
                    {
                        value = (arrowEndNumber - i) * unitInterval;
                    }

                    if ((value < 0) || (value > this.Width + 0.5))
                    {
                        continue;
                    }

                    if (scalePosNum % smallStep == 0)
                    {
                        // A tick at x = 0 is moved to x = 1 so it is not lost at the left edge.
                        if (value == 0)
                        {
                            value = 1;
                        }

                        if (scaleChangeDirection == ChangeDirection.Descending)
                        {
                            if (value + 0.5 >= this.Width)
                            {
                                value--;
                            }
                        }

                        drawingContext.DrawLine(this.pen, new Point(value, mgn), new Point(value, largeHeight));
                        // The unit name replaces the number only at index 0, and only when that
                        // index is itself a labelled tick, that is, when position is a multiple of
                        // smallStep.
                        if ((i == startNumber) && !string.IsNullOrEmpty(this.scaleUnitName))
                        {
                            FormattedText scaleFt = new FormattedText(this.scaleUnitName, CultureInfo.CurrentUICulture,
                                                         FlowDirection.LeftToRight,
                                                         new Typeface(ApplicationOptions.FontFamily),
                                                         this.fontSize, this.brush);
                            // In reversed rulers the unit name ends at the tick instead of
                            // starting there.
                            if (scaleChangeDirection == ChangeDirection.Descending)
                            {
                                drawingContext.DrawText(scaleFt, new Point(value - scaleFt.Width, 16));
                            }
                            else
                            {
                                drawingContext.DrawText(scaleFt, new Point(value, 16));
                            }
                        }
                        else
                        {
                            // Formatted invariantly, so 3 * 0.5 gives "1.5" in every culture.
                            String s = unit.ToString(invariantCulture);
                            FormattedText smallScaleFt = new FormattedText(s, CultureInfo.CurrentUICulture,
                                                         FlowDirection.LeftToRight,
                                                         new Typeface(ApplicationOptions.FontFamily),
                                                         this.fontSize, this.brush);
                            // Labels are centred on the tick, then clamped into [0, Width - label
                            // width]. For example, a 20-pixel label at tick 495 moves from 485 to
                            // 480.
                            double newValue = value - smallScaleFt.Width / 2;
                            newValue = (newValue + smallScaleFt.Width) > this.Width ? this.Width - smallScaleFt.Width : newValue;
                            newValue = newValue < 0 ? 0 : newValue;
                            if (scaleChangeDirection == ChangeDirection.Descending)
                            {
                                // Labels that would run into the axis name are left out, while the
                                // tick itself stays. The axis name is on the left in reversed
                                // rulers and on the right in forward ones.
                                if (value - smallScaleFt.Width / 2 > axisFt.Width)
                                {
                                    drawingContext.DrawText(smallScaleFt, new Point(newValue, 16));
                                }
                            }
                            else
                            {
                                if (value + smallScaleFt.Width / 2 < this.visualWidth - axisFt.Width)
                                {
                                    drawingContext.DrawText(smallScaleFt, new Point(newValue, 16));
                                }
                            }
                        }
                    }
                    else if (scalePosNum % middleStep == 0)
                    {
                        // Ticks that are multiples of middleStep but not of smallStep get the
                        // 6-pixel bar.
                        drawingContext.DrawLine(this.pen, new Point(value, mgn), new Point(value, middleHeight));
                    }
                    else if (scalePosNum % largeStep == 0)
                    {
                        // All other multiples of largeStep get the 2-pixel bar. An index not
                        // divisible by largeStep gets no tick.
                        drawingContext.DrawLine(this.pen, new Point(value, mgn), new Point(value, smallHeight));
                    }
                }

                if (scaleChangeDirection == ChangeDirection.Ascending)
                {
                    FormattedText axisFt1 = new FormattedText(this.axisName, CultureInfo.CurrentUICulture,
                                                         FlowDirection.LeftToRight,
                                                         new Typeface(ApplicationOptions.FontFamily),
                                                         this.fontSize, this.brush);
                    // Right-aligned at the far end and drawn at y = 16 like the labels, below the
                    // 15-pixel bars.
                    drawingContext.DrawText(axisFt1, new Point(this.visualWidth - axisFt1.Width, 16));
                }

                drawingContext.Close();
            }

            return drawingVisual;
        }


        #endregion
    }
}
