/*
 * Measurement module for the drawn shapes of a region. It shares the geometric measurement of its
 * Measure2d, and codes a region class ID and a shape type into one shapes ID (class in bits 0-7,
 * type in bits 8-15), the ID that shapes written by the analysis carry.
 */
namespace Zenlelio.Micro.Analyzing.Measurement
{
    /// <summary>
    /// Represents a measurement module for the drawn shapes of a region.
    /// </summary>
    public class Measure2dDraw : Measure2dBase
    {
        /// <summary>
        /// The geometric measurement the shapes are drawn from; set by Measure2d.
        /// </summary>
        public Measure2dGeometric Geometric { get; internal set; }

        /// <summary>
        /// Packs the shape type into bits 8-15 and the region class ID into bits 0-7.
        /// </summary>
        public static int CodeShapesID(int regionClassID, DrawShapesType shapesType)
        {
            return (((int)shapesType & 0xff) << 8) | (regionClassID & 0xff);
        }

        /// <summary>
        /// Reverses CodeShapesID.
        /// </summary>
        public static void DecodeShapesID(int shapesID, out int regionClassID, out DrawShapesType shapesType)
        {
            regionClassID = shapesID & 0xff;
            shapesType = (DrawShapesType)((shapesID >> 8) & 0xff);
        }
    }
}
