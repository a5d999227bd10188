/*
 * Holds one ruler segment: its range before scrolling, the visible part that SetDrawingRange
 * computes for the current viewport, and the length of one scale unit.
 */
namespace Zenlelio.Micro.Acquisition.Controls.TimeLineEditor
{
    using System.Runtime.CompilerServices;

    public class TimeScaleLocationX
    {
        /// <summary>
        /// Width of the segment scrolled off the left edge. The renderer divides it by
        /// ScaleUnitLength to find the first visible unit index.
        /// </summary>
        public double HideStartViewWidth
        {
            get
            {
                return this.hideStartViewWidth;
            }
            set
            {
                this.hideStartViewWidth = value;
            }
        }    

        /// <summary>
        /// End position inside the viewport. A value of -1 marks a segment with nothing visible.
        /// </summary>
        public double ViewStop
        {
            get
            {
                return this.viewStop;
            }
            set
            {
                this.viewStop = value;
            }
        }    

        public double OriginStop
        {
            get
            {
                return this.originStop;
            }
            set
            {
                this.originStop = value;
            }
        }    

        /// <summary>
        /// Start position before scrolling, compared against the viewport offset and width.
        /// </summary>
        public double OriginStart
        {
            get
            {
                return this.originStart;
            }
            set
            {
                this.originStart = value;
            }
        }  

        public double ViewStart
        {
            get
            {
                return this.viewStart;
            }
            set
            {
                this.viewStart = value;
            }
        }

        /// <summary>
        /// Defaults to 1.0, and negative values are clamped to 0.
        /// </summary>
        public double ScaleUnitLength
        {
            get
            {
                return this.scaleUnitLength;
            }
            set
            {
                if (value < 0.0)
                {
                    value = 0.0;
                }
                this.scaleUnitLength = value;
            }
        }   

        private double scaleUnitLength = 1.0;     

        private double originStart;

        private double originStop;

        private double viewStart;

        private double viewStop;

        private double hideStartViewWidth;
    }
}
