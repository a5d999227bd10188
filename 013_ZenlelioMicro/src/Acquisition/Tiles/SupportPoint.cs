/*
 * A stage position (micrometres) at which the focus is measured; a focus surface is interpolated
 * through the support points of a region or of the whole sample holder.
 */
using System;
using System.Globalization;
using System.Windows;

namespace Zenlelio.Micro.Acquisition
{
    public class SupportPoint : IPositionedRegion
    {
        public SupportPoint()
        {
            TemplateShapeId = string.Empty;
        }

        public SupportPoint(double x, double y, double z)
        {
            TemplateShapeId = string.Empty;
            X = x;
            Y = y;
            Z = z;
        }

        public double X { get; set; }

        public double Y { get; set; }

        public double Z { get; set; }

        /// <summary>
        /// The id of the sample holder template shape the point belongs to (empty: none).
        /// </summary>
        public string TemplateShapeId { get; set; }

        public Point CenterPosition
        {
            get { return new Point(X, Y); }
        }

        /// <summary>
        /// The tile region whose support point this is; null for a point of the whole sample holder.
        /// </summary>
        public TileRegion ParentTileRegion { get; set; }

        public object Clone()
        {
            return MemberwiseClone();
        }

        /// <summary>
        /// A copy; detached from its tile region when detachFromRegion is set.
        /// </summary>
        public SupportPoint Clone(bool detachFromRegion)
        {
            SupportPoint clone = (SupportPoint)MemberwiseClone();
            if (detachFromRegion)
            {
                clone.ParentTileRegion = null;
            }

            return clone;
        }

        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "SupportPoint ({0}; {1}; {2})", X, Y, Z);
        }
    }
}
