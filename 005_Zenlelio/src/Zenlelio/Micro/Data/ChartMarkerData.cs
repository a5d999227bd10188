/*
 * Holds a named, described marker that spans X from StartPositionX to EndPositionX in a given
 * display colour, as plain properties with no logic.
 */
using System;
using System.Windows.Media;

namespace Zenlelio.Micro.Data
{
    public class ChartMarkerData
    {
        #region Properties

        public String Name { get; set; }
        public String Description { get; set; }
        public double StartPositionX { get; set; }
        public double EndPositionX { get; set; }
        public Color Color { get; set; }

        #endregion
    }
}
