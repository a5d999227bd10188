/*
 * Draws a pie chart from the first data series of the bound chart source, with one slice per
 * category value and each slice's angle proportional to its absolute value. InitPlotSettings
 * builds a PieSlice and a SlicePlotSettings for each usable value, keyed by category name, and
 * totals the absolute values in the ring. On every render, RenderCore recomputes each slice
 * outline from a running sum and draws unselected slices before selected ones. Hit testing reuses
 * the outlines from the last render to find the clicked slice and report a selection change. Zoom
 * and pan act through ZoomX, ZoomY and PanTransform, which GetRadius, the drawing code and the hit
 * test all read; the layout values and plot settings are also copied into clones and saved to and
 * loaded from XML storage.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Globalization;
using System.Windows.Input;
using Zenlelio.Micro.Utilities;

namespace Zenlelio.Micro.Data
{
    /// <summary>
    /// Angles throughout are degrees measured clockwise from the top of the chart.
    /// ComputeCartesianCoordinate subtracts 90 and works in screen coordinates, where y points
    /// down, so 0 is the top, 90 the right, 180 the bottom and 270 the left.
    /// </summary>
    public class PieChart : Chart
    {        
        #region Attributes
        /// <summary>
        /// Represents the starting angle measured from the vertical axis where the pie chart begins
        /// </summary>
        double pieStartAngle;
        
        /// <summary>
        /// Represents the percentage by which the pie slice(with explosion=100) goes away from its center(pull outwards)
        /// </summary>
        double pieExplosion;
       
        /// <summary>
        /// Represents the set of <seealso cref="PieSlice"/> from a pie chart
        /// </summary>
        PieRing pieRing = new PieRing();

        /// <summary>
        /// Represents the radius of the pie chart
        /// </summary>
        double pieRadius = 100;


        /// <summary>
        /// Represents the type of pie text
        /// </summary>
        PieValuesTextPosition selectedTextDirection = PieValuesTextPosition.Outside;

        /// <summary>
        /// Caps how many values of the first series InitPlotSettings turns into slices; values past
        /// this index get no slice and no settings. It is copied by CopyCore and written to and
        /// read from storage.
        /// </summary>
        int maximumNumberSlicesForDrawing = 512;
        #endregion
        
        #region Constructor
        /// <summary>
        /// Builds a pie chart instance with a Chart area
        /// </summary>
        /// <param name="rc">Chart area</param>
        public PieChart(Rect rc)
            : base(rc)
        {
            this.InternalCanCustom = false;
        }


        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets <para>property <seealso cref="PieExplosion"/></para>
        /// <para>Represents the percentage by which the pie slice (with explosion=100) goes away from its center(pull outwards)</para>
        /// </summary>
        public double PieExplosion
        {
            get
            {
                return pieExplosion;
            }
            set
            {
                // No range check is made. The value takes effect on the next render, because
                // UpdateSlicesGeometry reads the field at that point; UpdateChildRectanglesCore
                // only copies ChartArea into PlottingArea.
                pieExplosion = value;
                this.UpdateChildRectanglesCore();
                OnPropertyChanged("PieExplosion");
            }
        }

        /// <summary>
        /// Gets or sets <para>property <seealso cref="PieStartAngle"/></para>
        /// <para>Represents the starting angle measured from the vertical axis where the pie chart begins</para>
        /// </summary>
        public double PieStartAngle
        {
            get
            {
                return pieStartAngle;
            }
            set
            {
                // The value is added to every slice's start and end angle. With 90, the first
                // slice begins at the right-hand side instead of the top.
                pieStartAngle = value;
                this.UpdateChildRectanglesCore();
                OnPropertyChanged("PieStartAngle");
            }
        }
        /// <summary>
        /// Gets or sets <para>property <seealso cref="PieRadius"/></para>
        /// <para>Represents the percentage of the radius of the pie chart</para>
        /// </summary>
        public double PieRadius
        {
            get
            {
                return pieRadius;
            }
            set
            {
                // Stored as a percentage of the fit radius that GetRadius computes. With 50 the
                // pie is drawn at half that size.
                pieRadius = value;
                this.UpdateChildRectanglesCore();
                OnPropertyChanged("PieRadius");
            }
        }

        /// <summary>
        /// Gets or sets <para>property <seealso cref="SelectedTextDirection"/></para>
        /// <para>Represents the text position for pie chart</para>
        /// </summary>
        public PieValuesTextPosition SelectedTextDirection
        {
            get
            {
                return selectedTextDirection;
            }
            set
            {
                // DrawSliceText positions each label by its own settings'
                // SelectedPieValuesTextDirection, not by this field. The field is copied, saved
                // and returned by GetPropertyCore.
                selectedTextDirection = value;
                this.UpdateChildRectanglesCore();
                OnPropertyChanged("SelectedTextDirection");
            }
        }
        #endregion

        #region Methods
        /// <summary>
        /// Gets the center of the pie chart.
        /// </summary>
        /// <returns>Point center of the pie chart</returns>
        protected Point GetCenter()
        {
            // Zoom does not move this point; it only scales the radius in GetRadius, so zooming
            // grows the pie about the middle of the chart area.
            Rect rc = ChartArea;
            // The pan offset is not included because RenderCore pushes the pan transform; hit
            // testing and zooming take the pan off the mouse point instead.
            return new Point(rc.Width / 2 + this.ChartArea.Left, this.ChartArea.Height / 2 + this.ChartArea.Top);
        }

        /// <summary>
        /// Gets the radius of the pie chart.
        /// </summary>
        /// <returns>Radius of the pie chart</returns>
        protected double GetRadius()
        {
            double radius;
            Rect rc = ChartArea;
            // The pie fits the shorter side of the chart area, scaled by the smaller zoom factor,
            // and then keeps 10 percent of that length as margin. Example: an area of 400 by 300
            // at zoom 1 gives 300, then 300 / 2 - 30 = 120.
            radius = Math.Min(rc.Width, this.ChartArea.Height);
            radius *= Math.Min(ZoomX, ZoomY);
            radius = radius / 2 - radius * 0.1;

            // pieRadius scales the fit radius as a percentage: with 100 the result stays 120, and
            // with 50 it becomes 60.
            radius = pieRadius * radius / 100;
            return radius;
        }

        /// <summary>
        /// Converts the polar coordinates <para>(angle and radius) to cartesian coordinates.</para>
        /// </summary>
        /// <param name="angle">Angle of the polar coordinate</param>
        /// <param name="radius">Radius of the polar coordinate</param>
        /// <returns>Cartesian coordinate representing a polar coordinate</returns>
        protected static Point ComputeCartesianCoordinate(double angle, double radius)
        {
            // convert to radians
            double angleInRads = (Math.PI / 180.0 * (angle - 90));
            
            // The result is relative to the origin; callers add the circle center with Offset.
            // Angle 0 with radius 10 gives (0, -10), straight up, and angle 90 gives (10, 0).
            double x = radius * Math.Cos(angleInRads);
            double y = radius * Math.Sin(angleInRads);
            return new Point(x, y);
        }

        /// <summary>
        /// Processes the chartable data.
        /// </summary>
        protected override void ProcessChartableDataCore()
        {
            // With no source, the existing series, settings and slices are left unchanged.
            if (Chartable == null) return;           

            ChartDataSeriesCollection = Chartable.GetDataSeriesCollection();
            // InitPlotSettings fetches the series collection again itself before building the
            // slices.
            InitPlotSettings();
        }

        /// <summary>
        /// Updates the chart legend.
        /// </summary>
        /// <returns>returns the legend height</returns>
        protected override double UpdateChartLegendCore()
        {
            // Returns the height that LegendContainer.Init reports. It returns 0 when there are no
            // slice settings, so no legend space is reserved.
            if (ChartPlotSettingsCollection == null||ChartPlotSettingsCollection.Count == 0) return 0;
            List<string> items = new List<string>();
            List<Brush> brushes = new List<Brush>();

            for(int index = 0; index < ChartPlotSettingsCollection.Count; index++)
            {
                SlicePlotSettings settings = (SlicePlotSettings)ChartPlotSettingsCollection[index];
                items.Add(settings.Name);
                
                Brush brush = settings.SliceColor;
                // get a clone brush
                Brush legendBrush = brush.CloneCurrentValue();
                // The opacity is set on a copy because InitPlotSettings freezes each slice brush,
                // and a frozen brush can't be changed. The settings keep their own brush
                // untouched.
                legendBrush.Opacity = settings.AreaAppearanceOpacity ;
                brushes.Add(legendBrush);
            }
            // One legend entry per plot settings entry, in collection order, with the slice name
            // and a translucent copy of its color.
            return LegendContainer.Init(items, brushes);       
        }

        /// <summary>
        /// Renders the specified drawing context .
        /// </summary>
        /// <param name="dc">The drawing context .</param>

        protected override void RenderCore(DrawingContext dc)
        {
            // draw chartArea
            Pen areaPen = new Pen(Brushes.Black, 1);
            // The background, axes and image are drawn before the pan transform is pushed, so they
            // stay fixed while the pie moves.
            Brush brush = Chart.CreateFillAppearance(ChartAreaColor, Brushes.Transparent, ChartAreaFillStyle);

            dc.DrawRectangle(brush, areaPen, ChartArea);

            // draw coordinate system

            Brush scalebrush = System.Windows.Application.Current.FindResource("Chart_ScaleStroke1") as Brush;
            Pen scaleZeroPen = new Pen(scalebrush, 1);

            // Draws only the left and bottom edges of the area as a scale line.
            dc.DrawLine(scaleZeroPen, ChartArea.TopLeft, ChartArea.BottomLeft);
            dc.DrawLine(scaleZeroPen, ChartArea.BottomLeft, ChartArea.BottomRight);

            //background image
            if (VisibleImage)
                dc.DrawImage(ImageSource, ChartArea);

            // Returns before anything is pushed, so no Pop is needed on this path.
            if (this.pieRing.Slices == null || this.pieRing.Slices.Count == 0) return;
            Brush pieBrush;
            // apply panning
            Rect rc = this.ChartArea;
            // The clip is pushed after the pan transform, so it is shifted back by the pan to land
            // on the unpanned chart area on screen.
            rc.Offset(-this.PanTransform.X, -this.PanTransform.Y);

            dc.PushTransform(this.PanTransform);
            dc.PushClip(new RectangleGeometry(rc));
            // Each slice starts where the previous slice's values end. The sum of absolute values
            // drawn so far fixes the next slice's start angle.
            double currentSum = 0.0;
            for (int index = 0; index < this.pieRing.Slices.Count; index++)
            {
                // intersect visible area and slice
                PieSlice slice = pieRing.Slices[index];
                // A slice whose key has no plot settings is skipped entirely and doesn't advance
                // the running sum.
                if (!this.ChartPlotSettingsCollection.Contains(slice.SliceKey)) continue;
                
                // The geometry is rebuilt on every render, because the radius, center, zoom,
                // explosion and start angle can change between renders. ProcessHitTestCore tests
                // against the geometry stored here.
                this.UpdateSlicesGeometry(slice, currentSum);

                // The sum is advanced before the visibility and selection check. Hidden and
                // selected slices therefore keep their angular space, and the other slices don't
                // move to fill it.
                currentSum += Math.Abs(ChartValuesConverters.ObjectToDouble(slice.SliceValue));

                SlicePlotSettings settings = (SlicePlotSettings)this.ChartPlotSettingsCollection[slice.SliceKey];

                Brush pointBrush = settings.SliceColor;
                // get a clone brush
                Brush legendBrush = pointBrush.CloneCurrentValue();
                legendBrush.Opacity = settings.AreaAppearanceOpacity;

                 // This pass draws only visible, unselected slices with a black outline. Selected
                 // slices are drawn by the second pass, on top of the others.
                 if (settings.Visible == false || settings.Selected == true) continue;
                 pieBrush = Chart.CreateFillAppearance(legendBrush, Brushes.Transparent, settings.SliceFillStyle);
                 dc.DrawGeometry(pieBrush, new Pen(Brushes.Black, 1), slice.SliceGeometry);
                this.DrawSliceText(dc, slice, settings);
            
                    

            }

            // The second pass repeats the same walk, so each slice gets exactly the angles of the
            // first pass. It draws visible, selected slices with a dark gray outline and blue
            // handle dots.
            if (SelectedSensitiveArea == ChartSensitiveArea.SeriesArea)
            {
                // Resetting the sum is required; otherwise the second pass would start where the
                // first ended and all angles would be shifted.
                currentSum = 0.0;
                for (int index = 0; index < this.pieRing.Slices.Count; index++)
                {
                    // intersect visible area and slice
                    PieSlice slice = pieRing.Slices[index];
                    if (!this.ChartPlotSettingsCollection.Contains(slice.SliceKey)) continue;
                    
                    this.UpdateSlicesGeometry(slice, currentSum);

                    currentSum += Math.Abs(ChartValuesConverters.ObjectToDouble(slice.SliceValue));

                    SlicePlotSettings settings = (SlicePlotSettings)this.ChartPlotSettingsCollection[slice.SliceKey];
                
                    Brush pointBrush = settings.SliceColor;
                    // get a clone brush
                    Brush legendBrush = pointBrush.CloneCurrentValue();
                    legendBrush.Opacity = settings.AreaAppearanceOpacity;

                
                    if (settings.Visible == false || settings.Selected == false) continue;
                    pieBrush = Chart.CreateFillAppearance(legendBrush, Brushes.Transparent, settings.SliceFillStyle);
                    dc.DrawGeometry(pieBrush, new Pen(Brushes.DarkGray, 1), slice.SliceGeometry);
                    // draw handles
                    Geometry handleGeometry = slice.SliceHandleGeometry;
                    // Draws the three small circles that UpdateSlicesGeometry placed at the
                    // slice's tip and at both ends of its arc.
                    if (handleGeometry != null)
                    {
                        Brush handleBrush = Brushes.Blue;
                        dc.DrawGeometry(handleBrush, new Pen(Brushes.DarkGray, 1), handleGeometry);
                    }
                    this.DrawSliceText(dc, slice, settings);

                }
            }

            // The two pops undo the clip and then the pan transform, matching the two pushes in
            // reverse order.
            dc.Pop();
            dc.Pop();
        }

        /// <summary>
        /// Updates the child rectangles core.
        /// </summary>
        protected override void UpdateChildRectanglesCore()
        {
            // The pie uses the whole chart area as its plotting area. ProcessZoomRectangleCore
            // reads PlottingArea to compute its zoom factors.
            PlottingArea = ChartArea;
        }

        /// <summary>
        /// Processes mouse move over <see cref="T:ChartSensitiveArea"/>.
        /// </summary>
        /// <param name="pt">Mouse position</param>
        /// <returns>ChartSensitiveArea type</returns>
        protected override ChartSensitiveArea ProcessMouseMoveCore(Point pt)
        {
            // The pie reports no sensitive area on mouse move, so hovering changes nothing.
            return ChartSensitiveArea.None;
        }

        /// <summary>
        /// Processes hit test action .
        /// </summary>
        /// <param name="pt">Point representing the location of mouse pointer</param>
        /// <param name="pressedKey">key pressed during mouse down</param>
        /// <returns>Enumeration that represents the chart sensitive area </returns>
        protected override ChartSensitiveArea ProcessHitTestCore(Point pt, Key pressedKey)
        {
            // Outside Select mode the method returns None without raising a selection change.
            if (this.OpMode != ChartOperationModes.Select) return ChartSensitiveArea.None;
            ChartSensitiveArea sa = ChartSensitiveArea.None;
            // The pan is removed from the mouse point so it can be compared with the unpanned
            // center from GetCenter and the slice geometry.
            pt.Offset(-this.PanTransform.X, -this.PanTransform.Y);

            Point center = this.GetCenter();
            double radius = this.GetRadius();

            Point rectTopLeft = center;
            rectTopLeft.Offset(-radius, -radius);
            // The bounding square of the pie is a quick reject. A point in a corner of the square
            // still passes and then misses every slice.
            Rect pieCircle = new Rect(rectTopLeft.X, rectTopLeft.Y, 2 * radius, 2 * radius);
            if (pieCircle.Contains(pt) == true)
            {
                if (this.pieRing.Slices == null || this.pieRing.Slices.Count == 0) return sa;

                // A 2 by 2 rectangle at the point lets the point be tested as a geometry against
                // each slice outline.
                Rect fillRect = new Rect(pt.X, pt.Y, 2, 2);   // to convert point to a geometry type
                RectangleGeometry geometry = new RectangleGeometry(fillRect);
                bool hit = false;
                // Slices are tested in ring order, and the first one that overlaps wins. The test
                // uses the outlines from the last RenderCore, so it matches what was drawn.
                for (int index = 0; index < this.pieRing.Slices.Count; index++)
                {
                    PieSlice slice = this.pieRing.Slices[index];
                    if (!this.ChartPlotSettingsCollection.Contains(slice.SliceKey)) continue;
                   
                   
                    SlicePlotSettings settings = (SlicePlotSettings)this.ChartPlotSettingsCollection[slice.SliceKey];

                    // FillContainsWithDetail returns Empty only when the small rectangle and the
                    // slice don't overlap at all.
                    IntersectionDetail ip = geometry.FillContainsWithDetail(slice.SliceGeometry);

                    if (ip != IntersectionDetail.Empty)
                    {
                        hit = true;
                        sa = ChartSensitiveArea.SeriesArea;
                        // notify the selection state between the elements of the chart
                        this.OnSelectionChanged(sa, settings, pressedKey);
                        break;
                    }
                }
                if (!hit)
                {
                    sa = ChartSensitiveArea.None;
                    // A miss inside the square is reported with null settings, exactly like a
                    // click outside the pie.
                    this.OnSelectionChanged(sa, null, pressedKey);

                }


            }
            else
            {
                sa = ChartSensitiveArea.None;
                this.OnSelectionChanged(sa, null, pressedKey);
            }

            return sa;
        }

        /// <summary>
        /// Processes the move while zoom rectangle core.
        /// </summary>
        /// <param name="pointBegin">The point begin.</param>
        /// <param name="pointEnd">The point end.</param>
        /// <returns>return true if success</returns>
        protected override bool ProcessMoveWhileZoomRectangleCore(Point pointBegin, Point pointEnd)
        {
            double xFrom = pointBegin.X;
            double yFrom = pointBegin.Y;

            double xTo = pointEnd.X;
            double yTo = pointEnd.Y;

            // The corners are normalized so that dragging in any direction gives a positive size.
            // Example: from (300, 50) to (100, 200) gives x 100 to 300 and y 50 to 200.
            if (xFrom > xTo)
            {
                double temp = xFrom;
                xFrom = xTo;
                xTo = temp;
            }
            if (yFrom > yTo)
            {
                double temp = yFrom;
                yFrom = yTo;
                yTo = temp;
            }
            // The rectangle is clamped to the chart area. With the area's right edge at 250, the
            // example above becomes x 100 to 250.
            if (xFrom < this.ChartArea.Left) xFrom = this.ChartArea.Left;
            if (yFrom < this.ChartArea.Top) yFrom = this.ChartArea.Top;
            if (xTo > this.ChartArea.Right) xTo = this.ChartArea.Right;
            if (yTo > this.ChartArea.Bottom) yTo = this.ChartArea.Bottom;

            // Math.Max keeps the size at least 0 when the drag lies entirely outside the area.
            this.ZoomRect = new Rect(xFrom, yFrom, Math.Max(xTo - xFrom, 0), Math.Max(yTo - yFrom, 0));
            return true;

        }

        /// <summary>
        /// Processes the zoom rectangle core.
        /// </summary>
        /// <param name="pt">The pt.</param>
        /// <param name="zoomRect">The zoom rect.</param>
        protected override void ProcessZoomRectangleCore(Point pt, Rect zoomRect)
        {
            // Nothing happens without data, with an empty or flat rectangle, or when the point
            // falls outside the pie's bounding square.
            if (this.ChartDataSeriesCollection.Count == 0) return;

            if (zoomRect.IsEmpty || zoomRect.Width == 0 || zoomRect.Height == 0) return;

            Point center = this.GetCenter();
            double radius = this.GetRadius();

            Point rectTopLeft = center;
            rectTopLeft.Offset(-radius, -radius);
            Rect pieCircle = new Rect(rectTopLeft.X, rectTopLeft.Y, 2 * radius, 2 * radius);
            pt.Offset(-this.PanTransform.X, -this.PanTransform.Y);
            if (pieCircle.Contains(pt) == false) return;

            // Each factor is how many times the rectangle fits into the plotting area. Example: a
            // 400 by 300 area with a 100 by 75 rectangle gives 4 on both axes, multiplied with any
            // existing zoom.
            double horzZoom = this.PlottingArea.Width / zoomRect.Width;
            double vertZoom = this.PlottingArea.Height / zoomRect.Height;

            Point plottingCenter = new Point(PlottingArea.Left + this.PlottingArea.Width / 2, PlottingArea.Top + this.PlottingArea.Height / 2);
            // The pan is subtracted so the rectangle's center is measured in the same unpanned
            // coordinates as the plotting center.
            Point zoomCenter = new Point(zoomRect.Left - this.PanTransform.X + zoomRect.Width / 2, zoomRect.Top - this.PanTransform.Y + zoomRect.Height / 2);

            // The offset from the rectangle's center to the area's center is rescaled from the old
            // zoom to the new one. Example: area center (200, 150), rectangle center (150, 100),
            // old zoom 1, new zoom 4 gives an offset of 50, 50, which becomes 200, 200.
            double dx = plottingCenter.X - zoomCenter.X;
            double dy = plottingCenter.Y - zoomCenter.Y;

            // we must take into consideration previous zooms
            dx /= this.ZoomX;
            dy /= this.ZoomY;

            // set the new zoom
            this.SetZoom(this.ZoomX * horzZoom, this.ZoomY * vertZoom);

            this.ProcessZoomChangedCore();

            // re-are the offset again
            dx *= this.ZoomX;
            dy *= this.ZoomY;

            // The pan is zeroed first so the computed offset is applied from zero and not added to
            // the old pan.
            this.PanTransform.X = 0;
            this.PanTransform.Y = 0;

            this.ProcessPanning(dx, dy);

            this.IsDirty = true;
        }

        /// <summary>
        /// Ends the zoom rectangle core.
        /// </summary>
        /// <param name="pt">The pt.</param>
        protected override void EndZoomRectangleCore(Point pt)
        {
            // A release inside the chart area resets the zoom to 1 on both axes; a release outside
            // leaves the zoom as it is.
            if (this.ChartArea.Contains(pt) == false) return;

            this.SetZoom(1, 1);
            this.IsDirty = true;
        }

        /// <summary>
        /// Inits the chart from plot settings collection core.
        /// </summary>
        /// <param name="p">The p.</param>
        protected override void InitFromPlotSettingsCollectionCore(PlotSettingsCollection p)
        {
            PlotSettingsCollection plots = this.ChartPlotSettingsCollection;
            // A collection whose first entry is not a pie is ignored without notification. A null
            // or empty collection passes this check, changes nothing, and still raises
            // DataChanged.
            if (p != null && p.Count != 0 && p[0].ChartType != ChartType.Pie) return;

            // Settings are matched by key. Entries in p without a matching existing key are
            // ignored, and SliceColor, Visible and Selected are not copied.
            foreach (PlotSettings oldSettings_ in plots)
            {
                string key = oldSettings_.Key;
                SlicePlotSettings oldSettings = (SlicePlotSettings)oldSettings_;
                if (p != null && p.Contains(key))
                {
                    SlicePlotSettings newSettings = p[key] as SlicePlotSettings;
                    if (newSettings != null)
                    {
                        oldSettings.Key = newSettings.Key;
                        oldSettings.Name = newSettings.Name;
                        oldSettings.ShowValues = newSettings.ShowValues;
                        oldSettings.AreaAppearanceOpacity = newSettings.AreaAppearanceOpacity;
                        oldSettings.SliceFillStyle = newSettings.SliceFillStyle;
                        oldSettings.SelectedPieValuesTextDirection = newSettings.SelectedPieValuesTextDirection;
                        oldSettings.ShowSeriesName = newSettings.ShowSeriesName;
                        oldSettings.ShowSeriesPercentage = newSettings.ShowSeriesPercentage;
                    }
                    
                }
            }

            OnPropertyChanged("DataChanged");
        }

        /// <summary>
        /// Copies all plot chart properties to the clone Chart instance.
        /// </summary>
        /// <param name="c">Cloned chart instance.</param>
        protected override void CopyCore(ref Chart c)
        {
            // A null target is replaced by a new pie chart with an empty area, so callers can pass
            // null to get a fresh copy.
            if (c == null)
            {
                c = new PieChart(Rect.Empty);
            }

            PieChart clone = c as PieChart;
            // The base copy runs first, and the pie-specific fields are then copied over it.
            base.CopyCore(ref c);

            // The ring, the data series and the plot settings are each copied through their own
            // Clone, not shared by reference.
            clone.pieRing = pieRing.Clone() as PieRing;
            clone.pieStartAngle = pieStartAngle;
            clone.pieExplosion = pieExplosion;
            clone.pieRadius = pieRadius;
            clone.selectedTextDirection = this.selectedTextDirection;
            
          
            clone.maximumNumberSlicesForDrawing = maximumNumberSlicesForDrawing;
            // re-build ChartDataSeriesCollection 
            clone.ChartDataSeriesCollection = new DataSeriesCollection();
            foreach (DataSeries ds in this.ChartDataSeriesCollection)
            {
                DataSeries dsClone = ds.Clone() as DataSeries;
                clone.ChartDataSeriesCollection.Add(dsClone);
            }
            clone.ChartPlotSettingsCollection = new PlotSettingsCollection();
            if (this.ChartPlotSettingsCollection != null && this.ChartPlotSettingsCollection.Count > 0)
            {
                foreach (SlicePlotSettings plotSettings in this.ChartPlotSettingsCollection)
                {
                    SlicePlotSettings plotClone = plotSettings.Clone() as SlicePlotSettings;
                    clone.ChartPlotSettingsCollection.Add(plotClone);
                }
            }
            else
            {
                // When there are no settings to copy, the clone builds its slices and settings
                // from its chartable source instead.
                clone.ProcessChartableData();
            }

            clone.UpdateChildRectanglesCore();
            // The clone always ends with no plot selected, whatever was selected in the source.
            clone.DeselectAllPlots();
           
        }

        /// <summary>
        /// Processes the pan.
        /// </summary>
        /// <param name="panTransform">The pan transform.</param>
        protected override void ProcessPanCore(TranslateTransform panTransform)
        {

            // The pan is limited to a quarter of how far the pie's diameter exceeds the chart
            // area, and to 0 when the pie fits. Example: radius 300 in a 400-wide area gives 0.25
            // * (600 - 400) = 50, so X is kept between -50 and 50.
            double radius = this.GetRadius();
            double diffWidth = 0.25 * (2 * radius - this.ChartArea.Width);
            double diffHeight = 0.25 * (2 * radius - this.ChartArea.Height);

            diffWidth = Math.Max(diffWidth, 0);
            diffHeight = Math.Max(diffHeight, 0);

            this.PanTransform.X = Math.Min(diffWidth, this.PanTransform.X);
            this.PanTransform.X = Math.Max(-diffWidth, this.PanTransform.X);

            this.PanTransform.Y = Math.Min(diffHeight, this.PanTransform.Y);
            this.PanTransform.Y = Math.Max(-diffHeight, this.PanTransform.Y);

        }

        /// <summary>
        /// Processes the zoom changed core.
        /// </summary>
        protected override void ProcessZoomChangedCore()
        {
        }

        /// <summary>
        /// Gets the property.
        /// </summary>
        /// <param name="propertyName">Name of the property.</param>
        protected override object GetPropertyCore(string propertyName)
        {
            // An unknown name returns null.
            object value = null;

            switch (propertyName)
            {
                case "PieExplosion":
                     value = this.PieExplosion;
                    break;
                case "PieStartAngle":
                    value = this.PieStartAngle;
                    break;
                case "PieRadius":
                    value = this.PieRadius;
                    break;
                case "SelectedTextDirection":
                    // The field is read directly; it holds the same value that the property
                    // returns.
                    value = this.selectedTextDirection;
                    break;                
                default:
                    break;
            }

            return value;
        }

        /// <summary>
        /// Sets the property.
        /// </summary>
        /// <param name="propertyName">Name of the property.</param>
        /// <param name="value">The value.</param>
        protected override void SetPropertyCore(string propertyName, object value)
        {
            // Each cast unboxes the value, so it must be boxed as exactly that type. A boxed int
            // passed for a double property throws InvalidCastException.
            switch (propertyName)
            {
                case "PieExplosion":
                     this.PieExplosion = (double)value;
                    break;
                case "PieStartAngle":
                    this.PieStartAngle = (double)value;
                    break;
                case "PieRadius":
                    this.PieRadius = (double)value;
                    break;
                // Both names are accepted and the property setter is used, so the layout is
                // updated and the change is notified.
                case "SelectedTextDirection":
                // Both names go through the SelectedTextDirection property setter.
                case "SelectedPieValuesTextDirection":
                    this.SelectedTextDirection = (PieValuesTextPosition)value;
                    break;                
                case "SeriesColor":
                    if (this.ChartPlotSettingsCollection != null)
                    {
                        for (int i = 0; i < ChartPlotSettingsCollection.Count; i++)
                        {
                            SlicePlotSettings oldSettings = (SlicePlotSettings)this.ChartPlotSettingsCollection[i];
                            // When SelSensitiveArea is not the series area, every slice gets the
                            // brush; otherwise only the selected slices do.
                            if (SelSensitiveArea != ChartSensitiveArea.SeriesArea ||
                                (SelSensitiveArea == ChartSensitiveArea.SeriesArea && oldSettings.Selected == true))
                            {
                                oldSettings.SliceColor = (Brush)value;
                            }
                        }
                    }                    
                    break;
                default:
                    break;
            }
        }


        /// <summary>
        /// Updates the slices geometry.
        /// </summary>
        /// <param name="slice">The slice.</param>
        /// <param name="currentSum">The current sum.</param>
        private void UpdateSlicesGeometry(PieSlice slice, double currentSum)
        {
            double _currentSum = currentSum;

            // remember this 
            Point center = this.GetCenter();
            double radius = this.GetRadius();
            // The slice radius shrinks by half the explosion percentage. Example: a radius of 200
            // with explosion 20 becomes 200 - 20 / 2 * 200 / 100 = 180.
            radius -= this.pieExplosion / 2.0 * radius / 100.0;

            double percentComplete = 0.0;
            // Angles come from the share of the total already used. Example: a total of 200 with a
            // current sum of 50 and a slice of 50 gives a start of 25 percent, or 90 degrees, and
            // an end of 50 percent, or 180 degrees. A zero total leaves every slice at 0 degrees.
            if (this.pieRing.SumOfSlices != 0) percentComplete = _currentSum / (this.pieRing.SumOfSlices / 100);
            double startAngle = 3.6 * percentComplete;

            _currentSum += Math.Abs(ChartValuesConverters.ObjectToDouble(slice.SliceValue));

            percentComplete = 0.0;
            if (this.pieRing.SumOfSlices != 0) percentComplete = _currentSum / (this.pieRing.SumOfSlices / 100);
            double endAngle = 3.6 * percentComplete;

            startAngle += this.pieStartAngle;
            endAngle += this.pieStartAngle;


            // compute pie slice elements
            Point centerPoint = ComputeCartesianCoordinate(startAngle + (endAngle - startAngle) / 2, this.GetRadius() - radius);
            centerPoint.Offset(center.X, center.Y);

            Point midPoint = new Point();
            // check if pie slice is actually a circle
            if (Math.Abs(endAngle - startAngle) >= 359.99)
            {
                // This case applies when the start angle is already a full turn, as with a start
                // angle of 360, and it maps the circle back to 0 to 360.
                if (endAngle == 720 && startAngle >= 359.99)
                {
                    startAngle = 0;
                    endAngle = 360;
                }
                // The mid point lies at half the end angle; for 0 to 360 that is 180, the bottom
                // of the circle.
                midPoint = ComputeCartesianCoordinate(endAngle / 2, radius);
                midPoint.Offset(centerPoint.X, centerPoint.Y);
            }

            slice.StartAngle = startAngle;
            slice.EndAngle = endAngle;
            slice.InnerRadius = 0;
            slice.OuterRadius = radius;
            slice.CenterPoint = centerPoint;


            Point startPoint = ComputeCartesianCoordinate(startAngle, radius);
            startPoint.Offset(centerPoint.X, centerPoint.Y);

            Point endPoint = ComputeCartesianCoordinate(endAngle, radius);
            endPoint.Offset(centerPoint.X, centerPoint.Y);

            Size arcRadius = new Size(radius, radius);

            // The large-arc flag tells the arc segment to take the long way round when a slice
            // spans more than half the circle.
            bool isLargeArc = (endAngle - startAngle) > 180;
            // fill the geometry object with the pie slice outline

            StreamGeometry sg = new StreamGeometry();
            using (StreamGeometryContext ctx = sg.Open())
            {
                // The outline runs from the tip to the arc start, clockwise along the arc, and
                // back to the tip; the figure is filled and left open.
                ctx.BeginFigure(centerPoint, true, false);
                ctx.LineTo(startPoint, true, false);
                if (Math.Abs(endAngle - startAngle) >= 359.99)
                {
                    isLargeArc = (endAngle / 2 - startAngle) > 180 && endAngle / 2 > 180;
                    ctx.ArcTo(midPoint, arcRadius, 0, isLargeArc, SweepDirection.Clockwise, true, false);
                    isLargeArc = (endAngle - endAngle / 2) > 180 && endAngle / 2 > 180;
                }
                ctx.ArcTo(endPoint, arcRadius, 0, isLargeArc, SweepDirection.Clockwise, true, false);

                ctx.LineTo(centerPoint, true, false);
            }
            slice.SliceGeometry = sg;

            GeometryGroup gg = new GeometryGroup();
            // The handle dots have a fixed radius of 3 pixels and sit at the tip and at both arc
            // ends. RenderCore draws them for selected slices.
            gg.Children.Add(new EllipseGeometry(centerPoint, 3, 3));
            gg.Children.Add(new EllipseGeometry(startPoint, 3, 3));
            gg.Children.Add(new EllipseGeometry(endPoint, 3, 3));
            slice.SliceHandleGeometry = gg;

        }

        /// <summary>
        /// Draws the text of the slice.
        /// </summary>
        /// <param name="dc">The Drawing Context</param>
        /// <param name="slice">Slice to be drawn.</param>
        /// <param name="settings">The settings.</param>
        private void DrawSliceText(DrawingContext dc, PieSlice slice, SlicePlotSettings settings)
        {
            
            // Nothing is drawn unless at least one of name, value or percentage is enabled.
            if ((settings.ShowValues == false) && settings.ShowSeriesPercentage == false && settings.ShowSeriesName == false) return;

            CultureInfo cultureInfo = CultureInfo.CurrentCulture;

            // The first character of the current culture's list separator joins the label parts.
            char listSeparator = cultureInfo.TextInfo.ListSeparator.ToCharArray()[0];
            
            Point center = this.GetCenter();

            // A DBNull value gets no label.
            if (slice.SliceValue.GetType() == typeof(DBNull)) return;
            double value = ChartValuesConverters.ObjectToDouble(slice.SliceValue);

            double percentValue = 0.0;
            // The percentage is taken from absolute values: with a total of 200, a value of -50
            // shows 25.
            if (pieRing.SumOfSlices != 0) percentValue = Math.Abs((value / (this.pieRing.SumOfSlices / 100)));

            // Rounding uses DecimalPlaces and rounds halves away from zero, so 12.345 to two
            // places gives 12.35.
            if(settings.AutoFixDecimalPlaces == false)
            {
                percentValue = Math.Round(percentValue, settings.DecimalPlaces, MidpointRounding.AwayFromZero);
                value = Math.Round(value, settings.DecimalPlaces, MidpointRounding.AwayFromZero);
            }
            FormattedText text;
            Point textPoint;
            string str = string.Empty;
            // The label parts are joined in the order name, value, percentage. Example: name A,
            // value 25 and percentage 12.5, with a comma separator and a plain numeric format,
            // give "A , 25 , 12.5 %".
            if (settings.ShowSeriesName == true)
            {
                str = settings.Name + " ";
            }
            if (settings.ShowValues == true)
            {
                if (str.Length > 0) str += listSeparator + " ";
                str = str + value.ToString(settings.FormatValuesDisplay) + " ";
            }
            if (settings.ShowSeriesPercentage == true)
            {
                if (str.Length > 0) str += listSeparator + " ";
                str = str + percentValue.ToString(settings.FormatValuesDisplay) + " %";
            }
            text = new FormattedText(str, System.Globalization.CultureInfo.CurrentCulture, FlowDirection.LeftToRight,
                    this.ChartTypefaceFont.Typeface, this.ChartTypefaceFont.FontSize, this.ChartTypefaceFont.Color);

            // The label angle is the slice's bisector, the same direction in which explosion moves
            // the slice.
            double valueAngle = slice.StartAngle + (slice.EndAngle - slice.StartAngle) / 2;

            if (settings.SelectedPieValuesTextDirection == PieValuesTextPosition.Center)
            {

                // In the center position the text sits halfway out along the bisector and is moved
                // left by up to half its width. The move is limited to half the width of the chord
                // at that radius.
                textPoint = ComputeCartesianCoordinate(valueAngle, (slice.OuterRadius / 2));
                textPoint.Offset(slice.CenterPoint.X, slice.CenterPoint.Y);

                Point arcPoint1 = ComputeCartesianCoordinate(slice.StartAngle, slice.OuterRadius / 2);
                arcPoint1.Offset(slice.CenterPoint.X, slice.CenterPoint.Y);
                Point arcPoint2 = ComputeCartesianCoordinate(slice.EndAngle, slice.OuterRadius / 2);
                arcPoint2.Offset(slice.CenterPoint.X, slice.CenterPoint.Y);
                double arcWidth = Math.Abs(arcPoint2.X - textPoint.X) + Math.Abs(arcPoint1.X - textPoint.X);
                textPoint.Offset(-Math.Min(arcWidth / 2, text.Width / 2), 0);

                arcPoint1 = ComputeCartesianCoordinate(slice.StartAngle, slice.OuterRadius);
                arcPoint1.Offset(slice.CenterPoint.X, slice.CenterPoint.Y);
                arcPoint2 = ComputeCartesianCoordinate(slice.EndAngle, slice.OuterRadius);
                arcPoint2.Offset(slice.CenterPoint.X, slice.CenterPoint.Y);
                // The wrap width is the larger horizontal distance from the text start to the
                // outer arc ends, which keeps long labels roughly within the slice.
                text.MaxTextWidth = Math.Max(Math.Abs(arcPoint1.X - textPoint.X), Math.Abs(arcPoint2.X - textPoint.X));
            }
            else if (settings.SelectedPieValuesTextDirection == PieValuesTextPosition.Inside)
            {
                // In the inside position the text sits two thirds of the way out, but relative to
                // the chart center, so explosion does not move it.
                textPoint = ComputeCartesianCoordinate(valueAngle, (2 * slice.OuterRadius / 3));
                textPoint.Offset(center.X - text.Width / 2, center.Y);                                
            }
            else
            {
                Point slicePunct = ComputeCartesianCoordinate(slice.StartAngle + (slice.EndAngle - slice.StartAngle) / 2, slice.OuterRadius);
                slicePunct.Offset(slice.CenterPoint.X, slice.CenterPoint.Y);
                // define text direction

                Point interPunct = new Point(slicePunct.X, slicePunct.Y);
                textPoint = new Point(slicePunct.X, slicePunct.Y);
                double newInterpunctX = slicePunct.X;
                double newInterpunctY = slicePunct.Y;
                Point parallelPunct;
                // In the outside position a leader line runs from the arc midpoint. When the chart
                // is at least as wide as it is tall, the leader goes sideways; otherwise it goes
                // up or down.
                if (this.ChartArea.Width >= this.ChartArea.Height)
                {
                    if (slicePunct.X > slice.CenterPoint.X)
                    {
                        parallelPunct = ComputeCartesianCoordinate(90, slice.OuterRadius);
                        parallelPunct.Offset(slice.CenterPoint.X, slice.CenterPoint.Y);
                        // The leader extends by half the gap between the pie's rightmost point and
                        // the chart edge, and by at most 20 pixels. The left side mirrors this.
                        double extra = (this.ChartArea.TopRight.X - parallelPunct.X) * 0.5;
                        if (extra > 20)
                            extra = 20;
                        newInterpunctX += extra;
                    }
                    else
                    {
                        parallelPunct = ComputeCartesianCoordinate(270, slice.OuterRadius);
                        parallelPunct.Offset(slice.CenterPoint.X, slice.CenterPoint.Y);
                        double extra = (parallelPunct.X - this.ChartArea.TopLeft.X) * 0.5;
                        if (extra > 20)
                            extra = 20;
                        newInterpunctX -= extra;
                    }
                    // test direction of text
                    interPunct = new Point(newInterpunctX, newInterpunctY);
                    // Labels on the right start at the leader end, and labels on the left end
                    // there; both are raised 7 pixels.
                    if (interPunct.X >= slice.CenterPoint.X)
                    {
                        textPoint = new Point(newInterpunctX, newInterpunctY - 7);
                        // Text that would cross the right edge is wrapped to the remaining width,
                        // but never to less than 1.
                        if (newInterpunctX + text.Width > this.ChartArea.Right)
                        {
                            if (newInterpunctX > slice.CenterPoint.X)
                            {
                                double val = this.ChartArea.Right - newInterpunctX;
                                text.MaxTextWidth = Math.Max(val, 1);
                            }
                        }
                    }
                    else
                    {
                        // A left label that would start before the chart edge is moved to the edge
                        // and wrapped to the space left.
                        textPoint = new Point(newInterpunctX - text.Width, newInterpunctY - 7);
                        if (textPoint.X < this.ChartArea.Left)
                        {
                            textPoint = new Point(this.ChartArea.Left, newInterpunctY - 7);
                            double val = newInterpunctX - this.ChartArea.Left;
                            text.MaxTextWidth = Math.Max(val, 1);
                        }
                    }
                    // Text that would run below the chart area is cut to the remaining height, but
                    // never to less than 1.
                    if (textPoint.Y + text.Height > this.ChartArea.BottomLeft.Y)
                    {
                        double val = this.ChartArea.BottomLeft.Y - textPoint.Y;
                        text.MaxTextHeight = Math.Max(val, 1);
                    }

                }
                else
                {
                    // In tall charts, labels above the tip go upward and labels below go downward.
                    // The leader length is based on the gap to the top or bottom edge minus one
                    // font height, and is capped at 20.
                    if (slicePunct.Y < slice.CenterPoint.Y)
                    {
                        parallelPunct = ComputeCartesianCoordinate(0, slice.OuterRadius);
                        parallelPunct.Offset(slice.CenterPoint.X, slice.CenterPoint.Y);
                        // The extra length is half the space between the pie's top point, less one
                        // font height, and the top of the chart area.
                        double extra = ((parallelPunct.Y - this.ChartTypefaceFont.FontSize - this.ChartArea.TopRight.Y) * 0.5);
                        if (extra > 20)
                            extra = 20;
                        newInterpunctY -= extra;
                        textPoint = new Point(newInterpunctX - 5, newInterpunctY - text.Height);
                    }
                    else
                    {
                        parallelPunct = ComputeCartesianCoordinate(180, slice.OuterRadius);
                        parallelPunct.Offset(slice.CenterPoint.X, slice.CenterPoint.Y);
                        double extra = (this.ChartArea.BottomLeft.Y - parallelPunct.Y - this.ChartTypefaceFont.FontSize) * 0.5;
                        if (extra > 20)
                            extra = 20;
                        newInterpunctY += extra;
                        textPoint = new Point(newInterpunctX - 5, newInterpunctY);
                    }

                    // test direction of text
                    interPunct = new Point(newInterpunctX, newInterpunctY);

                    // The same edge wrapping as in the wide case is applied on the right and at
                    // the bottom.
                    if (textPoint.X + text.Width > this.ChartArea.Right)
                    {
                        double newWidth = this.ChartArea.Right - textPoint.X ;
                        text.MaxTextWidth = Math.Max(newWidth, 1);
                    }
                    if (textPoint.Y + text.Height > this.ChartArea.BottomLeft.Y)
                    {
                        double newHeight = this.ChartArea.BottomLeft.Y - textPoint.Y;
                        text.MaxTextHeight = Math.Max(newHeight, 1);
                    }
                }

                // draw point to text connection
                dc.DrawLine(new Pen(Brushes.White, 1), slicePunct, interPunct);
            }

            // The text is drawn after any leader line, so it overlaps the line's end.
            dc.DrawText(text, textPoint);

        }

        /// <summary>
        /// Inits the plot settings.
        /// </summary>
        private void InitPlotSettings()
        {
            // Only the first series is used, and it must be a MultipleColorDataSeries; otherwise
            // the existing slices and settings stay as they are.
            ChartDataSeriesCollection = Chartable.GetDataSeriesCollection();

            if (this.ChartDataSeriesCollection == null || this.ChartDataSeriesCollection.Count == 0) return;
            DataSeries ds = this.ChartDataSeriesCollection[0];
            
            if (ds.Values == null || ds.Values.Count == 0) return;
            
            MultipleColorDataSeries mds = ds as MultipleColorDataSeries;
            if (mds == null) return;
            
            // The settings are cleared and the ring is replaced, so a rebuild never keeps slices
            // from earlier data.
            if (this.ChartPlotSettingsCollection != null)
                this.ChartPlotSettingsCollection.Clear();
            else
                this.ChartPlotSettingsCollection = new PlotSettingsCollection();

            this.pieRing.SumOfSlices = 0.0;
            this.pieRing = new PieRing();

            PieSlice newSlice = new PieSlice();
            // Values past the slice cap are ignored. Each category name serves as both the key and
            // the display name of its slice.
            for (int index = 0; index < Math.Min(ds.Values.Count, maximumNumberSlicesForDrawing); index++)
            {
                string key = mds.CategoryNames[index];
                string name = mds.CategoryNames[index];
                SlicePlotSettings settings = new SlicePlotSettings();
                // Null and DBNull values get no slice and no settings, and they take no angle.
                if (ds.Values[index] != null && ds.Values[index].GetType() != typeof(DBNull))
                {
                    settings.SliceColor = mds.ColorSchema[index];
                    Brush brush = settings.SliceColor;
                    // get a clone brush
                    settings.SliceColor = brush.CloneCurrentValue();
                    settings.SliceColor.Opacity = 0.5;
                    if(settings.SliceColor.CanFreeze) settings.SliceColor.Freeze();

                    newSlice = new PieSlice( ds.Values[index], null, null, key);
                    double value = ChartValuesConverters.ObjectToDouble(ds.Values[index]);
                   
                    // A NaN value is skipped, so it neither adds to the total nor gets a slice.
                    if (double.IsNaN(value) == false)
                    {
                        // The total is built from absolute values, which matches the running sums
                        // in RenderCore and UpdateSlicesGeometry, so the slices of positive and
                        // negative values together fill the circle.
                        pieRing.SumOfSlices += Math.Abs(value);
                        settings.ChartType = ChartType.Pie;
                        settings.PlotType = CategoryPlotType.Pie;
                        settings.Key = key;
                        settings.Name = name;
                        settings.Items.Add(newSlice);
                        pieRing.Slices.Add(newSlice);
                        this.ChartPlotSettingsCollection.Add(settings);
                    }
                }
            }            
        }

        #endregion

        #region Storage

        ///<inheritdoc />
        protected override void SaveToXmlCore(IXStorage st)
        {
            // The base values are written first, then the pie layout values, then the ring and one
            // entry per plot settings entry under Plots.
            base.SaveToXmlCore(st);

            st.SetElementValue("PieStartAngle", pieStartAngle);
            st.SetElementValue("PieExplosion", pieExplosion);
            st.SetElementValue("PieRadius", pieRadius);
            st.SetElementValue("SelectedTextDirection", selectedTextDirection);
            st.SetElementValue("MaximumNumberSlicesForDrawing", maximumNumberSlicesForDrawing);

            IXStorage xPieRing = st.AddElement("PieRing");
            pieRing.SaveToXml(xPieRing);

            IXStorage xPlots = st.AddElement("Plots");
            foreach (SlicePlotSettings p in this.ChartPlotSettingsCollection)
            {
                p.SaveToXml(xPlots);
            }
        }

        ///<inheritdoc />
        protected override void LoadFromXmlCore(IXStorage st)
        {
            base.LoadFromXmlCore(st);

            // Missing elements fall back to a start angle of 0, no explosion and a radius of 100
            // percent.
            pieStartAngle = st.GetElementValue("PieStartAngle", 0.0);
            pieExplosion = st.GetElementValue("PieExplosion", 0.0);
            pieRadius=st.GetElementValue("PieRadius", 100.0);
            // A missing or unreadable direction falls back to Outside.
            selectedTextDirection = PropertyConverter.GetEnumFromString<PieValuesTextPosition>(st.GetElementValue("SelectedTextDirection", "Outside"),
                PieValuesTextPosition.Outside);
            // An older file without a slice limit gets the default limit of 512.
            maximumNumberSlicesForDrawing = st.GetElementValue("MaximumNumberSlicesForDrawing", 512);

            IXStorage xPieRing = st.GetElement("PieRing");
            // Without a stored ring, the current ring is kept as it is.
            if (null != xPieRing)
            {
                pieRing.LoadFromXml(xPieRing);
            }

            // The settings are always cleared, so a file without Plots leaves the chart with no
            // plot settings.
            this.ChartPlotSettingsCollection.Clear();
            IXStorage xPlots = st.GetElement("Plots");
            if (null != xPlots)
            {
                foreach (IXStorage xp in xPlots.GetElements("PlotSettings"))
                {
                    SlicePlotSettings s = new SlicePlotSettings();
                    s.LoadFromXml(xp);
                    this.ChartPlotSettingsCollection.Add(s);
                }
            }
        }

        #endregion Storage
    }   
}
