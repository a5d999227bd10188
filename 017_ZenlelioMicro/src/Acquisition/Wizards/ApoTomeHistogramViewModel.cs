using System;
using System.Windows;
using System.Windows.Threading;
using Zenlelio.Micro.Devices.ApoTome;

namespace Zenlelio.Micro.Acquisition.Wizards
{
    /// <summary>
    /// Carries the raw canvas coordinates of a click on the histogram, copied from the Point.
    /// </summary>
    public class HistogramPositionClickedEventArgs : EventArgs
    {
        public HistogramPositionClickedEventArgs(Point wpt)
        {
            PositionX = wpt.X;
            PositionY = wpt.Y;
        }
        public double PositionX { get; set; }
        public double PositionY { get; set; }
    }

     /// <summary>
     /// Wraps a DiagramData object for the histogram plot and raises HistogramDataChanged on the UI
     /// thread after each data change. Axis limits must be set through Initialize before points are
     /// added. A click on the canvas is only forwarded as coordinates to the subscribers; this
     /// class does not turn it into a data position.
     /// </summary>
     public class ApoTomeHistogramViewModel : ViewModelBase
    {
        /// <summary>
        /// Replaced as a whole by Initialize, so callers should not keep a reference to it.
        /// </summary>
        DiagramData diagramData = new DiagramData();

        public ApoTomeHistogramViewModel()
        {
        }

        public event EventHandler<HistogramPositionClickedEventArgs> HistogramPositionClicked;

        public event EventHandler HistogramDataChanged;

        public int CurrentPosition
        {
            get { return diagramData.CurrentPosition; }
            // Redraws on every set, even when the value is unchanged.
            set
            {
                diagramData.CurrentPosition = value;
                Refresh();
            }
        }

        public int CurrentIndex
        {
            get { return diagramData.CurrentIndex; }
        }

        public int OptimumPosition
        {
            get { return diagramData.OptimumPosition; }
        }

        public bool HasOptimum
        {
            get { return diagramData.HasOptimum; }
        }

        public int Count
        {
            get { return diagramData.Count; }
        }

        public int MinX
        {
            get
            {                
                return diagramData.MinX;
            }
            // Changing the X limits raises only PropertyChanged. It does not call Refresh, so the
            // plot redraws on the next data change or Refresh.
            set
            {
                if (value != diagramData.MinX)
                {
                    diagramData.MinX = value;
                    OnPropertyChanged("MinX");
                }
            }
        }

        public int MaxX
        {
            get
            {
                return diagramData.MaxX;
            }
            set
            {
                if (value != diagramData.MaxX)
                {
                    diagramData.MaxX = value;
                    OnPropertyChanged("MaxX");
                }
            }
        }

        public double MinY
        {
            get
            {
                return diagramData.MinY;
            }
        }

        public double MaxY
        {
            get
            {
                return diagramData.MaxY;
            }
        }

        public void CanvasClicked(double x, double y)
        {
            // With no subscriber the click is dropped.
            if (HistogramPositionClicked == null)
                return;

            Point wpt = new Point(x, y);
            HistogramPositionClicked(this, new HistogramPositionClickedEventArgs(wpt));
        }

        public void Initialize(ApoTomeUtilities.DiagramDataType type, int min, int max)
        {
            // Discards all earlier points and options and starts with a new data object of the
            // given type.
            diagramData = new DiagramData(100, type);
            diagramData.MinX = min;
            diagramData.MaxX = max;
            Refresh();
        }

        public void Reset()
        {
            // Keeps the X limits across DiagramData.Reset by saving them first and writing them
            // back afterwards, whatever Reset does to them.
            int min = diagramData.MinX;
            int max = diagramData.MaxX;

            diagramData.Reset();

            diagramData.MinX = min;
            diagramData.MaxX = max;
            Refresh();
        }

        public void AddOrReplaceItem(int x, double y)
        {
            // Each added point triggers a redraw, so adding many points in a loop redraws once per
            // point.
            diagramData.AddOrReplaceItem(x, y);
            Refresh();
        }

        /// <summary>
        /// The result depends on DiagramData.GetItem; x and y are only meaningful when it returns
        /// true.
        /// </summary>
        public bool GetItem(int index, out int x, out double y)
        {
            return diagramData.GetItem(index, out x, out y);
        }

        public void Refresh()
        {
            if (HistogramDataChanged != null)
            {
                if (Dispatcher.CurrentDispatcher == System.Windows.Application.Current.Dispatcher)
                {
                    HistogramDataChanged(this, EventArgs.Empty);
                }
                else
                {
                    System.Windows.Application.Current.Dispatcher.Invoke(() =>
                    {
                        HistogramDataChanged(this, EventArgs.Empty);
                    });
                }
            }
        }

        private void DiagramData_DataChanged(object sender, EventArgs args)
        {
        }
    }
}
