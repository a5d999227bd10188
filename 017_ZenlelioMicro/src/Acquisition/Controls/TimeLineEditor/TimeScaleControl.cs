/*
 * Draws a horizontal ruler across the segments in ScaleLocations, scrolled by ViewportOffset.
 * Setting ViewportOffset invalidates the control, so WPF calls OnRender. OnRender first clips each
 * segment to the visible width with SetDrawingRange, then walks the segment in steps of its unit
 * length. Index factors chosen from the unit length decide which steps get a large, middle or
 * small tick, and only large and middle ticks carry a label. All tick kinds end on one bottom line
 * and differ only in where they start vertically.
 */
namespace Zenlelio.Micro.Acquisition.Controls.TimeLineEditor
{
    using System;
    using System.Runtime.CompilerServices;

    public class TimeScaleControl :
        System.Windows.Controls.UserControl
    {
        /// <summary>
        /// Horizontal scroll position, in the same units as each segment's OriginStart and
        /// OriginStop. Negative values are clamped to 0, and every set forces a redraw, even when
        /// the value is unchanged.
        /// </summary>
        public double ViewportOffset
        {
            get
            {
                return this.viewportOffset;
            }
            set
            {
                if (value < 0.0)
                {
                    value = 0.0;
                }
                this.viewportOffset = value;
                this.InvalidateVisual();
            }
        }
        /// <summary>
        /// Each segment has its own origin range and unit length. The setter does not call
        /// InvalidateVisual, so a replaced collection shows only at the next render.
        /// </summary>
        public System.Collections.ObjectModel.ObservableCollection<TimeScaleLocationX> ScaleLocations
        {
            get
            {
                return this.scaleLocations;
            }
            set
            {
                this.scaleLocations = value;
            }
        }
        private System.Collections.ObjectModel.ObservableCollection<TimeScaleLocationX> scaleLocations = new System.Collections.ObjectModel.ObservableCollection<TimeScaleLocationX>();
        /// <summary>
        /// Never assigned, so it stays 0 and large ticks span the full bar height from the top of
        /// the control.
        /// </summary>
        private double largeScaleBarStartYPosition;
        private double middleScaleBarStartYPosition;
        private double smallScaleBarStartYPosition;
        private double scaleBarEndYPosition;
        private double viewportOffset;
        public TimeScaleControl()
        {
            // Shorter ticks start lower so all three kinds end at TimeScaleLargeScaleBarHeight.
            // For example, with heights 20, 12 and 6 the middle tick runs from y 8 to 20 and the
            // small tick from 14 to 20.
            this.middleScaleBarStartYPosition = TimelineEditorDataType.TimeScaleLargeScaleBarHeight - TimelineEditorDataType.TimeScaleMiddleScaleBarHeight;
            this.smallScaleBarStartYPosition = TimelineEditorDataType.TimeScaleLargeScaleBarHeight - TimelineEditorDataType.TimeScaleSmallScaleBarHeight;
            this.scaleBarEndYPosition = TimelineEditorDataType.TimeScaleLargeScaleBarHeight;
        }
        /// <summary>
        /// Clips every segment to the window from viewportOffset to viewportOffset + viewportSize
        /// and writes the result back onto the segment. ViewStart and ViewStop become positions
        /// inside the viewport, and HideStartViewWidth is the part scrolled off to the left. The
        /// branches handle, in order: no overlap, overlap at the left edge, covering the whole
        /// window, lying wholly inside, and overlap at the right edge.
        /// </summary>
        public void SetDrawingRange(double viewportOffset, double viewportSize)
        {

            for (int Index = 0, scalesCount = this.ScaleLocations.Count; Index < scalesCount; Index++)
            {
                // A segment that only touches an edge counts as outside. ViewStop -1, below
                // ViewStart 0, marks it as having no visible width.
                if (this.ScaleLocations[Index].OriginStop <= viewportOffset || 
                    this.ScaleLocations[Index].OriginStart >= viewportOffset + viewportSize)
                {
                    //can not draw
                    this.ScaleLocations[Index].ViewStart = 0d;
                    this.ScaleLocations[Index].ViewStop = -1;
                    this.ScaleLocations[Index].HideStartViewWidth = 0;
                }
                else if (this.ScaleLocations[Index].OriginStart <= viewportOffset &&
                    this.ScaleLocations[Index].OriginStop > viewportOffset &&
                         this.ScaleLocations[Index].OriginStop <= viewportOffset + viewportSize)
                {
                    // Example: offset 100, size 500 and segment 50 to 300 give ViewStart 0,
                    // ViewStop 200 and HideStartViewWidth 50. ViewStop is not truncated to a whole
                    // number here, unlike the later branches.
                    this.ScaleLocations[Index].ViewStart = 0d;
                    this.ScaleLocations[Index].ViewStop = this.ScaleLocations[Index].OriginStop - viewportOffset;
                    this.ScaleLocations[Index].HideStartViewWidth = viewportOffset - this.ScaleLocations[Index].OriginStart;
                }
                else if (this.ScaleLocations[Index].OriginStart <= viewportOffset &&
                         this.ScaleLocations[Index].OriginStop > viewportOffset + viewportSize)
                {
                    // The segment spans the whole window, so its visible part is the full width
                    // truncated to a whole number, with the part before the offset hidden.
                    this.ScaleLocations[Index].ViewStart = 0d;
                    this.ScaleLocations[Index].ViewStop = (int)viewportSize;
                    this.ScaleLocations[Index].HideStartViewWidth = viewportOffset - this.ScaleLocations[Index].OriginStart;
                }
                else if (this.ScaleLocations[Index].OriginStart > viewportOffset && 
                         this.ScaleLocations[Index].OriginStop > viewportOffset &&
                         this.ScaleLocations[Index].OriginStop <= viewportOffset + viewportSize)
                {
                    // Both ends are shifted by the offset and truncated toward zero. For example,
                    // offset 100 and segment 150.7 to 420.2 give 50 to 320.
                    this.ScaleLocations[Index].ViewStart = (int)(this.ScaleLocations[Index].OriginStart - viewportOffset);
                    this.ScaleLocations[Index].ViewStop = (int)(this.ScaleLocations[Index].OriginStop - viewportOffset);
                    this.ScaleLocations[Index].HideStartViewWidth = 0;
                }
                else if (this.ScaleLocations[Index].OriginStart > viewportOffset &&
                        this.ScaleLocations[Index].OriginStart < viewportOffset + viewportSize &&
                        this.ScaleLocations[Index].OriginStop > viewportOffset + viewportSize)
                {
                    // The segment starts inside and runs past the right edge, so it is cut at the
                    // viewport width and nothing is hidden on the left.
                    this.ScaleLocations[Index].ViewStart = (int)(this.ScaleLocations[Index].OriginStart - viewportOffset);
                    this.ScaleLocations[Index].ViewStop = (int)viewportSize;
                    this.ScaleLocations[Index].HideStartViewWidth = 0;
                }
            }
        }

        /// <summary>
        /// Draws nothing while the control is hidden. A DivideByZeroException or
        /// InvalidOperationException raised while drawing is swallowed, so ticks already drawn stay
        /// and the rest of the frame is skipped.
        /// </summary>
        protected override void OnRender(
            System.Windows.Media.DrawingContext drawingContext)
        {
            if (!this.IsVisible)
            {
                return;
            }
            try
            {
                this.CreateHorizontalScaleBars(drawingContext);
            }
            catch(DivideByZeroException)
            {
                
            }
            catch (InvalidOperationException)   //when collection was changed, may have this exception
            {
            }

        }

        /// <summary>
        /// Uses the current rendered width as the viewport size. The view fields of every segment
        /// are therefore recomputed on each render, overwriting earlier SetDrawingRange results.
        /// </summary>
        private void CreateHorizontalScaleBars(System.Windows.Media.DrawingContext drawingContext)
        {
            double viewportWitdh = this.RenderSize.Width;
            this.SetDrawingRange(this.ViewportOffset, viewportWitdh);

            for (int scaleIndex = 0, scalelocationsCount = this.ScaleLocations.Count; scaleIndex < scalelocationsCount; scaleIndex++)
            {
                double scaleHideStartViewWidth = this.ScaleLocations[scaleIndex].HideStartViewWidth;
                double scaleViewStart = this.ScaleLocations[scaleIndex].ViewStart;
                double scaleViewStop = this.ScaleLocations[scaleIndex].ViewStop;
                double scaleUnitLength = this.ScaleLocations[scaleIndex].ScaleUnitLength;
                if (scaleViewStop < scaleViewStart)
                {
                    continue;
                }


                //The default indexfactor depends on the scale unit which has units : 100 um,10 um,1 um, 10nm
                int largeScaleBarIndexFactor = 10;
                int middleScaleBarIndexFactor = 5;
                int smallScaleBarIndexFactor = 1;	// per mu;
                // The initial values only satisfy the ref call, because GetDrawScaleIndexFactor
                // overwrites all three.
                this.GetDrawScaleIndexFactor(scaleUnitLength, ref largeScaleBarIndexFactor, ref middleScaleBarIndexFactor, ref smallScaleBarIndexFactor);
                
                // Splits the hidden width into whole units already scrolled past and a leftover
                // fraction. For example, hidden 50 with unit 20 gives 2 whole units and a
                // remainder of 10.
                int previousScaleunitIndex = (int)(scaleHideStartViewWidth / scaleUnitLength);
                double hideStartUnusedViewport = scaleHideStartViewWidth % scaleUnitLength;
                // Counts unit steps from the hidden unit boundary across the visible part. With
                // ViewStop 200, ViewStart 0, remainder 10 and unit 20, this is 10, lowered to 9
                // below, so the loop runs 10 times.
                int maxScaleunitIndex = (int)((scaleViewStop- scaleViewStart + hideStartUnusedViewport) / scaleUnitLength);
                int drawingStartIndex = previousScaleunitIndex;
                double xPositionInOfAxial = scaleViewStart;

                // When the viewport edge falls inside a unit, the first tick belongs to the next
                // unit, at the distance left to its boundary. Continuing the example, index 3 is
                // drawn at x 10, which is origin 60 seen from offset 50.
                if (hideStartUnusedViewport != 0)
                {
                    drawingStartIndex++;
                    maxScaleunitIndex--;
                    xPositionInOfAxial = scaleUnitLength - hideStartUnusedViewport;
                }

                // The absolute unit index is tested against the factors from largest to smallest,
                // so a multiple of the large factor gets only a large tick. Labels show this unit
                // index, not a converted time.
                for (int index = 0; index <= maxScaleunitIndex; index++)
                {
                    if (!(drawingStartIndex % largeScaleBarIndexFactor == 0))
                    {
                        if (!(drawingStartIndex % middleScaleBarIndexFactor == 0))
                        {
                            // Indices that are a multiple of no factor get no tick. Small ticks
                            // are never labelled.
                            if (!(drawingStartIndex % smallScaleBarIndexFactor == 0))
                            {
                            }
                            else
                            {
                                System.Windows.Media.Pen scaleMarkPen =
                                    new System.Windows.Media.Pen(TimelineEditorDataType.TimelineScaleLayer1Brush, TimelineEditorDataType.TimeScaleTicksThickness);
                                drawingContext.DrawLine(scaleMarkPen,
                                    new System.Windows.Point(xPositionInOfAxial, smallScaleBarStartYPosition),
                                    new System.Windows.Point(xPositionInOfAxial, scaleBarEndYPosition));
                            }
                        }
                        else //middle mark
                        {
                            System.Windows.Media.Pen scaleMarkPen = new System.Windows.Media.Pen(TimelineEditorDataType.TimelineScaleLayer1Brush, TimelineEditorDataType.TimeScaleTicksThickness);
                            System.Windows.Media.SolidColorBrush textBrush = TimelineEditorDataType.TimelineScaleText1Brush;

                            drawingContext.DrawLine(scaleMarkPen,
                                new System.Windows.Point(xPositionInOfAxial, middleScaleBarStartYPosition),
                                new System.Windows.Point(xPositionInOfAxial, scaleBarEndYPosition));

                            // Labels sit 3 to the right of their tick, at the top of the control.
                            this.DrawScaleText(drawingContext, drawingStartIndex, xPositionInOfAxial + 3, textBrush);

                        }
                    }
                    else //large mark
                    {
                        // Highlight colours apply only in the first segment, when the loop counter
                        // equals its ViewStart. With ViewStart 0 this is the very first tick, and
                        // only if that tick falls on a large index.
                        if (index == scaleViewStart && scaleIndex == 0)
                        {
                            System.Windows.Media.Pen scaleMarkPen =
                                new System.Windows.Media.Pen(TimelineEditorDataType.TimelineScaleLayer2Brush, TimelineEditorDataType.TimeScaleTicksThickness);
                            System.Windows.Media.SolidColorBrush textBrush = TimelineEditorDataType.TimelineScaleText2Brush;

                            drawingContext.DrawLine(scaleMarkPen,
                                    new System.Windows.Point(xPositionInOfAxial, largeScaleBarStartYPosition),
                                    new System.Windows.Point(xPositionInOfAxial, scaleBarEndYPosition));
                            this.DrawScaleText(drawingContext, drawingStartIndex, xPositionInOfAxial + 3, textBrush);
                        }
                        else
                        {
                            System.Windows.Media.Pen scaleMarkPen = new System.Windows.Media.Pen(
                                TimelineEditorDataType.TimelineScaleLayer1Brush, TimelineEditorDataType.TimeScaleTicksThickness);
                            System.Windows.Media.SolidColorBrush textBrush = TimelineEditorDataType.TimelineScaleText1Brush;

                            drawingContext.DrawLine(scaleMarkPen,
                                new System.Windows.Point(xPositionInOfAxial, largeScaleBarStartYPosition),
                                new System.Windows.Point(xPositionInOfAxial, scaleBarEndYPosition));
                            this.DrawScaleText(drawingContext, drawingStartIndex, xPositionInOfAxial + 3, textBrush);
                        }
                    }

                    // The last iteration always adds a highlighted large tick and label at the
                    // same position, drawn over any tick from above, so every segment ends with a
                    // full-height labelled tick.
                    if (index == maxScaleunitIndex)
                    {
                        System.Windows.Media.Pen scaleMarkPen = new System.Windows.Media.Pen(
                            TimelineEditorDataType.TimelineScaleLayer2Brush, TimelineEditorDataType.TimeScaleTicksThickness);
                        System.Windows.Media.SolidColorBrush textBrush = TimelineEditorDataType.TimelineScaleText2Brush;
                        drawingContext.DrawLine(scaleMarkPen,
                            new System.Windows.Point(xPositionInOfAxial, largeScaleBarStartYPosition),
                            new System.Windows.Point(xPositionInOfAxial, scaleBarEndYPosition));
                        this.DrawScaleText(drawingContext, drawingStartIndex, xPositionInOfAxial + 3, textBrush);
                    }
                    // Index and position advance together, keeping x at the first tick position
                    // plus the iteration count times the unit length.
                    drawingStartIndex++;
                    xPositionInOfAxial = xPositionInOfAxial + scaleUnitLength;
                }
            }
        }

        /// <summary>
        /// Formats the integer in the current UI culture, in Calibri at the control's FontSize, and
        /// draws it with its top at y 0. A new Typeface and FormattedText are built on every call.
        /// </summary>
        private void DrawScaleText(System.Windows.Media.DrawingContext drawingContext, int scaleText,
            double xpoint, System.Windows.Media.SolidColorBrush textBrush)
        {
            System.Windows.Media.Typeface typeface2 = new System.Windows.Media.Typeface("Calibri");
            System.Windows.Media.FormattedText formattedText = new System.Windows.Media.FormattedText(
                scaleText.ToString(System.Globalization.CultureInfo.CurrentUICulture),
                System.Globalization.CultureInfo.CurrentUICulture, System.Windows.FlowDirection.LeftToRight,
                typeface2,
                this.FontSize, textBrush);
            drawingContext.DrawText(formattedText,
                new System.Windows.Point(xpoint, 0));
        }

        /// <summary>
        /// Picks how many unit steps lie between small, middle and large ticks: the shorter the
        /// unit, the larger the factors, so ticks stay apart. Each bracket includes its upper
        /// bound. For example, unit 0.5 gives 1000, 500 and 100, placing a small tick every 50 and
        /// a large one every 500.
        /// </summary>
        private void GetDrawScaleIndexFactor(double scaleUnitLength, ref int largeScaleBarFactor, ref int middleScaleBarFactor,
            ref int smallScaleBarFactor)
        {
            // These defaults remain for a value no bracket matches, such as NaN.
            largeScaleBarFactor = 10;
            middleScaleBarFactor = 5;
            smallScaleBarFactor = 1;
            // A unit length of 0, which ScaleUnitLength allows, lands in this bracket.
            if (scaleUnitLength <= 0.01)//10nm
            {
                largeScaleBarFactor = 20000;
                middleScaleBarFactor = 10000;
                smallScaleBarFactor = 2000;
            }
            else if (scaleUnitLength > 0.01 &&
                     scaleUnitLength <= 0.05)//50nm
            {
                largeScaleBarFactor = 10000;
                middleScaleBarFactor = 5000;
                smallScaleBarFactor = 1000;
            }
            else if (scaleUnitLength > 0.05  &&
                     scaleUnitLength <= 0.1)//100nm
            {
                largeScaleBarFactor = 2000;
                middleScaleBarFactor = 1000;
                smallScaleBarFactor = 200;
            }
            else if (scaleUnitLength > 0.1 &&
                     scaleUnitLength <= 0.5)//500nm
            {
                largeScaleBarFactor = 1000;
                middleScaleBarFactor = 500;
                smallScaleBarFactor = 100;
            }
            else if (scaleUnitLength > 0.5 &&
                     scaleUnitLength <= 1)//1um
            {
                largeScaleBarFactor = 200;
                middleScaleBarFactor = 100;
                smallScaleBarFactor = 50;

            }
            else if (scaleUnitLength > 1 &&
                     scaleUnitLength <= 2)//2 um
            {
                largeScaleBarFactor = 100;
                middleScaleBarFactor = 50;
                smallScaleBarFactor = 25;
            }
            else if (scaleUnitLength > 2 &&
                     scaleUnitLength <= 5)//5 um
            {
                largeScaleBarFactor = 80;
                middleScaleBarFactor = 40;
                smallScaleBarFactor = 20;
            }
            else if (scaleUnitLength > 5 &&
                     scaleUnitLength <= 10)//10 um
            {
                largeScaleBarFactor = 40;
                middleScaleBarFactor = 20;
                smallScaleBarFactor = 10;
            }
            else if (scaleUnitLength > 10 &&
                     scaleUnitLength <= 25)//25 um
            {
                // Same factors as the bracket below 10.
                largeScaleBarFactor = 40;
                middleScaleBarFactor = 20;
                smallScaleBarFactor = 10;

            }
            else if (scaleUnitLength > 25)
            {
                largeScaleBarFactor = 10;
                middleScaleBarFactor = 5;
                smallScaleBarFactor = 1;
            }
        }
    }
}
