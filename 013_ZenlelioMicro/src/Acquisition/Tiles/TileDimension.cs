/*
 * The size of one camera tile on the stage, in micrometres, and the offset of the acquired image's
 * centre from the optical axis (the sensor centre). A default value is empty (0x0): no camera frame
 * was known when it was made. SampleHolder lays tiles out with it; the acquisition engine caches
 * tile positions per dimension.
 */
using System;
using System.Globalization;

namespace Zenlelio.Micro.Acquisition
{
    /// <summary>
    /// Width, height and centre offset of a tile.
    /// </summary>
    public struct TileDimension : IEquatable<TileDimension>
    {
        public TileDimension(double width, double height)
            : this(width, height, 0, 0)
        {
        }

        public TileDimension(double width, double height, double centerOffsetX, double centerOffsetY)
            : this()
        {
            Width = width;
            Height = height;
            CenterOffsetX = centerOffsetX;
            CenterOffsetY = centerOffsetY;
        }

        public double Width { get; set; }

        public double Height { get; set; }

        /// <summary>
        /// Offset in X of the image centre from the sensor centre.
        /// </summary>
        public double CenterOffsetX { get; set; }

        /// <summary>
        /// Offset in Y of the image centre from the sensor centre.
        /// </summary>
        public double CenterOffsetY { get; set; }

        /// <summary>
        /// True when the tile has no area.
        /// </summary>
        public bool IsEmpty()
        {
            return Width <= 0 || Height <= 0;
        }

        public bool Equals(TileDimension other)
        {
            return Width.Equals(other.Width) && Height.Equals(other.Height)
                && CenterOffsetX.Equals(other.CenterOffsetX) && CenterOffsetY.Equals(other.CenterOffsetY);
        }

        public override bool Equals(object obj)
        {
            return obj is TileDimension && Equals((TileDimension)obj);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                int hash = Width.GetHashCode();
                hash = (hash * 397) ^ Height.GetHashCode();
                hash = (hash * 397) ^ CenterOffsetX.GetHashCode();
                return (hash * 397) ^ CenterOffsetY.GetHashCode();
            }
        }

        public static bool operator ==(TileDimension left, TileDimension right)
        {
            return left.Equals(right);
        }

        public static bool operator !=(TileDimension left, TileDimension right)
        {
            return !left.Equals(right);
        }

        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "{0}x{1} cent ({2};{3})", Width, Height, CenterOffsetX, CenterOffsetY);
        }
    }
}
