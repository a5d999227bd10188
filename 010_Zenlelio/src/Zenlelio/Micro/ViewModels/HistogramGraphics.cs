/*
 * Draws one histogram curve per channel over a labelled value grid inside a rectangle, and lets
 * the user resize it, move it and pick a curve by clicking. Data holds either an ImageViewModel,
 * whose display setting supplies the channels, or a single ChannelHistogram that is drawn in
 * white. RenderCore draws the grid first and then each curve through DrawHistogramGraphs and
 * CalculatePoints. It refills histogramGeometries on every pass so that HitTest can map a point
 * back to a channel. Property changes from the image view restart a short one-shot timer whose
 * tick calls SetModified, so a burst of changes produces a single redraw request.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using Zenlelio.Micro.Graphics;
using CyriTix;
using CyriTix.View;
using CyriTix.ViewModels;
using Zenlelio.Micro.Reflection;
using Zenlelio.Micro.Resources;
using Zenlelio.Micro.Utilities;

namespace Zenlelio.Micro.ViewModels
{
    using Cursors = System.Windows.Input.Cursors;
    using Application = System.Windows.Application;
    /// <summary>
    /// Represents a histogram graphic element.
    /// </summary>
    [GraphicElement("HistogramGraphics", "Overlay")]
    public class HistogramGraphics : GraphicElement
    {
        /// <summary>
        /// Delay of the one-shot redraw timer; changes that arrive while it is running add no
        /// further SetModified call, so a burst within 20 ms leads to one request.
        /// </summary>
        private static TimeSpan timerDelay = TimeSpan.FromMilliseconds(20);

        private double left;
        private double top;
        private object data;
        private bool isSkipEnabled;
        private bool isLogEnabled;

        /// <summary>
        /// NaN, like zero, makes RenderCore use the container's width, so an element whose size was
        /// never set fills its container.
        /// </summary>
        private double width = double.NaN;
        /// <summary>
        /// NaN or zero makes RenderCore fall back to the container's height, the same way as width.
        /// </summary>
        private double height = double.NaN;
        private bool allowSelection = true;
        private Brush gridStroke = Brushes.Black;
        private Brush labelBrush = Brushes.LightGray;

        /// <summary>
        /// Started by ImageView_PropertyChanged and stopped again in Timer_Tick, so each start
        /// produces exactly one tick.
        /// </summary>
        private DispatcherTimer timer = new DispatcherTimer();
        /// <summary>
        /// Cleared at the start of every render and refilled by DrawHistogramGraphs at each
        /// channel's index; HitTest only sees the geometries from the most recent render.
        /// </summary>
        private Collection<StreamGeometry> histogramGeometries = new Collection<StreamGeometry>();

        /// <summary>
        /// The display setting that DisplaySetting_PropertyChanged is currently subscribed to.
        /// </summary>
        private DisplaySetting subscribedDisplaySetting;

        /// <summary>
        /// Initializes a new instance of the <see cref="HistogramGraphics"/> class.
        /// </summary>
        public HistogramGraphics()
            : base("HistogramGraphics")
        {
            SetMetadata(new GraphicElementMetadata(GraphicElementMetadata.GraphicElementFeatures.Fill | GraphicElementMetadata.GraphicElementFeatures.MoveNavigation | GraphicElementMetadata.GraphicElementFeatures.StretchNavigation));
            timer.Interval = timerDelay;
            // Timer_Tick stops the timer before calling SetModified, which makes this periodic
            // timer behave as a one-shot delay.
            timer.Tick += new EventHandler(this.Timer_Tick);
        }

        /// <summary>
        /// Gets or sets a value indicating whether to skip the first and last segments.
        /// </summary>
        /// <value>True if the first and last segments will be skipped; false otherwise.</value>
        public bool IsSkipEnabled
        {
            get
            {
                return this.isSkipEnabled;
            }

            set
            {
                // Read in RenderCore, which only turns it into skip flags when the histogram range
                // reaches the channel's lower or upper limit.
                if (this.isSkipEnabled != value)
                {
                    this.isSkipEnabled = value;
                    this.OnVisualPropertyChanged("IsSkipEnabled");
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the histograms are displayed on a logarithmic scale.
        /// </summary>
        /// <value>True if the histograms are displayed on a logarithmic scale; false otherwise.</value>
        public bool IsLogEnabled
        {
            get
            {
                return this.isLogEnabled;
            }

            set
            {
                // Only CalculatePoints reads this flag; it rescales the bins logarithmically
                // before they are normalized to the rectangle height.
                if (this.isLogEnabled != value)
                {
                    this.isLogEnabled = value;
                    this.OnVisualPropertyChanged("IsLogEnabled");
                }
            }
        }

        /// <summary>
        /// Gets or sets the histogram data.
        /// </summary>
        /// <value>A <see cref="ChannelHistogram"/> instance that holds the histogram data or an <see cref="ImageViewModel"/>.</value>
        public object Data
        {
            get
            {
                return this.data;
            }

            set
            {
                if (this.data != value)
                {
                    // The old view is detached before replacement so its events no longer reach
                    // this element; a ChannelHistogram or null reaches both calls as a null
                    // ImageViewModel and is ignored.
                    this.DetachFromImageView(this.data as ImageViewModel);
                    this.data = value;
                    this.AttachToImageView(this.data as ImageViewModel);
                    this.OnVisualPropertyChanged("Data");
                }
            }
        }

        /// <summary>
        /// Gets or sets the left coordinate of the <see cref="HistogramGraphics"/>.
        /// </summary>
        public double Left
        {
            get
            {
                return this.left;
            }

            set
            {
                if (this.left != value)
                {
                    this.left = value;
                    this.OnVisualPropertyChanged("Left");
                }
            }
        }

        /// <summary>
        /// Gets or sets the top coordinate of the <see cref="HistogramGraphics"/>.
        /// </summary>
        public double Top
        {
            get
            {
                return this.top;
            }

            set
            {
                if (this.top != value)
                {
                    this.top = value;
                    this.OnVisualPropertyChanged("Top");
                }
            }
        }

        /// <summary>
        /// Gets or sets the width of the <see cref="HistogramGraphics"/> element.
        /// </summary>
        public double Width
        {
            get
            {
                return this.width;
            }

            set
            {
                if (this.width != value)
                {
                    this.width = value;
                    this.OnVisualPropertyChanged("Width");
                }
            }
        }

        /// <summary>
        /// Gets or sets the height of the <see cref="HistogramGraphics"/> element.
        /// </summary>
        public double Height
        {
            get
            {
                return this.height;
            }

            set
            {
                if (this.height != value)
                {
                    this.height = value;
                    this.OnVisualPropertyChanged("Height");
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether to allow user selection by the mouse.
        /// </summary>
        /// <value>True if the histogram responds to mouse; false otherwise.</value>
        public bool AllowSelection
        {
            get
            {
                return this.allowSelection;
            }

            set
            {
                if (this.allowSelection != value)
                {
                    this.allowSelection = value;
                    this.OnVisualPropertyChanged("AllowSelection");
                }
            }
        }

        /// <summary>
        /// Gets or sets the stroke brush to use for rendering the grid.
        /// </summary>
        public Brush GridStroke
        {
            get
            {
                return this.gridStroke;
            }

            set
            {
                if (this.gridStroke != value)
                {
                    this.gridStroke = value;
                    this.OnVisualPropertyChanged("GridStroke");
                }
            }
        }

        /// <summary>
        /// Gets or sets the brush to use for rendering the labels.
        /// </summary>
        public Brush LabelBrush
        {
            get
            {
                return this.labelBrush;
            }

            set
            {
                if (this.labelBrush != value)
                {
                    this.labelBrush = value;
                    this.OnVisualPropertyChanged("LabelBrush");
                }
            }
        }

        /// <summary>
        /// Determines the channel setting that has a histogram at the specified <see cref="Point"/>.
        /// </summary>
        /// <param name="pt">The <see cref="Point"/> to test.</param>
        /// <param name="excludedChannel">The channel to exclude in the hit test.</param>
        /// <returns>A <see cref="ChannelSetting"/> that represents the hit histogram.</returns>
        public ChannelSetting HitTest(Point pt, ChannelSetting excludedChannel)
        {
            // Only image-view data has channels to hit, so a plain ChannelHistogram in Data always
            // yields null.
            ImageViewModel imageView = this.data as ImageViewModel;
            if (imageView == null)
            {
                return null;
            }

            DisplaySetting displaySetting = imageView.DisplaySetting;
            if (imageView.DisplaySetting == null)
            {
                return null;
            }

            // This pen is used only to widen the stroke hit test and is never drawn, so it needs
            // no brush; with a thickness of 7, a point within 3.5 units of an unfilled curve
            // counts as a hit.
            Pen pen = new Pen(null, 7.0);

            // The first containing geometry in channel order wins unless it belongs to the
            // excluded channel, so passing the current selection lets a click reach an overlapping
            // curve underneath.
            foreach (StreamGeometry geometry in this.histogramGeometries)
            {
                if (geometry != null)
                {
                    if (geometry.FillContains(pt) || geometry.StrokeContains(pen, pt))
                    {
                        // The position in the list equals the channel index because
                        // DrawHistogramGraphs inserts each geometry at its channel's index.
                        int index = this.histogramGeometries.IndexOf(geometry);
                        if (displaySetting.Channels[index] != excludedChannel)
                        {
                            return displaySetting.Channels[index];
                        }
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Loads this element from the specified <see cref="IXStorage"/>.
        /// </summary>
        /// <param name="st"><see cref="IXStorage"/> from which to load this element.</param>
        protected override void LoadFromXmlCore(IXStorage st)
        {
            base.LoadFromXmlCore(st);
            this.GridStroke = PropertyConverter.GetBrushFromInvariantString(st.GetAttributeValue("GridStroke", string.Empty), this.GridStroke);
        }

        /// <summary>
        /// Saves this element to the specified <see cref="IXStorage"/>.
        /// </summary>
        /// <param name="st"><see cref="IXStorage"/> to save to.</param>
        protected override void SaveToXmlCore(IXStorage st)
        {
            base.SaveToXmlCore(st);
            // The grid brush is written as an invariant string, so the stored value does not
            // depend on the current culture.
            st.SetAttributeValue("GridStroke", PropertyConverter.GetInvariantStringFromBrush(this.GridStroke));
        }

        /// <summary>
        /// Applies a linear transformation to this element.
        /// </summary>
        /// <param name="transform">The transformation to apply.</param>
        protected override void TransformCore(Transform transform)
        {
            // A null transform leaves position and size unchanged.
            if (transform == null)
            {
                return;
            }

            // Only two opposite corners are mapped, and the result is the axis-aligned rectangle
            // that they span.
            Point p1 = transform.Transform(new Point(this.Left, this.Top));
            Point p2 = transform.Transform(new Point(this.Left + this.Width, this.Top + this.Height));

            // Taking the minimum corner and absolute sizes keeps the size positive under flips,
            // e.g. Left 10 and Width 100 mirrored by a scale of -1 give corners -10 and -110, so
            // Left becomes -110 and Width stays 100.
            this.Left = p1.X < p2.X ? p1.X : p2.X;
            this.Top = p1.Y < p2.Y ? p1.Y : p2.Y;
            this.Width = Math.Abs(p2.X - p1.X);
            this.Height = Math.Abs(p2.Y - p1.Y);
        }

        /// <summary>
        /// Initializes this element.
        /// </summary>
        /// <param name="startPoint">The starting point of this element.</param>
        protected override void InitCore(Point startPoint)
        {
            // The new element gets its top-left at the start point and a default size of 256 by
            // 128.
            this.Left = startPoint.X;
            this.Top = startPoint.Y;
            this.Width = 256;
            this.Height = 128;
        }

        /// <summary>
        /// Renders the content of this element.
        /// </summary>
        /// <param name="drawingContext"><see cref="DrawingContext"/> to use for rendering.</param>
        /// <param name="renderContext">The context used for rendering.</param>
        protected override void RenderCore(DrawingContext drawingContext, RenderContext renderContext)
        {
            // A NaN or zero size means fill the container, so the container extent is used for
            // this render only and the stored size stays unchanged.
            double width = double.IsNaN(this.Width) || this.Width == 0 ? renderContext.ContainerExtent.Width : this.Width;
            double height = double.IsNaN(this.Height) || this.Height == 0 ? renderContext.ContainerExtent.Height : this.Height;
            // If the container also has no extent there is nothing to draw.
            if (width == 0 || height == 0)
            {
                return;
            }

            Rect bounds = new Rect(this.Left, this.Top, width, height);
            // This opacity applies to the grid and all curves until the Pop at the end of the
            // method.
            drawingContext.PushOpacity(0.8);

            // Geometries are cleared before drawing so that curves from channels that were removed
            // or skipped can no longer be hit.
            this.histogramGeometries.Clear();

            ImageViewModel imageView = this.data as ImageViewModel;
            if (imageView != null)
            {
                // Nothing is drawn until the view has a current image.
                if (imageView.CurrentImageAccessor == null)
                {
                    drawingContext.Pop();
                    return;
                }

                DisplaySetting setting = imageView.DisplaySetting;
                if (setting == null)
                {
                    drawingContext.Pop();
                    return;
                }

                // Grid values and labels follow the selected channel's range, or the first
                // channel's range when none is selected.
                if (setting.SelectedChannel != null)
                {
                    this.DrawGrid(drawingContext, bounds, setting.SelectedChannel.Histogram);
                }
                else if (setting.Channels.Count > 0)
                {
                    this.DrawGrid(drawingContext, bounds, setting.Channels[0].Histogram);
                }

                int channelCount = setting.Channels.Count;
                for (int i = 0; i < channelCount; i++)
                {
                    ChannelSetting channel = setting.Channels[i];
                    if (channel == null)
                    {
                        continue;
                    }

                    ChannelHistogram hist = channel.Histogram;
                    // When selection is disabled every curve counts as selected, so all of them
                    // are drawn filled and closed.
                    bool isSelected = channel == setting.SelectedChannel || !this.allowSelection;
                    if (hist == null || hist.ComponentData == null)
                    {
                        continue;
                    }

                    // Edge bins are dropped only where the histogram range reaches the channel
                    // limits: the first bin when RangeLow is 0, the last when RangeHigh equals
                    // MaxRangeHigh.
                    bool skipFirst = false;
                    bool skipLast = false;
                    if (this.IsSkipEnabled)
                    {
                        if (hist.RangeLow == 0)
                        {
                            skipFirst = true;
                        }

                        if (hist.RangeHigh == channel.MaxRangeHigh)
                        {
                            skipLast = true;
                        }
                    }

                    // A lone selected channel shows its component curves, which
                    // DrawHistogramGraphs colours blue, green and red by index; in every other
                    // case each channel contributes one intensity curve.
                    float[][] histData = channelCount == 1 && isSelected ? hist.ComponentData : new float[1][] { hist.IntensityData };
                    // The channel colour brush is used only when the view supports the channel's
                    // colour mode; neutral or fully transparent channels fall back to
                    // GetDefaultBrush.
                    Brush channelBrush = imageView.SupportedChannelColorModes.HasFlag(channel.ColorMode) ? channel.ChannelColorBrush : channel.Brush;
                    Brush brush = (channel.ColorMode == ChannelColorModes.Neutral) || (channel.Color.A == 0) ? GetDefaultBrush() : channelBrush;
                    this.DrawHistogramGraphs(drawingContext, histData, i, brush, bounds, isSelected, skipFirst, skipLast);
                }
            }

            // A ChannelHistogram in Data is drawn on its own: filled, white, with all edge bins
            // kept. Data holds one object, so at most one of the two branches draws.
            ChannelHistogram histogram = this.Data as ChannelHistogram;
            if (histogram != null)
            {
                this.DrawGrid(drawingContext, bounds, histogram);
                var data = histogram;
                var isSelected = true;
                if (data != null && data.ComponentData != null)
                {
                    this.DrawHistogramGraphs(
                        drawingContext,
                        data.ComponentData,
                        0,
                        Brushes.White,
                        bounds,
                        isSelected,
                        false,
                        false);
                }
            }

            // Removes the opacity pushed at the start of the render.
            drawingContext.Pop();
        }

        /// <summary>
        /// Renders the adorner layer of this element.
        /// </summary>
        /// <param name="drawingContext"><see cref="DrawingContext"/> to use for rendering.</param>
        /// <param name="renderContext">The context used for rendering.</param>
        protected override void RenderAdornerLayerCore(DrawingContext drawingContext, RenderContext renderContext)
        {
            Brush fill = SharedResources.HandleBrush;
            Pen stroke = base.GetHandlePen(renderContext);
            // Nine half-transparent circles mark the corners, the edge midpoints and the centre,
            // at the same positions as the handles from GetHandlesCore.
            drawingContext.PushOpacity(0.5);
            drawingContext.DrawEllipse(fill, stroke, new Point(this.Left, this.Top), base.HandleSize, base.HandleSize);
            drawingContext.DrawEllipse(fill, stroke, new Point(this.Left + (this.Width / 2), this.Top), base.HandleSize, base.HandleSize);
            drawingContext.DrawEllipse(fill, stroke, new Point(this.Left + this.Width, this.Top), base.HandleSize, base.HandleSize);
            drawingContext.DrawEllipse(fill, stroke, new Point(this.Left, this.Top + (this.Height / 2)), base.HandleSize, base.HandleSize);
            drawingContext.DrawEllipse(fill, stroke, new Point(this.Left + (this.Width / 2), this.Top + (this.Height / 2)), base.HandleSize, base.HandleSize);
            drawingContext.DrawEllipse(fill, stroke, new Point(this.Left + this.Width, this.Top + (this.Height / 2)), base.HandleSize, base.HandleSize);
            drawingContext.DrawEllipse(fill, stroke, new Point(this.Left, this.Top + this.Height), base.HandleSize, base.HandleSize);
            drawingContext.DrawEllipse(fill, stroke, new Point(this.Left + (this.Width / 2), this.Top + this.Height), base.HandleSize, base.HandleSize);
            drawingContext.DrawEllipse(fill, stroke, new Point(this.Left + this.Width, this.Top + this.Height), base.HandleSize, base.HandleSize);
            drawingContext.Pop();
        }

        /// <summary>
        /// Returns the collection of <see cref="Handle"/>s.
        /// </summary>
        /// <returns>A <see cref="HandleCollection"/> that represents the collection of handles.</returns>
        protected override HandleCollection GetHandlesCore()
        {
            // Ids follow a 3 by 3 reading order (1 to 3 top row, 4 to 6 middle row, 7 to 9 bottom
            // row), each with a cursor matching its resize direction; 5 is the centre move handle,
            // and id 0 covers the whole rectangle with the move cursor.
            HandleCollection handles = new HandleCollection();

            handles.Add(new Handle(this, 1, new EllipseGeometry(new Point(this.Left, this.Top), base.HandleSize, base.HandleSize), Cursors.SizeNWSE));
            handles.Add(new Handle(this, 2, new EllipseGeometry(new Point(this.Left + (this.Width / 2), this.Top), base.HandleSize, base.HandleSize), Cursors.SizeNS));
            handles.Add(new Handle(this, 3, new EllipseGeometry(new Point(this.Left + this.Width, this.Top), base.HandleSize, base.HandleSize), Cursors.SizeNESW));
            handles.Add(new Handle(this, 4, new EllipseGeometry(new Point(this.Left, this.Top + (this.Height / 2)), base.HandleSize, base.HandleSize), Cursors.SizeWE));
            handles.Add(new Handle(this, 5, new EllipseGeometry(new Point(this.Left + (this.Width / 2), this.Top + (this.Height / 2)), base.HandleSize, base.HandleSize), Cursors.ScrollAll));
            handles.Add(new Handle(this, 6, new EllipseGeometry(new Point(this.Left + this.Width, this.Top + (this.Height / 2)), base.HandleSize, base.HandleSize), Cursors.SizeWE));

            handles.Add(new Handle(this, 8, new EllipseGeometry(new Point(this.Left + (this.Width / 2), this.Top + this.Height), base.HandleSize, base.HandleSize), Cursors.SizeNS));
            handles.Add(new Handle(this, 9, new EllipseGeometry(new Point(this.Left + this.Width, this.Top + this.Height), base.HandleSize, base.HandleSize), Cursors.SizeNWSE));
            handles.Add(new Handle(this, 7, new EllipseGeometry(new Point(this.Left, this.Top + this.Height), base.HandleSize, base.HandleSize), Cursors.SizeNESW));
            handles.Add(new Handle(this, 0, new RectangleGeometry(new Rect(this.Left, this.Top, this.Width, this.Height)), Cursors.ScrollAll));
            return handles;
        }

        /// <summary>
        /// Determines whether this element intersects the specified <see cref="Rect"/>.
        /// </summary>
        /// <param name="rect"><see cref="Rect"/> to test.</param>
        /// <returns>True if this element intersects the specified <see cref="Rect"/>; false otherwise.</returns>
        protected override bool IntersectsRectCore(Rect rect)
        {
            // The stored Width and Height are tested here, not the container fallback that
            // RenderCore uses when they are NaN or zero.
            return rect.IntersectsWith(new Rect(this.Left, this.Top, this.Width, this.Height));
        }

        /// <summary>
        /// Maps a component curve index to blue, green or red for 0, 1 and 2; any other index gets
        /// null.
        /// </summary>
        private static Brush GetColorChannelBrush(int index)
        {
            switch (index)
            {
                case 0:
                    return Brushes.Blue;
                case 1:
                    return Brushes.Green;
                case 2:
                    return Brushes.Red;
                default:
                    return null;
            }
        }

        /// <summary>
        /// An application resource with this key can set the colour of neutral curves; if it is
        /// absent or not a SolidColorBrush, the result is white.
        /// </summary>
        private static Brush GetDefaultBrush()
        {
            Brush histogramGraphicsDefaultBrush = Application.Current.TryFindResource("HistogramGraphics_DefaultBrush") as SolidColorBrush;
            if (histogramGraphicsDefaultBrush != null)
            {
                return histogramGraphicsDefaultBrush;
            }

            return Brushes.White;
        }

        /// <summary>
        /// Handles the imageView.PropertyChanged event.
        /// </summary>
        /// <param name="sender">Sender of the event.</param>
        /// <param name="e"><see cref="PropertyChangedEventArgs"/> that contains the event data</param>
        private void ImageView_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // A change of the current image or of the display setting schedules a delayed redraw
            // through the timer; other properties are ignored.
            bool timerStart = false;
            if (e.PropertyName.Equals("CurrentImageAccessor", StringComparison.Ordinal))
            {
                timerStart = true;
            }
            else if (e.PropertyName.Equals("DisplaySetting", StringComparison.Ordinal))
            {
                ImageViewModel imageView = sender as ImageViewModel;
                if (imageView != null)
                {
                    // Removing the handler from the previously subscribed setting before adding it
                    // keeps a single subscription when the same display setting is reported again.
                    if (this.subscribedDisplaySetting != null)
                    {
                        this.subscribedDisplaySetting.PropertyChanged -= this.DisplaySetting_PropertyChanged;
                    }

                    this.subscribedDisplaySetting = imageView.DisplaySetting;
                    if (this.subscribedDisplaySetting != null)
                    {
                        this.subscribedDisplaySetting.PropertyChanged += this.DisplaySetting_PropertyChanged;
                    }

                    timerStart = true;
                }
            }

            // The timer is restarted only while it is idle, so the 20 ms delay counts from the
            // first change of a burst, not the last.
            if (timerStart && !this.timer.IsEnabled)
            {
                this.timer.Stop();
                this.timer.Start();
            }
        }

        /// <summary>
        /// Handles the DisplaySetting.PropertyChanged event.
        /// </summary>
        /// <param name="sender">Sender of the event.</param>
        /// <param name="e"><see cref="PropertyChangedEventArgs"/> that contains the event data</param>
        private void DisplaySetting_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            ImageViewModel imageView = this.Data as ImageViewModel;
            // Only changes to the histogram appearance id mark the element modified, and they do
            // so at once rather than through the timer.
            if (imageView != null && e.PropertyName.Equals("HistogramAppearanceModificationId", StringComparison.Ordinal))
            {
                this.SetModified();
            }
        }

        private void DrawHistogramGraphs(DrawingContext drawingContext, float[][] graphData, int channelIndex, Brush channelBrush, Rect rect, bool isSelected, bool skipFirst, bool skipLast)
        {
            // Runs one pass per curve: a single intensity curve, or several component curves for
            // one channel.
            for (int i = 0; i < graphData.Length; i++)
            {
                var bins = graphData[i];
                // A single curve uses the channel brush; several curves are coloured by their
                // index through GetColorChannelBrush.
                var brush = (graphData.Length == 1 ? channelBrush : GetColorChannelBrush(i));
                // The clone, set to 0.2 opacity, serves as the fill; cloning leaves the shared
                // channel brush unchanged.
                var outLineBrush = brush.Clone();

                var points = this.CalculatePoints(bins, rect, isSelected, skipFirst, skipLast);

                outLineBrush.Opacity = 0.2;
                // With selection disabled the outline also uses the faint clone, so every curve is
                // drawn muted.
                if (!this.allowSelection)
                {
                    brush = outLineBrush;
                }

                // Freezing makes the brush immutable for rendering; brushes that cannot be frozen
                // are used as they are.
                if (outLineBrush.CanFreeze)
                {
                    outLineBrush.Freeze();
                }

                StreamGeometry geometry = new StreamGeometry();
                using (var context = geometry.Open())
                {
                    // Only selected curves are filled and closed; for them CalculatePoints adds
                    // baseline points, so the fill reaches down to the bottom edge.
                    context.BeginFigure(points[0], isSelected, isSelected);
                    context.PolyLineTo(points, true, true);
                }

                geometry.Freeze();
                // Only single-curve draws are recorded, so when one channel shows its component
                // curves the list holds nothing for HitTest to find.
                if (graphData.Length <= 1)
                {
                    while (this.histogramGeometries.Count < channelIndex)
                    {
                        this.histogramGeometries.Add(null);
                    }

                    this.histogramGeometries.Insert(channelIndex, geometry);
                }

                drawingContext.DrawGeometry(outLineBrush, new Pen(brush, 1), geometry);
            }
        }

        private PointCollection CalculatePoints(float[] bins, Rect rect, bool filled, bool skipFirst, bool skipLast)
        {
            // The capacity is only an initial size; the collection grows for longer bin arrays.
            PointCollection collection = new PointCollection(258);

            // For filled curves the first and last points lie on the bottom edge, so the closing
            // segment runs along the baseline.
            if (filled)
            {
                collection.Add(new Point(rect.Left, rect.Top + rect.Height));
            }

            // -1 marks the maximum as not yet computed; later steps overwrite it with larger
            // values, and the log step starts it over.
            float max = -1;

            // Skipped bins are left at zero in a copy, so they draw at the baseline, and the
            // maximum comes from the kept bins only; e.g. {900, 5, 8, 7} with skipFirst becomes
            // {0, 5, 8, 7} with max 8.
            if (skipFirst || skipLast)
            {
                float[] tempBins = new float[bins.Length];
                for (int i = 0; i < bins.Length; i++)
                {
                    if (i == 0 && skipFirst)
                    {
                        continue;
                    }

                    if (i == (bins.Length - 1) && skipLast)
                    {
                        continue;
                    }

                    tempBins[i] = bins[i];
                    if (bins[i] > max)
                    {
                        max = bins[i];
                    }
                }

                bins = tempBins;
            }

            // Each bin is scaled so that the smallest nonzero value below 1 maps to 1 (the factor
            // stays 1 when all counts are at least 1), then log10(value + 1) is taken; e.g. counts
            // 0, 9 and 99 become 0, 1 and 2.
            if (this.IsLogEnabled)
            {
                float minVal = 1.0f;

                for (int i = 0; i < bins.Length - 1; ++i)
                {
                    if ((bins[i] != 0) && (bins[i] < minVal))
                    {
                        minVal = bins[i];
                    }
                }

                float[] tempBins = new float[bins.Length];
                double coef = 1.0f / minVal;
                max = -1;

                for (int i = 0; i < tempBins.Length; ++i)
                {
                    var newValue = (coef * bins[i]) + 1;
                    // Math.Max keeps every result at zero or above before the new maximum is
                    // taken.
                    tempBins[i] = Math.Max(0, (float)Math.Log10(newValue));
                    if (max < tempBins[i])
                    {
                        max = tempBins[i];
                    }
                }

                bins = tempBins;
            }
            else
            {
                // In linear mode the maximum is computed here only when the skip step has not
                // already set it.
                if (max < 0)
                {
                    for (int i = 0; i < bins.Length; i++)
                    {
                        if (bins[i] > max)
                        {
                            max = bins[i];
                        }
                    }
                }
            }

            // An all-zero histogram uses a factor of 1, so it draws a flat baseline instead of
            // dividing by zero.
            double coef2 = max == 0 ? 1 : (1.0 / max);
            // Each bin gets an equal horizontal slice and is plotted at the slice's left edge;
            // e.g. a width of 256 with 128 bins gives a unit of 2, so bin 10 lies at Left + 20.
            double unit = rect.Width / bins.Length;

            for (int i = 0; i < bins.Length; i++)
            {
                // The height is the bin's fraction of the maximum, from 0 to 1, measured up from
                // the bottom; a bin equal to the maximum reaches the top edge.
                double height = bins[i] * coef2;
                collection.Add(new Point(rect.Left + (i * unit), rect.Top + rect.Height - (height * rect.Height)));
            }

            if (filled)
            {
                // The closing point sits under the last bin's x position, one unit short of the
                // rectangle's right edge.
                collection.Add(new Point(rect.Left + ((bins.Length - 1) * unit), rect.Top + rect.Height));
            }

            return collection;
        }

        private void DrawGrid(DrawingContext drawingContext, Rect rect, ChannelHistogram channelHistogram)
        {
            // No grid is drawn without a histogram, for example when RenderCore passes a channel's
            // missing histogram.
            if (channelHistogram == null)
            {
                return;
            }

            // Everything pushed here must be popped on every exit path, which is why the early
            // return below pops first.
            drawingContext.PushOpacity(0.5);
            Pen gridPen = new Pen(this.gridStroke, 0.5);

            double left = rect.Left;
            double top = rect.Top;
            double right = rect.Left + rect.Width;
            double bottom = rect.Top + rect.Height;

            double high = channelHistogram.RangeHighValue;
            double low = channelHistogram.RangeLowValue;
            // Taking the absolute value lets a reversed range (high below low) produce a grid as
            // well.
            double range = high - low;
            if (range < 0)
            {
                range = -range;
            }

            // A degenerate, infinite or NaN range draws no grid lines at all.
            if (Math.Abs(range) < 0.000001 || double.IsInfinity(range) || double.IsNaN(range))
            {
                drawingContext.Pop();
                return;
            }

            // These steps give the largest power of ten not above the range for ranges over 1,
            // e.g. 255 gives exp 3 and interval 100; for ranges up to 1 they give 0.5 to 0.1 and
            // 0.05 to 0.01.
            int exp = 1;
            double interval = 1;

            if (range > 1)
            {
                for (double temp = range / 10.0; temp >= 1.0; temp /= 10.0)
                {
                    exp++;
                }

                interval = Math.Pow(10, exp - 1);
            }
            else
            {
                // eg. range 0.1 - 0.01
                for (double temp = range * 10; temp <= 1.0; temp *= 10)
                {
                    exp++;
                }

                interval = 1 / Math.Pow(10, exp);
            }

            // The interval is then adjusted toward 4 to 6 lines: multiplied by 1.5 when there are
            // too many and halved when too few, with one more correction; e.g. 255 goes from 100
            // to 50 (5.1 lines), and 1000 goes from 1000 to 500 and then 250 (4 lines).
            if ((range / interval) > 6)
            {
                interval += (interval / 2);
                if ((range / interval) < 4)
                {
                    interval -= (interval / 2);
                }
                else if ((range / interval) > 6)
                {
                    interval += (interval / 2);
                }
            }
            else if ((range / interval) < 4)
            {
                interval -= (interval / 2);
                if ((range / interval) > 6)
                {
                    interval += (interval / 2);
                }
                else if ((range / interval) < 4)
                {
                    interval -= (interval / 2);
                }
            }

            // histogram-X/histogram-width = screen-X/screen-width
            double unit = range / rect.Width;

            RectangleGeometry clipGeom = new RectangleGeometry(rect);
            // The clip keeps labels that start near the right edge inside the rectangle.
            drawingContext.PushClip(clipGeom);

            // This is the distance from low up to the next multiple of the interval; e.g. low 10
            // with interval 50 gives 40, so the first line is labelled 50, and low -30 gives 30,
            // labelled 0. A low of 0 gives a full interval, so no line is drawn at the left edge.
            double remainder = low % interval;
            if (remainder < 0)
            {
                remainder *= -1;
            }
            else
            {
                remainder = interval - remainder;
            }

            double startHistValue = remainder;

            // Hue histograms ignore the computed scale and use a fixed 0 to 360 range with a line
            // every 75, labelled as whole numbers.
            if (channelHistogram.IsHueModeSet)
            {
                range = 360;
                interval = 75;
                unit = range / rect.Width;
                remainder = low % interval;
                if (remainder < 0)
                {
                    remainder *= -1;
                }
                else
                {
                    remainder = interval - remainder;
                }

                startHistValue = remainder;

                for (double histValue = startHistValue; histValue < range; histValue += interval)
                {
                    // (histValue - low) / (hisHigh - low) = (screenValue - rect.Left / (rect.Left + rect.Width) - rect.Left)
                    // -- for unit calcs
                    // (histValue) / (highHist - low) = (screenValue - rect.Left) / rect.Width
                    // rect.Width * histValue = (screenValue - rect.Left) * (highHist - low)
                    // rect.left + (rect.Width * histValue / histRange) = screenValue
                    // rect.left + (histValue * unit) = screenValue
                    double screenValue = rect.Left + (histValue / unit);
                    // Lines left of zero are skipped, and the loop ends once a line would pass the
                    // right edge, since the values only increase.
                    if (screenValue < 0)
                    {
                        continue;
                    }

                    if (screenValue > (rect.Left + rect.Width))
                    {
                        break;
                    }

                    drawingContext.DrawLine(gridPen, new Point(screenValue, top), new Point(screenValue, bottom));
                    var value = histValue + low;
                    var label = string.Format("{0:N0}", value);
                    FormattedText formattedText = new FormattedText(label, CultureInfo.CurrentUICulture, System.Windows.FlowDirection.LeftToRight, new Typeface(FontFamily, this.FontStyle, this.FontWeight, this.FontStretch), 10, this.labelBrush);
                    drawingContext.DrawText(formattedText, new Point(screenValue + 3, top));
                }
            }
            else
            {
                // A positive interval guarantees that the loop advances.
                if (interval > 0)
                {
                    for (double histValue = startHistValue; histValue < range; histValue += interval)
                    {
                        // (histValue - low) / (hisHigh - low) = (screenValue - rect.Left / (rect.Left + rect.Width) - rect.Left)
                        // -- for unit calcs
                        // (histValue) / (highHist - low) = (screenValue - rect.Left) / rect.Width
                        // rect.Width * histValue = (screenValue - rect.Left) * (highHist - low)
                        // rect.left + (rect.Width * histValue / histRange) = screenValue
                        // rect.left + (histValue * unit) = screenValue
                        double screenValue = rect.Left + (histValue / unit);
                        if (screenValue < 0)
                        {
                            continue;
                        }

                        if (screenValue > (rect.Left + rect.Width))
                        {
                            break;
                        }

                        drawingContext.DrawLine(gridPen, new Point(screenValue, top), new Point(screenValue, bottom));
                        var value = histValue + low;

                        // Decimal places grow as the interval shrinks; e.g. an interval of 0.05
                        // gives three decimals, 0.25 gives two, and 1 or more gives none.
                        var label = string.Format("{0:N0}", value);
                        if (interval < 0.001)
                        {
                            label = string.Format("{0:N6}", value);
                        }
                        else if (interval < 0.01)
                        {
                            label = string.Format("{0:N4}", value);
                        }
                        else if (interval < 0.1)
                        {
                            label = string.Format("{0:N3}", value);
                        }
                        else if (interval < 1)
                        {
                            label = string.Format("{0:N2}", value);
                        }

                        // exp exceeds 6 mainly for ranges of a million or more (1,000,000 gives
                        // 7), and those labels switch to scientific notation except for zero.
                        if (exp > 6 && !DoubleUtility.IsZero(value))
                        {
                            label = string.Format("{0:E2}", value);
                        }

                        FormattedText formattedText = new FormattedText(label, CultureInfo.CurrentUICulture, System.Windows.FlowDirection.LeftToRight, new Typeface(FontFamily, this.FontStyle, this.FontWeight, this.FontStretch), 10, this.labelBrush);
                        drawingContext.DrawText(formattedText, new Point(screenValue + 3, top));
                    }
                }
            }

            // This first Pop removes the clip; the horizontal lines below are drawn under the grid
            // opacity only.
            drawingContext.Pop();

            // Four horizontal lines split the height into fifths; a height of 128 puts them at
            // 25.6, 51.2, 76.8 and 102.4 below the top.
            for (int i = 1; i < 5; i++)
            {
                var y = rect.Top + ((rect.Height * i) / 5);
                drawingContext.DrawLine(gridPen, new Point(left, y), new Point(right, y));
            }

            // Removes the grid opacity pushed at the start of DrawGrid.
            drawingContext.Pop();
        }

        private void Timer_Tick(object sender, EventArgs e)
        {
            // Stopping first makes each timer start produce exactly one SetModified call.
            this.timer.Stop();
            this.SetModified();
        }

        private void AttachToImageView(ImageViewModel imageView)
        {
            if (imageView != null)
            {
                // Removing the handler before adding it prevents a double subscription if the same
                // view is attached twice.
                imageView.PropertyChanged -= this.ImageView_PropertyChanged;
                imageView.PropertyChanged += this.ImageView_PropertyChanged;
                this.subscribedDisplaySetting = imageView.DisplaySetting;
                // The display setting may not exist yet; ImageView_PropertyChanged subscribes to
                // it once it is set.
                if (imageView.DisplaySetting != null)
                {
                    imageView.DisplaySetting.PropertyChanged -= this.DisplaySetting_PropertyChanged;
                    imageView.DisplaySetting.PropertyChanged += this.DisplaySetting_PropertyChanged;
                }
            }
        }

        private void DetachFromImageView(ImageViewModel imageView)
        {
            // Mirrors AttachToImageView so both handlers stop reaching this element once Data
            // changes.
            if (imageView != null)
            {
                imageView.PropertyChanged -= this.ImageView_PropertyChanged;
                if (imageView.DisplaySetting != null)
                {
                    imageView.DisplaySetting.PropertyChanged -= this.DisplaySetting_PropertyChanged;
                }
            }
        }
    }
}
