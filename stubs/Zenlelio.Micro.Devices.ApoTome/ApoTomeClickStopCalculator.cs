// Stand-in for the device host's ApoTome click-stop calculator: which click stop of the click-stop table a zoom
// position is on for an objective.
using System;

namespace Zenlelio.Micro.Devices.ApoTome
{
    public class ApoTomeClickStopCalculator
    {
        private readonly ApoTomeClickStopInfo clickStopInfo;

        public ApoTomeClickStopCalculator(ApoTomeClickStopInfo clickStopInfo)
        {
            this.clickStopInfo = clickStopInfo;
        }

        /// <summary>
        /// Index of the click stop whose zoom position lies within the entry's tolerance of the given
        /// zoom position, in the table entry of the objective's magnification; -1 when there is no
        /// such entry or the zoom is on no click stop.
        /// </summary>
        public int GetClickStopIndexFromZoomPositionAndObjectiveMagnification(double zoomPosition, double objectiveMagnification)
        {
            if (this.clickStopInfo == null)
            {
                return -1;
            }

            foreach (ApoTomeClickStopInfoElement element in this.clickStopInfo)
            {
                if (element == null || element.ZoomPositions == null || Math.Abs(element.Magnification - objectiveMagnification) > 1e-6)
                {
                    continue;
                }

                for (int i = 0; i < element.ZoomPositions.Length; i++)
                {
                    if (Math.Abs(element.ZoomPositions[i] - zoomPosition) <= element.Tolerance)
                    {
                        return i;
                    }
                }
            }

            return -1;
        }
    }
}
