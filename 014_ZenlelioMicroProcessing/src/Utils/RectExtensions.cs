/*
 * Geometry helpers on WPF Rect values, treating X/Y as the top-left corner and Width/Height as
 * extents. They compute the area of a rectangle and of the bounding box of two rectangles. They
 * also compute the overlap area and the perimeter, and test whether two rectangles intersect or
 * share an edge coordinate. EnlargedArea combines Enlarge and Area to measure how much a bounding
 * box grows.
 */
namespace Zenlelio.Micro.Processing.Utils
{
	using System;
	using System.Windows;

	internal static class RectExtensions
	{
        /// <summary>
        /// Tolerance Touches uses when comparing edge coordinates.
        /// </summary>
        public const Double MyDoubleEpsilon = 2.220446049250313E-16;

		/// <summary>
		/// Find area of rectangle which is changed if <c>this</c> is enlarged by another <c>Rect</c>.
		/// </summary>
		/// <param name="r">The base <c>Rect</c>.</param>
		/// <param name="other">The <c>Rect</c> to enlarge with.</param>
		/// <returns>The area difference</returns>
		public static Double EnlargedArea(this Rect r, Rect other)
		{
			// For example, (0,0,2,2) enlarged by (1,1,2,2) gives (0,0,3,3). The result is 9 − 4 =
			// 5.
			Rect n = r.Enlarge(other);
			return n.Area() - r.Area();
		}

		/// <summary>
		/// Find area of rectangle.
		/// </summary>
		/// <param name="r">The base <c>Rect</c>.</param>
		/// <returns>The calculated area</returns>
		public static Double Area(this Rect r)
		{
			return r.Width * r.Height;
		}

		/// <summary>
		/// Enlarge a rect by another.
		/// </summary>
		/// <param name="r">The base <c>Rect</c>.</param>
		/// <param name="other">The <c>Rect</c> to enlarge with.</param>
		/// <returns>A new <c>Rect</c> combining the given rects</returns>
		public static Rect Enlarge(this Rect r, Rect other)
		{
			Double left = r.X;
			Double top = r.Y;
			Double right = left + r.Width;
			Double bottom = top + r.Height;

			// Each edge is widened independently, so the result is the smallest box containing
			// both rectangles.
			if (other.X < left)
			{
				left = other.X;
			}
			if (other.X + other.Width > right)
			{
				right = other.X + other.Width;
			}
			if (other.Y < top)
			{
				top = other.Y;
			}
			if (other.Y + other.Height > bottom)
			{
				bottom = other.Y + other.Height;
			}

			return new Rect(left, top, right - left, bottom - top);
		}

		/// <summary>
		/// Find overlapped area of a <c>Rect</c> with another.
		/// </summary>
		/// <param name="r">The base <c>Rect</c>.</param>
		/// <param name="other">The <c>Rect</c> to overlap with.</param>
		/// <returns>The overlapped are or zero if none overlap</returns>
		public static Double OverlappedArea(this Rect r, Rect other)
		{
			Double x = Math.Min(r.X + r.Width, other.X + other.Width) - Math.Max(r.X, other.X);
			// An overlap of zero width, where the rectangles only share an edge, also returns 0.
			// For example, (0,0,4,4) and (2,1,4,4) give x = 4 − 2 = 2 and y = 4 − 1 = 3, so the
			// area is 6.
			if (x <= 0)
			{
				return 0;
			}

			Double y = Math.Min(r.Y + r.Height, other.Y + other.Height) - Math.Max(r.Y, other.Y);
			if (y <= 0)
			{
				return 0;
			}

			// overlapped rectangle found
			return x * y;
		}

		/// <summary>
		/// Calculate perimiter of <c>Rect</c>
		/// </summary>
		/// <param name="r">The <c>Rect</c> to calculate the perimiter for.</param>
		/// <returns>The perimiter</returns>
		public static Double Margin(this Rect r)
		{
			return 2 * (r.Width + r.Height);
		}

		public static Boolean IntersectsInclusiveWith(this Rect r, Rect other)
		{
			Double otherRight = other.X + other.Width;
			Double otherBottom = other.Y + other.Height;

			Double right = r.X + r.Width;
			Double bottom = r.Y + r.Height;

			// Uses <= on every comparison, so rectangles that only share an edge or a corner still
			// count as intersecting.
			return (r.X <= otherRight && other.X <= right && r.Y <= otherBottom && other.Y <= bottom);
		}

        public static Boolean Touches(this Rect r, Rect other)
        {
            var right = r.X + r.Width;
            var bottom = r.Y + r.Height;
            var otherRight = other.X + other.Width;
            var otherBottom = other.Y + other.Height;

            // Returns true when the two rectangles' left or right edges are equal within the
            // tolerance. This holds however far apart the rectangles are: (0,0,1,1) and (0,5,1,1)
            // match on X.
            if ((r.X >= other.X - MyDoubleEpsilon && r.X <= other.X + MyDoubleEpsilon) || (right >= otherRight - MyDoubleEpsilon && right <= otherRight + MyDoubleEpsilon))
            {
                return true;
            }
            // The same test for the top and bottom edges.
            if ((r.Y >= other.Y - MyDoubleEpsilon && r.Y <= other.Y + MyDoubleEpsilon) || (bottom >= otherBottom - MyDoubleEpsilon && bottom <= otherBottom + MyDoubleEpsilon))
            {
                return true;
            }
            // Also matches r's right edge against other's left edge, or r's left edge against other's right edge.
            if ((right <= other.X + MyDoubleEpsilon && right >= other.X - MyDoubleEpsilon) || (r.X <= otherRight + MyDoubleEpsilon && r.X >= otherRight - MyDoubleEpsilon))
            {
                return true;
            }
            // Matches r's bottom edge against other's top edge, or r's top edge against other's bottom edge, within the tolerance.
            if ((bottom <= other.Y + MyDoubleEpsilon && bottom >= other.Y - MyDoubleEpsilon) || (r.Y <= otherBottom + MyDoubleEpsilon && r.Y >= otherBottom - MyDoubleEpsilon))
            {
                return true;
            }

            return false;
        }
	}
}
