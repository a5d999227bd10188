/*
 * Defines event data for a camera alignment result: an angle, a validity flag and an error code,
 * plus start and end points of a line and a rectangle. The values are only stored, never checked
 * here.
 */
using System;
using System.Windows;

namespace Zenlelio.Micro.Acquisition.Wizards
{
    public class ApoTomeCameraAlignmentEventArgs : EventArgs
    {
        public ApoTomeCameraAlignmentEventArgs(double angle, bool valid, int errorcode, Point lineStart, Point lineEnd, Point rectStart, Point rectEnd)
        {
            Angle = angle;
            Valid = valid;
            Errorcode = errorcode;
            LineStart = lineStart;
            LineEnd = lineEnd;
            RectStart = rectStart;
            RectEnd = rectEnd;
        }

        public double Angle { get; set; }
        public bool Valid { get; set; }
        public int Errorcode { get; set; }
        public Point LineStart { get; set; }
        public Point LineEnd { get; set; }
        public Point RectStart { get; set; }
        public Point RectEnd { get; set; }
    }
}
