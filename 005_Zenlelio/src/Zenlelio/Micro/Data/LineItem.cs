/*
 * Holds one point of a plotted line along with the raw X and Y values behind it, and keeps double
 * copies of those values when both are non-NaN doubles. The constructor decides validity once, and
 * later setters change the stored values without rechecking it. Setting the point or a raw value
 * raises PropertyChanged; the coordinate and double setters raise nothing.
 */
using System.ComponentModel;
using System.Windows;

namespace Zenlelio.Micro.Data
{
    public class LineItem : INotifyPropertyChanged
    {
        private Point point;
        private object valueY;
        private object valueX;
        private double valueYdbl;
        private double valueXdbl;

        //This is a flag indicating if the valueX and valueY are valid 
        //double values.
        private bool isValidDoubleData;

        /// <summary>
        /// For boxed 2.0 and 3.5, the doubles are copied and the data is valid. For a boxed int 2,
        /// the is-double test fails, so both doubles stay at their default 0 and the data is not
        /// valid.
        /// </summary>
        public LineItem(Point point, object valueX, object valueY)
        {
            this.point = point;
            this.valueX = valueX;
            this.valueY = valueY;

            this.isValidDoubleData = false;

            if (valueX == null || valueY == null)
            {
                // If either value is null, both doubles are set to NaN.
                this.valueXdbl = double.NaN;
                this.valueYdbl = double.NaN;
            }
            else
            {
                if (valueX is double && valueY is double)
                {
                    this.valueXdbl = (double)valueX;
                    this.valueYdbl = (double)valueY;

                    if (!double.IsNaN(this.valueXdbl) && !double.IsNaN(this.valueYdbl))
                    {
                        this.isValidDoubleData = true;
                    }
                }
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public bool IsValidDoubleData
        {
            get { return this.isValidDoubleData; }
        }

        public double ItemPointX
        {
            get { return this.point.X; }
            // This writes the X of the stored Point directly and raises no change notification.
            set { this.point.X = value; }
        }

        public double ItemPointY
        {
            get { return this.point.Y; }
            set { this.point.Y = value; }
        }

        public Point ItemPoint
        {
            get { return this.point; }
            set { this.point = value; OnPropertyChanged("ItemPoint"); }
        }

        public double ItemValueYDbl
        {
            get { return this.valueYdbl; }
            set { this.valueYdbl = value; }
        }

        public double ItemValueXDbl
        {
            get { return this.valueXdbl; }
            set { this.valueXdbl = value; }
        }

        public object ItemValueY
        {
            get { return this.valueY; }
            set { this.valueY = value; OnPropertyChanged("ItemValueY"); }
        }

        public object ItemValueX
        {
            get { return this.valueX; }
            set { this.valueX = value; OnPropertyChanged("ItemValueX"); }
        }

        /// <summary>
        /// The event is raised only when a handler is attached.
        /// </summary>
        protected virtual void OnPropertyChanged(string propertyName)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
