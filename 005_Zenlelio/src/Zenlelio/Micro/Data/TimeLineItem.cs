/*
 * Holds a timeline's position, its range width and an IsMoving flag, raising a change notification
 * only when a value actually changes. ChartPhysiologyTimeline copies its Value and Range here and
 * draws from these values while the item is attached.
 */
namespace Zenlelio.Micro.Data
{
    public class TimeLineItem : BindableBase
    {
        private double value;
        /// <summary>
        /// Starts at 0, not NaN, so an attached item whose range was never set makes the timeline
        /// draw no band.
        /// </summary>
        private double range;
        private bool isMoving;


        public double Value
        {
            get
            {
                return value;
            }
            set
            {
                if (this.value != value)
                {
                    this.value = value;
                    OnPropertyChanged("Value");
                }
            }
        }

        public double Range
        {
            get
            {
                return range;
            }
            set
            {
                if (range != value)
                {
                    range = value;
                    OnPropertyChanged("Range");
                }
            }
        }

        public bool IsMoving
        {
            get
            {
                return isMoving;
            }
            set
            {
                if (isMoving != value)
                {
                    isMoving = value;
                    OnPropertyChanged("IsMoving");
                }
            }
        }

    }
}
