using System;

namespace Zenlelio.Micro.Graphics
{
    /// <summary>
    /// Identifies one shape for highlighting: the id of its shapes collection (IShapes.ShapesID)
    /// and the shape's id within it (IShape.ShapeID).
    /// </summary>
    public struct ShapeIdentifier : IEquatable<ShapeIdentifier>
    {
        /// <summary>Gets or sets the id of the shapes collection.</summary>
        public int ShapesId { get; set; }

        /// <summary>Gets or sets the id of the shape within its collection.</summary>
        public int ShapeId { get; set; }

        public bool Equals(ShapeIdentifier other)
        {
            return this.ShapesId == other.ShapesId && this.ShapeId == other.ShapeId;
        }

        public override bool Equals(object obj)
        {
            return obj is ShapeIdentifier && this.Equals((ShapeIdentifier)obj);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                return (this.ShapesId * 397) ^ this.ShapeId;
            }
        }

        public override string ToString()
        {
            return this.ShapesId + "/" + this.ShapeId;
        }
    }
}
