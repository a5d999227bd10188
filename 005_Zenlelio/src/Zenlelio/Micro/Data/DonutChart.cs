/*
 * Draws data series as concentric donut rings, one ring of slices per non-empty series, and
 * handles selecting, zooming and panning over them. InitPlotSettings turns each series into a
 * PieRing and shares one SlicePlotSettings per category key across all rings. RenderCore then
 * walks every ring and calls UpdateSlicesGeometry with a running sum, which gives each slice its
 * angles, radii and outline before it is drawn. Hit testing reads the outlines that the last
 * render left on each slice, so a render must come first for clicks to find anything. The pan
 * transform is shared state: rendering draws under it, and hit testing and rectangle zoom subtract
 * it from the incoming point.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;

namespace Zenlelio.Micro.Data
{
    using System.Collections.Generic;

    /// <summary>
    /// Ring 0 is the outermost ring, and later rings sit inside it down to the hole. Center,
    /// radius, explosion and start angle come from the PieChart base through GetCenter, GetRadius,
    /// PieExplosion and PieStartAngle.
    /// </summary>
    public class DonutChart : PieChart
    {
        /// <summary>
        /// Rings in series order, each holding its slices and the sum of their absolute values.
        /// InitPlotSettings and LoadFromXmlCore rebuild the list, and CopyCore deep-copies it.
        /// </summary>
        private List<PieRing> pieRings = new List<PieRing>();
        /// <summary>
        /// Share of the full radius, in percent, left empty in the middle. UpdateSlicesGeometry
        /// turns it into dmin = size * radius / 100, so the default 10 with a radius of 200 leaves
        /// a hole of radius 20.
        /// </summary>
        private int donutHoleSize = 10;
        /// <summary>
        /// Caps how many values of one series become slices: with 512, values from index 512 on are
        /// ignored in InitPlotSettings. The cap is saved and loaded with the chart.
        /// </summary>
        private int maximumNumberSlicesForDrawing = 512;

        /// <summary>
        /// Rings stay empty until chartable data is processed, a copy is made or XML is loaded.
        /// </summary>
        public DonutChart(Rect rc)
            : base(rc)
        {
            this.InternalCanCustom = false;
        }

        #region public properties

        public int DonutHoleSize
        {
            get { return this.donutHoleSize; }
            set
            {
                // There is no range check. The value feeds the hole radius in UpdateSlicesGeometry
                // as a percentage of the chart radius.
                this.donutHoleSize = value;
                this.OnPropertyChanged("DonutHoleSize");
            }
        }

        #endregion public properties

        #region protected methods

        /// <summary>
        /// Does nothing until a Chartable is attached. InitPlotSettings reads the series collection
        /// again on its own and rebuilds rings and settings from it.
        /// </summary>
        protected override void ProcessChartableDataCore()
        {
            if (this.Chartable == null)
            {
                return;
            }

            this.ChartDataSeriesCollection = this.Chartable.GetDataSeriesCollection();
            this.InitPlotSettings();
        }

        /// <summary>
        /// Builds one legend entry per settings entry, in collection order, and returns what the
        /// legend container's Init returns. Each entry is cast to SlicePlotSettings, so the
        /// collection must hold only that type, which is what InitPlotSettings and LoadFromXmlCore
        /// put in it.
        /// </summary>
        protected override double UpdateChartLegendCore()
        {
            if (this.ChartPlotSettingsCollection == null || this.ChartPlotSettingsCollection.Count == 0)
            {
                return 0;
            }

            var names = new List<string>();
            var brushes = new List<Brush>();

            foreach (PlotSettings settings in this.ChartPlotSettingsCollection)
            {
                var ss = settings as SlicePlotSettings;
                names.Add(ss.Name);
                Brush fillBrush = ss.SliceColor;
                // SliceColor may have been frozen by InitPlotSettings, and a frozen brush cannot
                // take a new Opacity, so the opacity is set on a modifiable copy.
                Brush legendFillBrush = fillBrush.CloneCurrentValue();
                legendFillBrush.Opacity = ss.AreaAppearanceOpacity;
                brushes.Add(legendFillBrush);
            }

            return this.LegendContainer.Init(names, brushes);
        }

        /// <summary>
        /// Donut charts have no axis margins, so the whole chart area is used for plotting.
        /// </summary>
        protected override void UpdateChildRectanglesCore()
        {
            this.PlottingArea = this.ChartArea;
        }

        /// <summary>
        /// Draws the area frame, a left and a bottom border line and the optional image, then the
        /// slices in two passes. Unselected visible slices go first and selected ones after, so
        /// selected slices are drawn over the others. Both passes rebuild every slice's geometry as
        /// they go.
        /// </summary>
        protected override void RenderCore(DrawingContext dc)
        {
            var chartAreaBorderPen = new Pen(Brushes.Black, 1.0);

            Brush chartAreaBrush = Chart.CreateFillAppearance(this.ChartAreaColor, Brushes.Transparent, this.ChartAreaFillStyle);

            dc.DrawRectangle(chartAreaBrush, chartAreaBorderPen, this.ChartArea);

            // FindResource throws when the key is missing from the application resources, so the
            // Chart_ScaleStroke1 brush has to be defined there.
            var scaleStroke = System.Windows.Application.Current.FindResource("Chart_ScaleStroke1") as Brush;
            var axisborderPen = new Pen(scaleStroke, 1.0);

            dc.DrawLine(axisborderPen, this.ChartArea.TopLeft, this.ChartArea.BottomLeft);
            dc.DrawLine(axisborderPen, this.ChartArea.BottomLeft, this.ChartArea.BottomRight);

            if (this.VisibleImage)
            {
                dc.DrawImage(this.ImageSource, this.ChartArea);
            }

            // These early returns come before the transform and clip are pushed, which keeps the
            // two Pop calls at the end matched with two pushes.
            if (this.pieRings == null || this.pieRings.Count == 0)
            {
                return;
            }

            if (this.ChartArea.Height == 0 || this.ChartArea.Width == 0)
            {
                return;
            }

            // apply clip in order not to draw outside chart area
            Rect chartAreaRect = this.ChartArea;
            // The clip is pushed after the pan transform, so it is given in panned coordinates.
            // Shifting it by the negative pan puts it back on the chart area on screen. Example:
            // with PanTransform.X = 30 and ChartArea.Left = 0, the clip starts at -30, which the
            // transform moves back to 0.
            chartAreaRect.Offset(-this.PanTransform.X, -this.PanTransform.Y);

            dc.PushTransform(this.PanTransform);

            var chartAreaRectangleGeometry = new RectangleGeometry(chartAreaRect);

            dc.PushClip(chartAreaRectangleGeometry);

            var slicesBorderPen = new Pen(Brushes.Black, 1.0);

            // Geometry is rebuilt for every slice that has settings, even hidden or selected ones.
            // That keeps the running sum, and so each slice's start angle, the same as in the
            // second pass.
            for (int ringIndex = 0; ringIndex < this.pieRings.Count; ringIndex++)
            {
                PieRing ring = this.pieRings[ringIndex];

                // Running sum of the absolute values of the slices already placed in this ring; it
                // fixes where the next slice starts.
                double sum = 0;

                foreach (PieSlice slice in ring.Slices)
                {
                    string key = slice.SliceKey;

                    // A slice whose key is no longer in the settings collection is skipped
                    // entirely: it gets no new geometry and adds nothing to the running sum.
                    if (this.ChartPlotSettingsCollection.Contains(key))
                    {
                        // get current slice plot settings
                        PlotSettings settings = this.ChartPlotSettingsCollection[key];

                        if (settings != null)
                        {
                            // Called before the sum grows, so the slice starts where the previous
                            // one ended. Example: with a ring sum of 200 and earlier slices
                            // summing 50, the slice starts 90 degrees past PieStartAngle.
                            this.UpdateSlicesGeometry(ring, slice, ringIndex, sum);
                            // The absolute value is used, so a negative value still takes a
                            // positive share of the circle, matching the SumOfSlices built in
                            // InitPlotSettings.
                            sum += Math.Abs(ChartValuesConverters.ObjectToDouble(slice.SliceValue));

                            var donutSettings = (SlicePlotSettings)settings;

                            if (donutSettings != null && (donutSettings.Selected == false && donutSettings.Visible))
                            {
                                Brush ds = donutSettings.SliceColor;
                                // As in the legend, the shared SliceColor can be frozen, so the
                                // opacity goes on a copy.
                                Brush legendFillBrush = ds.CloneCurrentValue();
                                legendFillBrush.Opacity = donutSettings.AreaAppearanceOpacity;

                                Brush sectionFillBrush = Chart.CreateFillAppearance(legendFillBrush, Brushes.Transparent, donutSettings.SliceFillStyle);

                                dc.DrawGeometry(sectionFillBrush, slicesBorderPen, slice.SliceGeometry);

                                // display slice text
                                this.DrawSliceText(dc, ringIndex, slice, donutSettings);
                            }
                        }
                    }
                }
            }

            // process now the selected series
            if (this.SelectedSensitiveArea == ChartSensitiveArea.SeriesArea)
            {
                // Runs only while a series is selected. It recomputes the same geometry as the
                // first pass and draws the selected, visible slices with a dark gray border, their
                // labels and four blue handle dots.
                slicesBorderPen = new Pen(Brushes.DarkGray, 1.0);

                for (int ringIndex = 0; ringIndex < this.pieRings.Count; ringIndex++)
                {
                    PieRing ring = this.pieRings[ringIndex];

                    double sum = 0;

                    foreach (PieSlice slice in ring.Slices)
                    {
                        string key = slice.SliceKey;

                        if (this.ChartPlotSettingsCollection.Contains(key))
                        {
                            // get current slice plot settings
                            PlotSettings settings = this.ChartPlotSettingsCollection[key];

                            if (settings != null)
                            {
                                this.UpdateSlicesGeometry(ring, slice, ringIndex, sum);
                                sum += Math.Abs(ChartValuesConverters.ObjectToDouble(slice.SliceValue));

                                var donutSettings = (SlicePlotSettings)settings;

                                if (donutSettings != null && (donutSettings.Selected && donutSettings.Visible))
                                {
                                    // get the slice brush
                                    Brush ds = donutSettings.SliceColor;
                                    Brush legendFillBrush = ds.CloneCurrentValue();
                                    legendFillBrush.Opacity = donutSettings.AreaAppearanceOpacity;

                                    Brush sectionFillBrush = Chart.CreateFillAppearance(legendFillBrush, Brushes.Transparent, donutSettings.SliceFillStyle);

                                    dc.DrawGeometry(sectionFillBrush, slicesBorderPen, slice.SliceGeometry);

                                    // display slice text
                                    this.DrawSliceText(dc, ringIndex, slice, donutSettings);

                                    // process now the slice highlight geometry
                                    Geometry sliceHandleGeometry = slice.SliceHandleGeometry;
                                    // The handle geometry holds one small circle at each corner of
                                    // the slice, built in UpdateSlicesGeometry.
                                    if (sliceHandleGeometry != null)
                                    {
                                        Brush highlightSliceBrush = Brushes.Blue;

                                        dc.DrawGeometry(highlightSliceBrush, slicesBorderPen, sliceHandleGeometry);
                                    }
                                }
                            }
                        }
                    }
                }
            }

            // The first Pop removes the clip and the second the pan transform, in reverse order of
            // the pushes.
            dc.Pop();
            dc.Pop();
        }

        /// <summary>
        /// Marks every entry whose key matches and leaves other selections as they are. Selections
        /// therefore add up until DeselectAllPlotsCore clears them.
        /// </summary>
        protected override void SelectPlotCore(string key)
        {
            foreach (PlotSettings plotSettings in this.ChartPlotSettingsCollection)
            {
                if (plotSettings.Key.Equals(key))
                {
                    plotSettings.Selected = true;
                }
            }
        }

        protected override void DeselectAllPlotsCore()
        {
            foreach (PlotSettings plotSettings in this.ChartPlotSettingsCollection)
            {
                plotSettings.Selected = false;
            }
        }

        /// <summary>
        /// Mouse moves never report a sensitive area; selection happens only through
        /// ProcessHitTestCore.
        /// </summary>
        protected override ChartSensitiveArea ProcessMouseMoveCore(Point pt)
        {
            // no sensitive areas in donut chart
            return ChartSensitiveArea.None;
        }

        /// <summary>
        /// Copies display options from p onto the entries of this chart that have the same key.
        /// Keys in p that this chart lacks are ignored, and colors, visibility and selection are
        /// not copied. The type check looks only at the first entry of p.
        /// </summary>
        protected override void InitFromPlotSettingsCollectionCore(PlotSettingsCollection p)
        {
            if (p != null && p.Count != 0 && p[0].ChartType != ChartType.Donut)
            {
                return;
            }

            foreach (PlotSettings ds in this.ChartPlotSettingsCollection)
            {
                string dsKey = ds.Key;

                // get the current element
                var currentSettings = (SlicePlotSettings)ds;

                // for the current element we update the settings
                // from the source collection
                if (p.Contains(dsKey))
                {
                    // get the source element
                    var sourceSettings = p[dsKey] as SlicePlotSettings;

                    if (sourceSettings != null)
                    {
                        currentSettings.Key = sourceSettings.Key;
                        currentSettings.Name = sourceSettings.Name;

                        currentSettings.Key = sourceSettings.Key;
                        currentSettings.ShowValues = sourceSettings.ShowValues;
                        currentSettings.AreaAppearanceOpacity = sourceSettings.AreaAppearanceOpacity;
                        currentSettings.SliceFillStyle = sourceSettings.SliceFillStyle;
                        currentSettings.SelectedPieValuesTextDirection = sourceSettings.SelectedPieValuesTextDirection;
                        currentSettings.ShowSeriesName = sourceSettings.ShowSeriesName;
                        currentSettings.ShowSeriesPercentage = sourceSettings.ShowSeriesPercentage;
                    }
                }
            }

            // Raised even when no entry matched.
            this.OnPropertyChanged("DataChanged");
        }

        /// <summary>
        /// Builds a deep copy in which rings, data series and plot settings are cloned rather than
        /// shared. The copy ends with its plotting area set and nothing selected.
        /// </summary>
        protected override void CopyCore(ref Chart c)
        {
            c = new DonutChart(Rect.Empty);
            base.CopyCore(ref c);
            var p = c as DonutChart;
            p.donutHoleSize = this.donutHoleSize;
            p.maximumNumberSlicesForDrawing = this.maximumNumberSlicesForDrawing;
            // The clone gets its own rings and slices, so geometry computed while rendering one
            // chart does not change the shapes the other chart uses for hit testing.
            p.pieRings = new List<PieRing>();
            foreach (PieRing ring in this.pieRings)
            {
                p.pieRings.Add(ring.Clone() as PieRing);
            }

            // copy the data series collection
            p.ChartDataSeriesCollection = new DataSeriesCollection();
            foreach (DataSeries ds in this.ChartDataSeriesCollection)
            {
                var dataseries = ds.Clone() as DataSeries;
                p.ChartDataSeriesCollection.Add(dataseries);
            }

            // clone plot settings collection
            p.ChartPlotSettingsCollection = new PlotSettingsCollection();
            if (this.ChartPlotSettingsCollection != null && this.ChartPlotSettingsCollection.Count > 0)
            {
                foreach (SlicePlotSettings ds in this.ChartPlotSettingsCollection)
                {
                    var newps = ds.Clone() as SlicePlotSettings;

                    p.ChartPlotSettingsCollection.Add(newps);
                }
            }
            else
            {
                // With no settings to clone, the clone builds its settings through
                // ProcessChartableData instead.
                p.ProcessChartableData();
            }

            p.UpdateChildRectanglesCore();
            // A clone starts with no slice selected, whatever the source had.
            p.DeselectAllPlots();
        }

        /// <summary>
        /// Acts only in Select mode, and there every path calls OnSelectionChanged exactly once. It
        /// passes the settings of the first slice hit, or null when the point misses all slices,
        /// lies outside the donut's bounding square, or hits a slice whose key has no settings.
        /// Rings are searched from index 0, the outermost.
        /// </summary>
        protected override ChartSensitiveArea ProcessHitTestCore(Point pt, Key pressedKey)
        {
            // donut chart only reacts in selecting a datapoint (slice)
            if (this.OpMode != ChartOperationModes.Select)
            {
                return ChartSensitiveArea.None;
            }

            var retArea = ChartSensitiveArea.None;

            // Slices are drawn with the pan transform, so the point is moved back into unpanned
            // coordinates before it is tested.
            pt.Offset(-this.PanTransform.X, -this.PanTransform.Y);

            Point center = this.GetCenter();
            double radius = this.GetRadius();

            // compute a rect for the content radius
            Point topLeft = center;
            topLeft.Offset(-radius, -radius);
            // Bounding square of the full circle, center plus or minus radius. Points outside it
            // cannot be on a slice, so the per-slice geometry tests are skipped.
            var contentRadiusRect = new Rect(topLeft.X, topLeft.Y, 2 * radius, 2 * radius);

            if (contentRadiusRect.Contains(pt))
            {
                // The point is widened into a 2 by 2 rectangle with its top left at the point, so
                // the test looks for overlap with the slice rather than exact containment.
                var pointHitTestRect = new Rect(pt.X, pt.Y, 2, 2);
                var hitTestRectGeometry = new RectangleGeometry(pointHitTestRect);
                bool found = false;

                foreach (PieRing pieRing in this.pieRings)
                {
                    string selectedKey = string.Empty;

                    for (int i = 0; i < pieRing.Slices.Count; i++)
                    {
                        // Uses the geometry that the last render stored on the slice, so the
                        // result matches what was last drawn, not the current data.
                        IntersectionDetail hit = hitTestRectGeometry.FillContainsWithDetail(pieRing.Slices[i].SliceGeometry);

                        // Any overlap counts, whether partial intersection or containment either
                        // way.
                        if (hit != IntersectionDetail.Empty)
                        {
                            found = true;
                            selectedKey = pieRing.Slices[i].SliceKey;
                        }

                        if (found)
                        {
                            break;
                        }
                    }

                    // Stops at the first ring with a hit, so an outer ring wins over the rings
                    // inside it.
                    if (found)
                    {
                        // A hit slice whose key is empty or missing from the settings deselects,
                        // just like a miss.
                        if (!string.IsNullOrEmpty(selectedKey) && this.ChartPlotSettingsCollection.Contains(selectedKey))
                        {
                            retArea = ChartSensitiveArea.SeriesArea;
                            this.OnSelectionChanged(retArea, this.ChartPlotSettingsCollection[selectedKey], pressedKey);
                        }
                        else
                        {
                            retArea = ChartSensitiveArea.None;
                            this.OnSelectionChanged(retArea, null, pressedKey);
                        }

                        break;
                    }
                }

                if (!found)
                {
                    retArea = ChartSensitiveArea.None;
                    this.OnSelectionChanged(retArea, null, pressedKey);
                }
            }
            else
            {
                retArea = ChartSensitiveArea.None;
                this.OnSelectionChanged(retArea, null, pressedKey);
            }

            return retArea;
        }

        /// <summary>
        /// Sorts the corners so the rectangle is valid whichever way the drag went, then clips it
        /// to the chart area. Example: begin (300, 50), end (100, 200), with the area 250 wide from
        /// 0, gives x0 = 100 and x1 clamped to 250, so ZoomRect is (100, 50, 150, 150). A drag
        /// fully outside gives zero width or height through Math.Max.
        /// </summary>
        protected override bool ProcessMoveWhileZoomRectangleCore(Point pointBegin, Point pointEnd)
        {
            double x0 = pointBegin.X;
            double y0 = pointBegin.Y;
            double x1 = pointEnd.X;
            double y1 = pointEnd.Y;
            if (x0 > x1)
            {
                double dtmp = x0;
                x0 = x1;
                x1 = dtmp;
            }

            if (y0 > y1)
            {
                double dtmp = y0;
                y0 = y1;
                y1 = dtmp;
            }

            if (x0 < this.ChartArea.Left)
            {
                x0 = this.ChartArea.Left;
            }

            if (y0 < this.ChartArea.Top)
            {
                y0 = this.ChartArea.Top;
            }

            if (x1 > this.ChartArea.Right)
            {
                x1 = this.ChartArea.Right;
            }

            if (y1 > this.ChartArea.Bottom)
            {
                y1 = this.ChartArea.Bottom;
            }

            this.ZoomRect = new Rect(x0, y0, Math.Max(x1 - x0, 0), Math.Max(y1 - y0, 0));
            return true;
        }

        /// <summary>
        /// Zooms so the dragged rectangle fills the plotting area, then pans so the rectangle's
        /// center becomes the chart center. Nothing happens without series, for an empty or flat
        /// rectangle, or when pt, moved back by the pan, lies outside the donut's bounding square.
        /// </summary>
        protected override void ProcessZoomRectangleCore(Point pt, Rect zoomRect)
        {
            if (this.ChartDataSeriesCollection.Count == 0 || zoomRect.IsEmpty || zoomRect.Width == 0 || zoomRect.Height == 0)
            {
                return;
            }

            Point center = this.GetCenter();
            double radius = this.GetRadius();

            // compute a rect for the content radius
            Point topLeft = center;
            topLeft.Offset(-radius, -radius);
            var contentRadiusRect = new Rect(topLeft.X, topLeft.Y, 2 * radius, 2 * radius);
            pt.Offset(-this.PanTransform.X, -this.PanTransform.Y);

            if (!contentRadiusRect.Contains(pt))
            {
                return;
            }

            // The zoom factor is the plotting area size divided by the zoom rectangle size,
            // applied on top of the current zoom.
            double zx = this.PlottingArea.Width / zoomRect.Width;
            // Example: a plotting area 400 wide and a zoom rectangle 100 wide give zx = 4, so a
            // current ZoomX of 2 becomes 8.
            double zy = this.PlottingArea.Height / zoomRect.Height;

            var chartCenter = new Point(this.PlottingArea.Left + (this.PlottingArea.Width / 2), this.PlottingArea.Top + (this.PlottingArea.Height / 2));
            // Center of the zoom rectangle in unpanned coordinates, the same space as chartCenter.
            var zoomCenter = new Point(
                zoomRect.Left - this.PanTransform.X + (zoomRect.Width / 2), 
                zoomRect.Top - this.PanTransform.Y + (zoomRect.Height / 2));
            double deltax = chartCenter.X - zoomCenter.X;
            double deltay = chartCenter.Y - zoomCenter.Y;

            // The offset is measured at the old zoom. Dividing by it here and multiplying by the
            // new zoom after SetZoom rescales it. Example: an offset of 50 at ZoomX 1 with a new
            // ZoomX of 4 gives a pan of 200.
            deltax /= this.ZoomX;
            deltay /= this.ZoomY;

            this.SetZoom(this.ZoomX * zx, this.ZoomY * zy);
            // The override below is empty, so this call changes nothing in this class.
            this.ProcessZoomChangedCore();
            deltax *= this.ZoomX;
            deltay *= this.ZoomY;

            // The pan is reset to zero before the new offset is applied, so the offset is absolute
            // rather than added to the old pan.
            this.PanTransform.X = 0;
            this.PanTransform.Y = 0;
            this.ProcessPanning(deltax, deltay);

            this.IsDirty = true;
        }

        /// <summary>
        /// Ending a rectangle zoom with the point inside the chart area resets the zoom to 1 and
        /// leaves the pan unchanged.
        /// </summary>
        protected override void EndZoomRectangleCore(Point pt)
        {
            if (!this.ChartArea.Contains(pt))
            {
                return;
            }

            this.SetZoom(1, 1);
            this.IsDirty = true;
        }

        /// <summary>
        /// Clamps the current pan to plus or minus a quarter of how far the circle's diameter
        /// exceeds the chart area in each direction. Example: a radius of 300 and a width of 400
        /// allow X between -50 and 50. When the diameter fits, the limit is 0 and the pan is forced
        /// back to 0.
        /// </summary>
        protected override void ProcessPanCore(TranslateTransform panTransform)
        {
            double r = this.GetRadius();

            double maxTranslationX = 0.25 * ((2 * r) - this.ChartArea.Width);
            double maxTranslationY = 0.25 * ((2 * r) - this.ChartArea.Height);

            maxTranslationX = Math.Max(maxTranslationX, 0);
            maxTranslationY = Math.Max(maxTranslationY, 0);

            this.PanTransform.X = Math.Min(maxTranslationX, this.PanTransform.X);
            this.PanTransform.X = Math.Max(-maxTranslationX, this.PanTransform.X);
            this.PanTransform.Y = Math.Min(maxTranslationY, this.PanTransform.Y);
            this.PanTransform.Y = Math.Max(-maxTranslationY, this.PanTransform.Y);
        }

        protected override void ProcessZoomChangedCore()
        {
            // nothing to do in here
        }

        /// <summary>
        /// Only DonutHoleSize is answered here; any other name gives null.
        /// </summary>
        protected override object GetPropertyCore(string propertyName)
        {
            object retObj = null;
            switch (propertyName)
            {
                case "DonutHoleSize":
                    retObj = this.donutHoleSize;
                    break;
                default:
                    break;
            }

            return retObj;
        }

        /// <summary>
        /// The base setter runs first, then the donut-specific cases. Each value must be boxed as
        /// the exact type it is cast to, so a boxed int passed for PieExplosion throws
        /// InvalidCastException. Setting DonutHoleSize this way writes the field directly and
        /// raises no property change.
        /// </summary>
        protected override void SetPropertyCore(string propertyName, object value)
        {
            // call base set
            base.SetPropertyCore(propertyName, value);

            switch (propertyName)
            {
                case "DonutHoleSize":
                    this.donutHoleSize = (int)value;
                    break;
                case "PieExplosion":
                    this.PieExplosion = (double)value;
                    break;
                case "PieStartAngle":
                    this.PieStartAngle = (double)value;
                    break;
                case "PieRadius":
                    this.PieRadius = (double)value;
                    break;
                case "SeriesColor":
                    for (int i = 0; i < this.ChartPlotSettingsCollection.Count; i++)
                    {
                        var ps = (SlicePlotSettings)this.ChartPlotSettingsCollection[i];
                        // Without a series selection the color goes to every slice setting; with
                        // one, it goes only to the selected entries.
                        if (this.SelSensitiveArea != ChartSensitiveArea.SeriesArea || ((ps.Selected) && (this.SelSensitiveArea == ChartSensitiveArea.SeriesArea)))
                        {
                            ps.SliceColor = (Brush)value;
                        }
                    }

                    break;
                default:
                    break;
            }
        }
        #endregion protected methods
        /// <summary>
        /// Rebuilds rings and plot settings from the chartable's series. The rings are cleared
        /// first, but when there are no series the settings are left as they were. Each non-empty
        /// series becomes a ring, and the first non-empty series that is not a
        /// MultipleColorDataSeries stops the whole build, keeping the rings made so far. Slices
        /// with the same category key in different series share one settings entry, so color,
        /// visibility and selection apply to them in all rings.
        /// </summary>
        private void InitPlotSettings()
        {
            this.pieRings.Clear();

            // get the data series collection
            this.ChartDataSeriesCollection = this.Chartable.GetDataSeriesCollection();

            if (this.ChartDataSeriesCollection == null || this.ChartDataSeriesCollection.Count == 0)
            {
                return;
            }

            if (this.ChartPlotSettingsCollection != null)
            {
                this.ChartPlotSettingsCollection.Clear();
            }
            else
            {
                this.ChartPlotSettingsCollection = new PlotSettingsCollection();
            }

            SlicePlotSettings currSettings = null;

            // Empty series are skipped without a ring, so ring indices count only the series that
            // have values.
            for (int i = 0; i < this.ChartDataSeriesCollection.Count; i++)
            {
                DataSeries currDataSeries = this.ChartDataSeriesCollection[i];
                if (currDataSeries.Values == null || currDataSeries.Values.Count == 0)
                {
                    continue;
                }

                var multiColorSeries = currDataSeries as MultipleColorDataSeries;
                if (multiColorSeries == null)
                {
                    return;
                }

                double sum = 0;
                var pieRing = new PieRing();
                this.pieRings.Add(pieRing);

                // Category names and colors are read with the value index, so each series needs at
                // least as many of them as values used.
                for (int j = 0; j < Math.Min(currDataSeries.Values.Count, this.maximumNumberSlicesForDrawing); j++)
                {
                    string key = multiColorSeries.CategoryNames[j];
                    string name = multiColorSeries.CategoryNames[j];

                    // Values without a key, or with a null value, get no settings and no slice.
                    if (string.IsNullOrEmpty(key))
                    {
                        continue;
                    }

                    object slice = currDataSeries.Values[j];
                    if (slice == null)
                    {
                        continue;
                    }

                    if (!this.ChartPlotSettingsCollection.Contains(key))
                    {
                        // create a new plotsettings element
                        currSettings = new SlicePlotSettings();
                        currSettings.ChartType = ChartType.Donut;
                        currSettings.PlotType = CategoryPlotType.Donut;
                        currSettings.Key = key;
                        currSettings.Name = name;

                        // Without a schema color, the settings keep their default SliceColor.
                        if (multiColorSeries.ColorSchema[j] != null)
                        {
                            currSettings.SliceColor = multiColorSeries.ColorSchema[j];

                            // if we don't use clone and we modify opacity the original brush
                            // will be affected too
                            // we clone the brush and then change opacity
                            Brush b = currSettings.SliceColor;
                            currSettings.SliceColor = b.CloneCurrentValue();
                            // This 0.5 does not reach the screen: RenderCore and the legend set
                            // Opacity again from AreaAppearanceOpacity on their own copies.
                            currSettings.SliceColor.Opacity = 0.5;
                        }

                        this.ChartPlotSettingsCollection.Add(currSettings);

                        if (currSettings.SliceColor.CanFreeze)
                        {
                            // Once the brush is frozen, any opacity change needs a copy, which is
                            // why the legend and render paths clone it.
                            currSettings.SliceColor.Freeze();
                        }
                    } 
                    else
                    {
                        // get the current element
                        currSettings = this.ChartPlotSettingsCollection[key] as SlicePlotSettings;
                    }

                    // create the slice
                    PieSlice pieSlice = null;
                    // The slice's angles, radii and geometry stay unset until UpdateSlicesGeometry
                    // runs during rendering.
                    pieSlice = new PieSlice(currDataSeries.Values[j], null, null, key);

                    double val = ChartValuesConverters.ObjectToDouble(currDataSeries.Values[j]);

                    // A NaN value keeps its settings entry, so it shows in the legend, but it gets
                    // no slice and adds nothing to the ring sum.
                    if (!double.IsNaN(val))
                    {
                        sum += Math.Abs(val);

                        currSettings.Items.Add(pieSlice);
                        pieRing.Slices.Add(pieSlice);
                    }
                }

                // Sum of absolute values; UpdateSlicesGeometry and DrawSliceText divide by it to
                // get percentages.
                pieRing.SumOfSlices = sum;
            }
        }

        /// <summary>
        /// Builds the label from name, value and percentage joined by the culture's list separator,
        /// then places it by SelectedPieValuesTextDirection: in the band center, at the inner edge,
        /// or outside with a leader line. Example with name North, value 25, ring sum 200, plain
        /// formatting and a comma separator: "North , 25 , 12.5 %". Width and height limits keep
        /// the outside label within the chart area.
        /// </summary>
        private void DrawSliceText(DrawingContext dc, int ringIndex, PieSlice slice, SlicePlotSettings settings)
        {
            if (!(settings.ShowValues || settings.ShowSeriesPercentage || settings.ShowSeriesName))
            {
                return;
            }

            CultureInfo ci = CultureInfo.CurrentCulture;
            char listSeparator = ci.TextInfo.ListSeparator.ToCharArray()[0];

            Point center = this.GetCenter();

            var valueType = slice.SliceValue.GetType();

            if (valueType == typeof(DBNull))
            {
                return;
            }

            double value = ChartValuesConverters.ObjectToDouble(slice.SliceValue);

            double partial = 0d;
            if (this.pieRings[ringIndex].SumOfSlices != 0)
            {
                // Share of the ring in percent, always positive: |25 / (200 / 100)| = 12.5. A zero
                // ring sum leaves 0.
                partial = Math.Abs(value / (this.pieRings[ringIndex].SumOfSlices / 100d));
            }

            if (!settings.AutoFixDecimalPlaces)
            {
                // Rounds away from zero, so 0.125 at two places becomes 0.13. With
                // AutoFixDecimalPlaces on, no rounding happens here.
                partial = Math.Round(partial, settings.DecimalPlaces, MidpointRounding.AwayFromZero);
                value = Math.Round(value, settings.DecimalPlaces, MidpointRounding.AwayFromZero);
            }

            // set text
            string txt = string.Empty;

            if (settings.ShowSeriesName)
            {
                txt = settings.Name + " ";
            }

            if (settings.ShowValues)
            {
                if (txt.Length > 0)
                {
                    txt += listSeparator + " ";
                }

                txt += value.ToString(settings.FormatValuesDisplay) + " ";
            }

            if (settings.ShowSeriesPercentage)
            {
                if (txt.Length > 0)
                {
                    txt += listSeparator + " ";
                }

                txt += partial.ToString(settings.FormatValuesDisplay) + " %";

            }

            FormattedText ft = new FormattedText(
                                    txt,
                                    CultureInfo.CurrentCulture,
                                    FlowDirection.LeftToRight,
                                    ChartTypefaceFont.Typeface,
                                    this.ChartTypefaceFont.FontSize,
                                    this.ChartTypefaceFont.Color);

            Point textPoint;

            // get the position for the text
            if (settings.SelectedPieValuesTextDirection == PieValuesTextPosition.Center)
            {
                // compute slice angle
                double angle = slice.StartAngle + ((slice.EndAngle - slice.StartAngle) / 2);
                // Halfway between the inner and outer radius, so the label sits in the middle of
                // the ring band.
                double radius = slice.InnerRadius + ((slice.OuterRadius - slice.InnerRadius) / 2);
                Point middlePoint = PieChart.ComputeCartesianCoordinate(angle, radius);

                middlePoint.Offset(slice.CenterPoint.X, slice.CenterPoint.Y);

                Point startPoint = PieChart.ComputeCartesianCoordinate(slice.StartAngle, radius);
                startPoint.Offset(slice.CenterPoint.X, slice.CenterPoint.Y);

                Point endPoint = PieChart.ComputeCartesianCoordinate(slice.EndAngle, radius);
                endPoint.Offset(slice.CenterPoint.X, slice.CenterPoint.Y);

                // Horizontal span of the band at mid radius, from the start edge to the end edge
                // through the middle point.
                double maxWidth = Math.Abs(endPoint.X - middlePoint.X) + Math.Abs(startPoint.X - middlePoint.X);

                // Shifts the text left by half its width, but never by more than half the span, to
                // center it over the slice.
                middlePoint.Offset(-Math.Min(maxWidth / 2, ft.Width / 2), 0);

                startPoint = PieChart.ComputeCartesianCoordinate(slice.StartAngle, slice.InnerRadius);
                startPoint.Offset(slice.CenterPoint.X, slice.CenterPoint.Y);

                endPoint = PieChart.ComputeCartesianCoordinate(slice.EndAngle, slice.OuterRadius);
                endPoint.Offset(slice.CenterPoint.X, slice.CenterPoint.Y);

                ft.MaxTextWidth = Math.Max(Math.Abs(startPoint.X - middlePoint.X), Math.Abs(endPoint.X - middlePoint.X));

                textPoint = middlePoint;
            }
            else if (settings.SelectedPieValuesTextDirection == PieValuesTextPosition.Inside)
            {
                double angle = slice.StartAngle + ((slice.EndAngle - slice.StartAngle) / 2);
                // Anchored on the inner radius at the middle angle. This point is offset from
                // GetCenter(), while the width limits below use slice.CenterPoint.
                Point center1 = PieChart.ComputeCartesianCoordinate(angle, slice.InnerRadius);
                center1.Offset(center.X, center.Y);

                Point startPoint = PieChart.ComputeCartesianCoordinate(slice.StartAngle, slice.InnerRadius);
                startPoint.Offset(slice.CenterPoint.X + 1, slice.CenterPoint.Y);

                Point endPoint = PieChart.ComputeCartesianCoordinate(slice.EndAngle, slice.OuterRadius);
                endPoint.Offset(slice.CenterPoint.X, slice.CenterPoint.Y);
                ft.MaxTextWidth = Math.Max(Math.Abs(startPoint.X - center1.X), Math.Abs(endPoint.X - center1.X));

                textPoint = center1;
            }
            else
            {
                // An outside label starts from the outer edge at the middle angle. A leader line
                // runs from there to lastPoint, and the text is placed next to that end.
                Point textEnterPoint = PieChart.ComputeCartesianCoordinate(slice.StartAngle + ((slice.EndAngle - slice.StartAngle) / 2), slice.OuterRadius);
                textEnterPoint.Offset(slice.CenterPoint.X, slice.CenterPoint.Y);

                var lastPoint = new Point(textEnterPoint.X, textEnterPoint.Y);
                textPoint = new Point(textEnterPoint.X, textEnterPoint.Y);
                Point tempPoint;
                var x = textEnterPoint.X;
                var y = textEnterPoint.Y;
                double horDif;
                double vertDif;
                var offset = 20;

                // In wide charts the label moves sideways, and in tall charts it moves up or down,
                // toward the free space beside the ring.
                if (ChartArea.Width >= ChartArea.Height)
                {
                    // if the text entry point is right of the center the slice is on the right half of the circle
                    if (textEnterPoint.X > slice.CenterPoint.X)
                    {
                        tempPoint = PieChart.ComputeCartesianCoordinate(90, slice.OuterRadius);
                        tempPoint.Offset(slice.CenterPoint.X, slice.CenterPoint.Y);

                        // Half the gap between the ring's outer point at angle 90 and the right
                        // edge, capped at 20. Example: a gap of 80 gives 40, capped to 20, so the
                        // line ends 20 to the right of the edge point.
                        horDif = (ChartArea.TopRight.X - tempPoint.X) * 0.5;
                        if (horDif > offset)
                        {
                            horDif = offset;
                        }

                        x = x + horDif;
                    }
                    else
                    {
                        tempPoint = PieChart.ComputeCartesianCoordinate(270, slice.OuterRadius);
                        tempPoint.Offset(slice.CenterPoint.X, slice.CenterPoint.Y);

                        // Same as the right side, measured from the outer point at angle 270 to
                        // the left edge.
                        horDif = (tempPoint.X - ChartArea.TopLeft.X) * 0.5;
                        if (horDif > offset)
                        {
                            horDif = offset;
                        }

                        x = x - horDif;
                    }

                    lastPoint = new Point(x, y);

                    // Right-side labels start at the line end, 7 above it, while left-side labels
                    // end there. Text that would cross the right edge gets a narrower wrap width,
                    // at least 1.
                    if (lastPoint.X >= slice.CenterPoint.X)
                    {
                        // slice center is on the right side of the chart
                        textPoint = new Point(x, y - 7);

                        if (x + ft.Width > ChartArea.Right)
                        {
                            if (x > slice.CenterPoint.X)
                            {
                                double width = ChartArea.Right - x;
                                ft.MaxTextWidth = Math.Max(width, 1);
                            }
                        }
                    }
                    else
                    {
                        // slice center is on the left side of the chart
                        textPoint = new Point(x - ft.Width, y - 7);

                        // When a left label would start outside the area, it is pinned to the left
                        // edge and wrapped to the room between the edge and the line end.
                        if (textPoint.X < ChartArea.Left)
                        {
                            textPoint = new Point(ChartArea.Left, y - 7);
                            double width = x - ChartArea.Left;
                            ft.MaxTextWidth = Math.Max(width, 1);
                        }
                    }

                    // Limits the height so the text stops at the bottom of the chart area, keeping
                    // at least 1.
                    if (textPoint.Y + ft.Height > ChartArea.BottomLeft.Y)
                    {
                        double height = ChartArea.BottomLeft.Y - textPoint.Y;
                        ft.MaxTextHeight = Math.Max(height, 1);
                    }
                }
                else
                {
                    // Labels above the center move up and those below move down, by half the free
                    // space less one font size, capped at 20.
                    if (textEnterPoint.Y < slice.CenterPoint.Y)
                    {
                        tempPoint = PieChart.ComputeCartesianCoordinate(0, slice.OuterRadius);
                        tempPoint.Offset(slice.CenterPoint.X, slice.CenterPoint.Y);
                        double dif = tempPoint.Y - this.ChartTypefaceFont.FontSize;
                        vertDif = (dif - ChartArea.TopRight.Y) * 0.5;

                        if (vertDif > offset)
                        {
                            vertDif = offset;
                        }

                        y = y - vertDif;
                        // Above the ring, the text is placed above the line end and 5 to its left;
                        // below it, the text starts at the line end.
                        textPoint = new Point(x - 5, y - ft.Height);
                    }
                    else
                    {
                        tempPoint = PieChart.ComputeCartesianCoordinate(180, slice.OuterRadius);
                        tempPoint.Offset(slice.CenterPoint.X, slice.CenterPoint.Y);
                        vertDif = (ChartArea.BottomLeft.Y - this.ChartTypefaceFont.FontSize - tempPoint.Y) * 0.5;
                        if (vertDif > offset)
                        {
                            vertDif = offset;
                        }

                        y = y + vertDif;
                        textPoint = new Point(x - 5, y);
                    }

                    lastPoint = new Point(x, y);

                    // Same right and bottom limits as in the wide case.
                    if (textPoint.X + ft.Width > ChartArea.Right)
                    {
                        double width = ChartArea.Right - textPoint.X;
                        ft.MaxTextWidth = Math.Max(width, 1);
                    }

                    if (textPoint.Y + ft.Height > ChartArea.BottomLeft.Y)
                    {
                        double height = ChartArea.BottomLeft.Y - textPoint.Y;
                        ft.MaxTextHeight = Math.Max(height, 1);
                    }
                }

                // draw the line from the slice edge to the calculated point
                var aaPen = new Pen(System.Windows.Media.Brushes.White, 1);
                // Leader line from the slice edge to the moved end point; it has zero length when
                // the move was 0.
                dc.DrawLine(aaPen, textEnterPoint, lastPoint);
            }

            // A NaN wrap width is replaced by 0 before drawing.
            if (ft.MaxTextWidth.ToString() == "NaN")
            {
                ft.MaxTextWidth = 0;
            }

            // draw the text
            dc.DrawText(ft, textPoint);
        }

        /// <summary>
        /// Computes one slice's ring radii from its ring index, and its angles from currentSum, the
        /// absolute values of the slices before it. It stores angles, radii, center, outline and
        /// handle dots on the slice. Example with radius 100, hole 10 and two rings: dmin = 10 and
        /// ringWidth = 45, so ring 0 spans 55 to 100 and ring 1 spans 10 to 55.
        /// </summary>
        private void UpdateSlicesGeometry(PieRing ring, PieSlice slice, int ringID, double currentSum)
        {
            if (this.pieRings == null || this.pieRings.Count == 0)
            {
                return;
            }

            if (ring.Slices == null || ring.Slices.Count == 0)
            {
                return;
            }

            // DBNull values get no geometry; the slice keeps whatever it had.
            var valueType = slice.SliceValue.GetType();

            if (valueType == typeof(DBNull))
            {
                return;
            }

            double dmin = (this.donutHoleSize * this.GetRadius()) / 100;

            var numberOfRings = this.pieRings.Count;
            double ringWidth = (this.GetRadius() - dmin) / numberOfRings;

            double d;
            double r0;
            double startAR, endAR;  // Start and End angles in degrees
            double outerRadius;
            double sum = currentSum;

            Point center = this.GetCenter();

            d = (ringWidth * (numberOfRings - ringID)) + dmin;
            r0 = d - ringWidth;

            outerRadius = d;

            // Explosion shrinks both radii by half its percentage: with PieExplosion 10, d = 100
            // becomes 95 and r0 = 55 becomes 52.25.
            d = d - (this.PieExplosion / 2 * d / 100);
            r0 = r0 - (this.PieExplosion / 2 * r0 / 100);

            // Ring 0 keeps its unshrunk outer radius here, so outerRadius - d below is positive
            // only for the outermost ring. Only that ring's slices are pushed outward.
            if (ringID != 0)
            {
                outerRadius = d;
            }

            double p = 0.0;
            if (ring.SumOfSlices != 0)
            {
                p = sum / (ring.SumOfSlices / 100d);
            }

            // Uses 3.6 degrees per percent. Example: 50 of a ring sum of 200 is 25 percent, so the
            // slice starts at 90 degrees. Adding its value of 25 gives 37.5 percent and an end of
            // 135 degrees, both before PieStartAngle is added.
            startAR = 3.6 * p; // multiply by 360 / 100 degree
            double val = ChartValuesConverters.ObjectToDouble(slice.SliceValue);
            if (!double.IsNaN(val))
            {
                sum += Math.Abs(val);
            }

            p = 0.0;
            if (ring.SumOfSlices != 0)
            {
                p = sum / (ring.SumOfSlices / 100d);
            }

            endAR = 3.6 * p; // multiply by 360 / 100 degree
            startAR += this.PieStartAngle;
            endAR += this.PieStartAngle;

            // The slice center moves outward along the middle angle by the explosion distance; for
            // ring 0 with the numbers above, it moves 5 from the chart center.
            Point midPoint = PieChart.ComputeCartesianCoordinate(startAR + ((endAR - startAR) / 2), outerRadius - d);
            midPoint.Offset(center.X, center.Y);

            Point half = new Point(); // half value point, if difference between end and start is at least 360
            Point halfInner = new Point(); // half value point in inner radius
            // A slice that fills the whole circle has coinciding start and end points, so it
            // cannot be drawn as one arc. Its arcs are split at the angle endAR / 2, through the
            // half and halfInner points.
            if (endAR - startAR >= 359.99)
            {
                // A start of about 360 with an end of exactly 720 is folded back to 0 to 360.
                if (endAR == 720 && startAR >= 359.99)
                {
                    startAR = 0;
                    endAR = 360;
                }

                half = PieChart.ComputeCartesianCoordinate(endAR / 2, d);
                half.Offset(midPoint.X, midPoint.Y);
                halfInner = PieChart.ComputeCartesianCoordinate(endAR / 2, r0);
                halfInner.Offset(midPoint.X, midPoint.Y);
            }

            // set slice properties
            slice.StartAngle = startAR;
            slice.EndAngle = endAR;
            slice.InnerRadius = r0;
            slice.OuterRadius = d;
            slice.CenterPoint = midPoint;

            Point startOuterRadius = PieChart.ComputeCartesianCoordinate(startAR, d);
            startOuterRadius.Offset(midPoint.X, midPoint.Y);

            Point endOuterRadius = PieChart.ComputeCartesianCoordinate(endAR, d);
            endOuterRadius.Offset(midPoint.X, midPoint.Y);

            Point startInnerRadius = PieChart.ComputeCartesianCoordinate(startAR, r0);
            startInnerRadius.Offset(midPoint.X, midPoint.Y);

            Point endInnerRadius = PieChart.ComputeCartesianCoordinate(endAR, r0);
            endInnerRadius.Offset(midPoint.X, midPoint.Y);

            var outerSize = new Size(d, d);
            var innerSize = new Size(r0, r0);

            // ArcTo needs this flag to pick the longer of the two possible arcs, and sweeps over
            // 180 degrees need the long one.
            bool largeArc = endAR - startAR > 180;

            var slicegeom = new StreamGeometry();
            using (StreamGeometryContext ctx = slicegeom.Open())
            {
                // The outline runs from start inner out to start outer, clockwise along the outer
                // circle to the end, in to end inner, and counterclockwise along the inner circle
                // back to the start.
                ctx.BeginFigure(startInnerRadius, true, false);
                ctx.LineTo(startOuterRadius, true, false);
                if (endAR - startAR >= 359.99)
                {
                    // For the split full circle, each half gets its own large-arc flag computed
                    // from the split angle, and the inner circle's flags are the negations of the
                    // outer ones.
                    largeArc = ((endAR / 2) - startAR > 180) && (endAR / 2 > 180);
                    ctx.ArcTo(half, outerSize, 0, largeArc, SweepDirection.Clockwise, true, false);
                    largeArc = (endAR - (endAR / 2) > 180) && (endAR / 2 > 180);
                }

                ctx.ArcTo(endOuterRadius, outerSize, 0, largeArc, SweepDirection.Clockwise, true, false);
                ctx.LineTo(endInnerRadius, true, false);

                if (endAR - startAR >= 359.99)
                {
                    largeArc = !(((endAR / 2) - startAR > 180) && (endAR / 2 > 180));
                    ctx.ArcTo(halfInner, innerSize, 0, largeArc, SweepDirection.Counterclockwise, true, false);

                    largeArc = !((endAR - (endAR / 2) > 180) && (endAR / 2 > 180));
                }

                ctx.ArcTo(startInnerRadius, innerSize, 0, largeArc, SweepDirection.Counterclockwise, true, false);
                ctx.LineTo(startInnerRadius, true, false);
            }

            slice.SliceGeometry = slicegeom;

            // Four dots of radius 3 at the slice corners, which RenderCore draws in blue only for
            // selected slices.
            var sliceHandleGeometry = new GeometryGroup();
            sliceHandleGeometry.Children.Add(new EllipseGeometry(startOuterRadius, 3, 3));
            sliceHandleGeometry.Children.Add(new EllipseGeometry(endOuterRadius, 3, 3));
            sliceHandleGeometry.Children.Add(new EllipseGeometry(startInnerRadius, 3, 3));
            sliceHandleGeometry.Children.Add(new EllipseGeometry(endInnerRadius, 3, 3));

            slice.SliceHandleGeometry = sliceHandleGeometry;
        }

        /// <summary>
        /// Writes the base data, the two donut fields and one PieRing element per ring under
        /// PieRings. Plot settings are not written here, though LoadFromXmlCore reads them from a
        /// Plots element.
        /// </summary>
        protected override void SaveToXmlCore(IXStorage st)
        {
            base.SaveToXmlCore(st);

            st.SetElementValue("DonutHoleSize", this.donutHoleSize);
            st.SetElementValue("MaximumNumberSlicesForDrawing", this.maximumNumberSlicesForDrawing);

            IXStorage ringsElement = st.AddElement("PieRings");

            foreach (PieRing ring in this.pieRings)
            {
                IXStorage ringElement = ringsElement.AddElement("PieRing");
                ring.SaveToXml(ringElement);
            }
        }

        /// <summary>
        /// Restores the fields, rings and plot settings. Each plot settings element becomes a
        /// SlicePlotSettings, the type the other methods cast to.
        /// </summary>
        protected override void LoadFromXmlCore(IXStorage st)
        {
            base.LoadFromXmlCore(st);

            // A missing hole size loads as 0; a missing maximum keeps the current value.
            this.donutHoleSize = st.GetElementValue("DonutHoleSize", 0);
            this.maximumNumberSlicesForDrawing = st.GetElementValue("MaximumNumberSlicesForDrawing", this.maximumNumberSlicesForDrawing);

            // Cleared before loading so that rings from an earlier state are not mixed in with the
            // loaded ones; a missing PieRings element leaves no rings.
            this.pieRings.Clear();
            IXStorage ringsElement = st.GetElement("PieRings");

            if (ringsElement != null)
            {
                IXStorage[] ringsStorage = ringsElement.GetElements("PieRing");
                foreach (IXStorage ringStorage in ringsStorage)
                {
                    var pieRing = new PieRing();
                    pieRing.LoadFromXml(ringStorage);
                    this.pieRings.Add(pieRing);
                }
            }

            // load plot settings
            this.ChartPlotSettingsCollection.Clear();
            // A missing Plots element leaves the settings collection empty.
            IXStorage plotSettingsStorage = st.GetElement("Plots");
            if (plotSettingsStorage != null)
            {
                IXStorage[] psStorage = plotSettingsStorage.GetElements("PlotSettings");
                foreach (IXStorage storage in psStorage)
                {
                    var slicePlotSettings = new SlicePlotSettings();
                    slicePlotSettings.LoadFromXml(storage);
                    this.ChartPlotSettingsCollection.Add(slicePlotSettings);
                }
            }
        }
    }
}
