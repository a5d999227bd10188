/*
 * Carries the outcome of one volume measurement in the 3D view: a center point, three extents and
 * the volume, all plain settable values with no checks.
 */
using System.Windows.Media.Media3D;

namespace CyriTix.ViewModels
{
    public class VolumeMeasurementResult
        : TopoMeasurementResult
    {
        public Point3D Center
        { get; set; }
        public double Length
        { get; set; }
        public double Width
        { get; set; }
        public double Height
        { get; set; }
        public double Volume
        { get; set; }
    }
}
