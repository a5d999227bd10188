/*
 * Renders a PhysiologyChart's timeline, markers, playhead and zoom rectangle on this control. The
 * drawing itself is left to the chart, and the control redraws whenever the chart signals a
 * timeline-selection refresh.
 */
using System.Windows.Media;
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;

namespace Zenlelio.Micro.Processing.Controls
{
    public class TimeLineSelectionControl : UserControl
    {
        private Data.PhysiologyChart chart;

        public Data.PhysiologyChart Chart
        {
            get
            {
                return chart;
            }
            set
            {
                // The subscription moves with the chart, so a replaced chart no longer triggers
                // redraws here; assigning the same chart does nothing.
                if (chart != value)
                {
                    //remove event handler
                    if (chart != null)
                        chart.PropertyChanged -= OnChartPropertyChanged;

                    chart = value;

                    //add event handler
                    if (chart != null)
                        chart.PropertyChanged += OnChartPropertyChanged;
                }
            }
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            base.OnRender(drawingContext);

            if (Chart == null) { return; }

            // Timeline and markers are clipped to the plotting area, and the Pop below must match
            // this push before the playhead is drawn.
            drawingContext.PushClip(new RectangleGeometry(Chart.PlottingArea));
            Chart.DrawTimeline(drawingContext);
            if (Chart.IsMarkerVisible)
            {
                Chart.DrawMarkers(drawingContext);
            }
            drawingContext.Pop();

            // Drawn after Pop, so the playhead is not limited to the plotting area.
            Chart.DrawTimeLinePlayHead(drawingContext);

            Rect rect = Chart.GetZoomRect();
            if (!rect.IsEmpty)
            {
                Pen pen = new Pen(Brushes.DarkGray, 1.0);
                // Brushes.Gray is a frozen shared brush, so it must be cloned before its opacity
                // can be set.
                Brush brush = Brushes.Gray.Clone();
                brush.Opacity = 0.5;
                drawingContext.DrawRectangle(brush, pen, rect);
            }
        }

        private void OnChartPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only this property name causes a redraw; all other chart changes are ignored here.
            if (e.PropertyName.Equals("RefreshTimeLineSelection"))
            {
                this.InvalidateVisual();
            }
        }
    }
}
