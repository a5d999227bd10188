/*
 * Holds a timeline position and its upper bound as change-notifying properties. Each setter raises
 * its notification only when the value really changes, so assigning the same value again is
 * silent.
 */
using CyriTix;

namespace Zenlelio.Micro.Processing.ViewModels
{
    public class CommonTimeLineParameter : BindableObject
    {
        private double timeLinePosition;
        public double TimeLinePosition 
        {
            get
            {
                return timeLinePosition;
            }
            set
            {
                if (timeLinePosition != value)
                {
                    timeLinePosition = value;                    
                    OnPropertyChanged("TimeLinePosition");
                }
            }
        }

        /// <summary>
        /// Starts at double.MaxValue, so there is no effective upper bound until a caller sets one.
        /// The setter does not clamp TimeLinePosition.
        /// </summary>
        private double timeLinePositionMaxium = double.MaxValue;
        public double TimeLinePositionMaxium
        {
            get
            {               
                return timeLinePositionMaxium;
            }
            set
            {
                if (timeLinePositionMaxium != value)
                {
                    timeLinePositionMaxium = value;
                    OnPropertyChanged("TimeLinePositionMaxium");
                }
            }
        }


    }
    
}
