using Zenlelio.Micro.Diagnostics;

namespace Zenlelio.Micro.Graphics
{

    /// <summary>
    /// Enum, for circle primitve and circle geometry.
    /// </summary>
    public enum ShapeType
    {
        Polygon,
        Circle,
        Line,
        Point,
        Text,
        Rectangle,
        /// <summary>
        /// Shape kinds in native order; implicit values shift when members are inserted, which
        /// breaks matching native code.
        /// </summary>
        CrackRegion,    // Changing this enumeration requires VIS-21424 changes 
        Ellipse,
        Custom
    }
}
