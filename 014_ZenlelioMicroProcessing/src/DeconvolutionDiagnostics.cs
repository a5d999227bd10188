/*
 * Collects named series of diagnostic values and turns each into a frozen WPF geometry that a Path
 * can bind to. Callers push numbers through AddChartValue, which creates a series on first use,
 * and each addition raises a Data change. Each Graph's Data getter then rebuilds its geometry from
 * scratch from a frame, a line chart scaled to the plot area, text outlines and point paths. All
 * graphs share the owner's Width, Height, ChannelSetting and tick count, and they reach the owner
 * through a weak reference.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Shapes;
using CyriTix.View;
using Zenlelio.Micro.Processing.DataStructures;

namespace Zenlelio.Micro.Processing
{
    public class DeconvolutionDiagnostics
    {
        private GraphCollection graphs;
        /// <summary>
        /// Length of the series most recently extended to a new length; the FrameTicks graph reads
        /// it to decide how many x-axis ticks to label.
        /// </summary>
        private int xTicks;

        /// <summary>
        /// The Frame and FrameTicks graphs must exist from the start, because AddChartValue indexes
        /// them by name without checking.
        /// </summary>
        public DeconvolutionDiagnostics()
        {
            xTicks = 0;
            graphs = new GraphCollection();
            graphs.Add(new Graph("MeritValues", this));
            graphs.Add(new Graph("FrameTicks", this));
            graphs.Add(new Graph("Frame", this));
        }

        public GraphCollection Graphs
        {
            get { return graphs; }
        }

        /// <summary>
        /// Overall plot size shared by every graph; each graph subtracts 5 from it to get its
        /// drawing area.
        /// </summary>
        public double Width
        {
            get;
            set;
        }

        public double Height
        {
            get;
            set;
        }

        /// <summary>
        /// Only read by Graph.Stroke, for graphs whose UseContainerChannelSetting is true.
        /// </summary>
        public ChannelSetting ChannelSetting
        {
            get;
            set;
        }

        /// <summary>
        /// Each graph's Clear raises its own Data change, so bound paths redraw empty.
        /// </summary>
        public void Clear()
        {
            xTicks = 0;
            foreach (var graph in graphs)
            {
                graph.Clear();
            }
        }

        /// <summary>
        /// A series name not seen before gets a new Graph, so series need no registration.
        /// </summary>
        public void AddChartValue(string seriesName, double value)
        {
            if (!graphs.Contains(seriesName))
            {
                graphs.Add(new Graph(seriesName, this));
            }

            var graph = graphs[seriesName];
            graph.AddChartValue(value);
            // The FrameTicks redraw is raised only when the series length differs from the
            // remembered count. Alternating between series of unequal length therefore redraws the
            // ticks on every call.
            if (xTicks != graph.ChartValues.Length)
            {
                xTicks = graph.ChartValues.Length;
                if (xTicks == 0)
                {
                    graphs["Frame"].RaisePropertyChanged("Data");
                    return;
                }
                graphs["FrameTicks"].RaisePropertyChanged("Data");
            }
        }

        /// <summary>
        /// Keyed by Graph.Key, so a series is found by name both here and through the indexer in
        /// the binding path that GetBoundPath builds.
        /// </summary>
        public class GraphCollection : Zenlelio.Micro.ObservableKeyedCollection<string, Graph>
        {
            protected override string GetKeyForItem(Graph item)
            {
                return item.Key;
            }
        }

        public class Graph : Zenlelio.Micro.BindableObject
        {
            /// <summary>
            /// Held weakly so a graph does not keep its owner alive; Data checks Target before
            /// using it for the tick count.
            /// </summary>
            private System.WeakReference container;
            private string key;
            private System.Windows.Media.Brush stroke;
            private ArrayContainer<PointElement> pointValues = new ArrayContainer<PointElement>();
            private ArrayContainer<TextElement> textValues = new ArrayContainer<TextElement>();
            private ArrayContainer<double> chartValues = new ArrayContainer<double>();

            public Graph(string key, object container)
            {
                this.container = new WeakReference(container);
                this.key = key;
                this.stroke = Brushes.White;
            }

            /// <summary>
            /// Builds a new geometry on every read from the current values, so a bound Path picks
            /// up changes whenever Data is raised.
            /// </summary>
            public object Data
            {
                get
                {
                    var diagnostics = container.Target as DeconvolutionDiagnostics;

                    object frame = null;
                    // Only the two frame graphs draw a border: Frame has no ticks, and FrameTicks
                    // uses the owner's tick count.
                    switch (key)
                    {
                        case "Frame":
                            frame = GetFrame(Width, Height, 0);
                            break;

                        case "FrameTicks":
                            if (diagnostics != null)
                            {
                                frame = DeconvolutionDiagnostics.GetFrame(Width, Height, diagnostics.xTicks);
                            }
                            break;
                    }

                    // Each part is appended only when it has content, so a graph with no values
                    // yields a group holding at most its frame.
                    var group = new GeometryGroup();
                    if (frame != null)
                    {
                        group.Children.Add(frame as Geometry);
                    }
                    if (HasValues)
                    {
                        group.Children.Add(GetChart(Width, Height, this.ChartValues) as Geometry);
                    }
                    if (HasText)
                    {
                        group.Children.Add(GetText(Width, Height, this.TextValues) as Geometry);
                    }
                    if (HasPoints)
                    {
                        group.Children.Add(GetPoints(Width, Height, this.PointValues) as Geometry);
                    }
                    group.FillRule = FillRule.Nonzero;
                    // Freezing makes the group immutable.
                    group.Freeze();
                    return group;
                }
            }

            /// <summary>
            /// When UseContainerChannelSetting is set and the owner is still alive, the owner
            /// channel's brush wins over the stored brush, which defaults to white.
            /// </summary>
            public Brush Stroke
            {
                get
                {
                    if (UseContainerChannelSetting
                        && container.Target is DeconvolutionDiagnostics)
                    {
                        return ((DeconvolutionDiagnostics)container.Target).ChannelSetting.ChannelColorBrush;
                    }
                    else
                    {
                        return this.stroke;
                    }
                }
                set
                {
                    this.stroke = value;
                }
            }

            public double Width
            {
                // Five units smaller than the owner, leaving room for the tick labels drawn below
                // the frame at height + 2.
                get { return ((DeconvolutionDiagnostics)container.Target).Width - 5; }
            }

            public double Height
            {
                get { return ((DeconvolutionDiagnostics)container.Target).Height - 5; }
            }

            public bool HasText
            {
                get
                {
                    return this.textValues.Items.Length > 0;
                }
            }

            public bool HasPoints
            {
                get
                {
                    return this.pointValues.Items.Length > 0;
                }
            }

            public bool HasValues
            {
                get
                {
                    return this.chartValues.Items.Length > 0;
                }
            }

            public string Key
            {
                get
                {
                    return key;
                }
            }

            public bool UseContainerChannelSetting { get; set; }

            internal double[] ChartValues
            {
                get
                {
                    return this.chartValues.Items;
                }
            }

            internal TextElement[] TextValues
            {
                get
                {
                    return this.textValues.Items;
                }
            }

            internal PointElement[] PointValues
            {
                get
                {
                    return this.pointValues.Items;
                }
            }

            /// <summary>
            /// With bindingString "Graphs" and key "MeritValues", Data binds to
            /// "Graphs[MeritValues].Data" and Stroke to "Graphs[MeritValues].Stroke" on
            /// bindingSource.
            /// </summary>
            public UIElement GetBoundPath(string bindingString, object bindingSource)
            {
                var path = new System.Windows.Shapes.Path();
                var bindingData = bindingString + "[" + this.Key + "].Data";
                var binding = new System.Windows.Data.Binding(bindingData);
                binding.Source = bindingSource;
                path.SetBinding(System.Windows.Shapes.Path.DataProperty, binding);

                var bindingStroke = bindingString + "[" + this.Key + "].Stroke";
                binding = new System.Windows.Data.Binding(bindingStroke);
                binding.Source = bindingSource;
                path.SetBinding(System.Windows.Shapes.Path.StrokeProperty, binding);
                return path;
            }

            /// <summary>
            /// Empties values, text and points together, then raises a single Data change.
            /// </summary>
            public void Clear()
            {
                this.pointValues.Clear();
                this.textValues.Clear();
                this.chartValues.Clear();
                base.OnPropertyChanged("Data");
            }

            /// <summary>
            /// Every value raised triggers a full rebuild of Data in bound paths, not an
            /// incremental one.
            /// </summary>
            public void AddChartValue(double value)
            {
                this.chartValues.Add(value);
                base.OnPropertyChanged("Data");
            }

            /// <summary>
            /// The location is in plot coordinates; text is drawn at the given size in Times New
            /// Roman by GetText.
            /// </summary>
            public void AddTextValue(string value, Point location, string typeFace, double size)
            {
                this.textValues.Add(new TextElement(value, location, size));
                base.OnPropertyChanged("Data");
            }

            /// <summary>
            /// A point with isStart true begins a new open subpath, and later points are joined to
            /// it by lines until the next start.
            /// </summary>
            public void AddPointValue(Point value, bool isStart)
            {
                this.pointValues.Add(new PointElement(value, isStart));
                base.OnPropertyChanged("Data");
            }

            internal struct PointElement
            {
                internal System.Windows.Point Point;
                internal bool IsStart;

                internal PointElement(Point point, bool isStart)
                {
                    this.Point = point;
                    this.IsStart = isStart;
                }
            }

            internal struct TextElement
            {
                internal string Value;
                internal Point Location;
                internal double Size;

                internal TextElement(string value, Point location, double size)
                {
                    this.Value = value;
                    this.Location = location;
                    this.Size = size;
                }
            }
        }

        /// <summary>
        /// Draws the plot border as one open figure. When xTicks is positive it also adds numbered
        /// tick marks along the bottom edge, thinning them until they are at least 25 units apart.
        /// </summary>
        private static object GetFrame(double width, double height, int xTicks)
        {
            var group = new GeometryGroup();

            var geometry = new StreamGeometry();
            geometry.FillRule = FillRule.Nonzero;

            using (var ctx = geometry.Open())
            {
                ctx.BeginFigure(new Point(0, 0), false, false);
                ctx.LineTo(new Point(width, 0), true, false);
                ctx.LineTo(new Point(width, height), true, false);
                ctx.LineTo(new Point(0, height), true, false);
                ctx.LineTo(new Point(0, 0), true, false);

                if (xTicks > 0)
                {
                    // Example: width 300 and 40 values give dx 7.7. Step 2 gives 300/19.5 = 15.4,
                    // and step 4 gives 300/9.75 = 30.8, which stops the loop.
                    var dx = width / Math.Max(1, (xTicks - 1));
                    var step = 1;
                    while (dx < 25 && step < xTicks)
                    {
                        step *= 2;
                        dx = width / Math.Max(1.0, ((xTicks - 1.0) / step));
                    }
                    // Continuing the example, 40/4 gives 10 ticks labelled 0, 4, ..., 36, placed
                    // about 30.8 units apart.
                    xTicks /= step;
                    var x = 0.0;
                    for (int i = 0; i < xTicks; i++)
                    {
                        var val = i * step;
                        var text = new FormattedText(val.ToString(), Zenlelio.Micro.Localizer.CurrentUICulture, System.Windows.FlowDirection.LeftToRight, new Typeface("Times New Roman"), 8, Brushes.White);
                        // Labels of two or more digits within 5 units of the right edge shift a
                        // further 5 units left so they stay inside the drawing area.
                        var labelShift = Math.Abs(width - x) < 5 && val > 9 ? -5 : 0; // fix for clipping warning on last element
                        // Each label starts 2 units left of its tick and 2 units below the bottom
                        // edge.
                        var geom = text.BuildGeometry(new Point(x - 2 + labelShift, height + 2));
                        geom.Freeze();
                        group.Children.Add(geom);
                        // Each tick is a separate 5-unit stroke rising from the bottom edge into
                        // the plot.
                        ctx.BeginFigure(new Point(x, height - 5), false, false);
                        ctx.LineTo(new Point(x, height), true, false);
                        x += dx;
                    }
                }
            }

            geometry.Freeze();

            group.FillRule = FillRule.Nonzero;
            group.Children.Add(geometry);
            group.Freeze();
            return group;
        }

        /// <summary>
        /// Draws the series as a polyline that spans the full width, with values scaled so the
        /// minimum sits on the bottom edge and the maximum on the top edge.
        /// </summary>
        private static object GetChart(double width, double height, double[] data)
        {
            // A single point cannot form a line, so fewer than two values give an empty geometry.
            if (data.Length < 2)
            {
                return new StreamGeometry();
            }

            var min = double.MaxValue;
            var max = double.MinValue;

            foreach (var item in data)
            {
                var val = (double)item;
                if (val < min)
                {
                    min = val;
                }
                if (val > max)
                {
                    max = val;
                }
            }

            // Example: values 2, 4 and 6 with height 100 give range 4, off -2 and scale 25. The
            // value 2 maps to y 100 and the value 6 to y 0.
            var range = max - min;
            var off = -min;

            // A flat series would divide by zero, so the range is set to 2 and the offset to 1
            // minus the minimum; a flat series then sits at mid-height.
            if (range == 0)
            {
                range = 2;
                off = 1 - min;
            }

            var scale = height / range;

            var geometry = new StreamGeometry();
            geometry.FillRule = FillRule.Nonzero;

            using (var ctx = geometry.Open())
            {
                var first = true;
                // Points are evenly spaced, with the first at x 0 and the last at x width.
                var dx = width / Math.Max(1, (data.Length - 1));
                var x = 0.0;
                foreach (var d in data)
                {
                    var val = (double)d;
                    // Higher values need smaller y because WPF's y axis points downward.
                    var y = height - (val + off) * scale;
                    if (first)
                    {
                        ctx.BeginFigure(new Point(x, y), false, false);
                        first = false;
                    }
                    ctx.LineTo(new Point(x, y), true, false);
                    x += dx;
                }
            }

            geometry.Freeze();
            return geometry;
        }

        /// <summary>
        /// Converts each text element into outline geometry at its own location and size, so the
        /// text draws with the path's stroke.
        /// </summary>
        private static object GetText(double width, double height, IEnumerable<Graph.TextElement> data)
        {
            var group = new GeometryGroup();

            foreach (var element in data)
            {
                var text = new FormattedText(element.Value, Zenlelio.Micro.Localizer.CurrentUICulture, System.Windows.FlowDirection.LeftToRight, new Typeface("Times New Roman"), element.Size, Brushes.White);
                var geom = text.BuildGeometry(element.Location);
                geom.Freeze();
                group.Children.Add(geom);
            }
            group.FillRule = FillRule.Nonzero;
            group.Freeze();

            return group;
        }

        /// <summary>
        /// Turns the point list into open, unfilled subpaths, each beginning at a point marked
        /// IsStart and continuing with straight lines through the points after it.
        /// </summary>
        private static object GetPoints(double width, double height, IEnumerable<Graph.PointElement> data)
        {
            StreamGeometry geometry = new StreamGeometry();
            geometry.FillRule = FillRule.Nonzero;

            using (var ctx = geometry.Open())
            {
                foreach (var point in data)
                {
                    if (point.IsStart)
                    {
                        ctx.BeginFigure(point.Point, false, false);
                    }
                    else
                    {
                        ctx.LineTo(point.Point, true, false);
                    }
                }
            }
            geometry.Freeze();
            return geometry;
        }
    }
}
