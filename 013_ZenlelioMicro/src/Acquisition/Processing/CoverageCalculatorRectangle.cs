/*
 * Keeps the union of the rectangles added so far as a list of pieces that do not overlap one
 * another, so areas can be summed without counting any pixel twice. A new rectangle is dropped if
 * a stored piece already contains it, replaces a stored piece that it contains, or is cut into
 * pieces around the first stored piece it overlaps, with each piece added again in the same way.
 * The area and coverage queries then only sum the area of each stored piece, or of its
 * intersection with the query, and rely on the pieces staying disjoint.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media.Media3D;
using Rectangle = System.Windows.Rect;

namespace Zenlelio.Micro.Acquisition.Processing
{
	public class CoverageCalculatorRectangle
	{
        /// <summary>
        /// Null until the first rectangle with non-zero area is added; the query methods treat null
        /// as an empty union.
        /// </summary>
        private List<System.Drawing.Rectangle> splitters;

		#region public methods
		public void AddRectangle(System.Drawing.Rectangle r)
		{
			// Zero-area rectangles add nothing to the union and are never stored.
			if (IsEmptyAprox(r))
				return;
            if (splitters == null)
			{
                splitters = new List<System.Drawing.Rectangle>() { r };
				return;
			}
            // The loop returns as soon as it handles an overlap, so the recursive calls that
            // change the list never run while the loop goes on.
            int count = splitters.Count;
            for (int listIndex = 0; listIndex < count; ++listIndex)
			{
                var rtemp = splitters[listIndex];
				// Only the first overlapping piece is handled here; the recursive calls check the
				// remaining overlaps.
				if(IntersectsWithAprox(r, rtemp))
				{
					if(IsCompletelyContained(rtemp,r))
						return; // No harm done. keep state as it is. Do nothing
					if(IsCompletelyContained(r, rtemp)) // The old element is removed - adding list should still be the same
					{
						// The covered piece is removed and r is added again from the start, so r
						// is still checked against all the other pieces.
						splitters.RemoveAt(listIndex);
						AddRectangle(r);
						return;
					}
					// Example: stored (0,0,10,10) and new (5,0,10,10) give the single piece
					// (10,0,5,10), which is then added recursively against the rest of the list.
					var newRects = SplitUpIntoNonOverlapping(rtemp, r);
					foreach (System.Drawing.Rectangle rectTobeAdded in newRects)
					{
						AddRectangle(rectTobeAdded);
					}
					return;
				}
			}
			// Reached only when r overlaps no stored piece, which keeps the list disjoint.
			splitters.Add(r);
		}

		/// <summary>
		/// Divides the covered area by the query area and caps the result at 1. Example: query
		/// (0,0,10,10) with stored pieces (0,0,10,5) and (0,5,10,5) gives 100 / 100 = 1.
		/// </summary>
		public double CalcRatioOfAreaCovered(System.Drawing.Rectangle rectQuery)
		{
			var alreadyCoveredArea = CalcAreaOfIntersectionWithRectangle(rectQuery);
			// This also covers an empty query, because its covered area is 0, so the division
			// below never divides by zero.
			if (alreadyCoveredArea == 0)
				return 0.0;
			var rectQueryArea = rectQuery.Width * rectQuery.Height;
			var ret = Math.Min((double)alreadyCoveredArea / rectQueryArea, 1.0);
			// A result within about 2.2e-16 of 1 becomes exactly 1, so the caller's test for >=
			// 1.0 succeeds.
			if (Math.Abs(ret - 1.0) <= 2.220446049250313e-16)
				return 1;
			return ret;
		}

		/// <summary>
		/// Sums the intersection of the query with each stored piece; this equals the covered area
		/// only because the pieces do not overlap.
		/// </summary>
		public int CalcAreaOfIntersectionWithRectangle(System.Drawing.Rectangle rectQuery)
		{
			if (IsEmptyAprox(rectQuery))
				return 0;
			if (splitters != null)
			{
				int ret = 0;
                foreach (var r in splitters)
				{
					var isect = System.Drawing.Rectangle.Intersect(rectQuery, r);
					if (!isect.IsEmpty)
						ret += isect.Width * isect.Height;
				}
				return ret;
			}
			return 0;
		}

		/// <summary>
		/// Total area of the union, because the stored pieces are disjoint.
		/// </summary>
		public int CalcArea()
		{
            if (splitters != null)
                return splitters.Sum(r => r.Width * r.Height);
			return 0;
		}
		#endregion //public methods

		#region private methods
		/// <summary>
		/// Rectangle.IsEmpty is true only when all four fields are zero, so the area check also
		/// catches zero-width or zero-height rectangles placed elsewhere.
		/// </summary>
		private static bool IsEmptyAprox(System.Drawing.Rectangle r)
		{
			if (r.IsEmpty)
				return true;
			var area = r.Width * r.Height;
			return area == 0;
		}

		/// <summary>
		/// Rectangles that only touch at an edge give a zero-area intersection and count as not
		/// intersecting.
		/// </summary>
		private static bool IntersectsWithAprox(System.Drawing.Rectangle a, System.Drawing.Rectangle b)
		{
			var r = System.Drawing.Rectangle.Intersect(a, b);
			if (r.IsEmpty)
				return false;
			var area = r.Width * r.Height;
			return area != 0;
		}

		/// <summary>
		/// Assume rects intersect.
		/// </summary>
		private static List<System.Drawing.Rectangle> SplitUpIntoNonOverlapping(System.Drawing.Rectangle rA, System.Drawing.Rectangle rB)
		{
			// Returns the parts of rB that lie outside rA, choosing a branch by how rB lies
			// horizontally against rA: inside its width, sticking out on the left, sticking out on
			// the right, or wider on both sides.
			var ret = new List<System.Drawing.Rectangle>(3);
			// split up B into rectangles in a way that rA does not intersect with any of these elements.
			if (rB.X >= rA.X && rB.X + rB.Width <= rA.X + rA.Width)
			{
				// full intersection, rB completly contained in rA (fully above or fully lower)
				if (rA.Y > rB.Y)
				{
					// fully above
					var r1 = new System.Drawing.Rectangle(rB.X, rB.Y, rB.Width, rA.Y - rB.Y);
					ret.Add(r1);
				}
				if (rB.Y + rB.Height > rA.Y + rA.Height)
				{
					// fully lower
					var r1 = new System.Drawing.Rectangle(rB.X, rA.Y + rA.Height, rB.Width, rB.Y + rB.Height - rA.Y - rA.Height);
					ret.Add(r1);
				}
				// cut rB in two pieces - over and under rA - rA is wider and rB has to be cut at the sides.
			}
			else if (rB.X < rA.X && rB.X + rB.Width <= rA.X + rA.Width)
			{
				var r1 = new System.Drawing.Rectangle(rB.X, rB.Y, rA.X - rB.X, rB.Height);
				ret.Add(r1);
				if (rB.Y < rA.Y)
				{
					var r2 = new System.Drawing.Rectangle(rA.X, rB.Y, rB.X + rB.Width - rA.X, rA.Y - rB.Y);
					ret.Add(r2);
				}
				if (rB.Y + rB.Height > rA.Y + rA.Height)
				{
					var r2 = new System.Drawing.Rectangle(rA.X, rA.Y + rA.Height, rB.X + rB.Width - rA.X, rB.Y + rB.Height - rA.Y - rA.Height);
					ret.Add(r2);
				}
			}
			else if (rB.X >= rA.X && rB.X + rB.Width > rA.X + rA.Width)
			{
				var r1 = new System.Drawing.Rectangle(rA.X + rA.Width, rB.Y, rB.X + rB.Width - rA.X - rA.Width, rB.Height);
				ret.Add(r1);

				if (rB.Y < rA.Y)
				{
					var r2 = new System.Drawing.Rectangle(rB.X, rB.Y, rA.X + rA.Width - rB.X, rA.Y - rB.Y);
					ret.Add(r2);
				}
				if (rB.Y + rB.Height > rA.Y + rA.Height)
				{
					var r2 = new System.Drawing.Rectangle(rB.X, rA.Y + rA.Height, rA.X + rA.Width - rB.X, rB.Y + rB.Height - rA.Y - rA.Height);
					ret.Add(r2);
				}
			}
			else if (rB.X <= rA.X && rB.X + rB.Width >= rA.X + rA.Width) // ATTENTION includes the "same" case.
			{
				var r1 = new System.Drawing.Rectangle(rB.X, rB.Y, rA.X - rB.X, rB.Height);
				var r2 = new System.Drawing.Rectangle(rA.X + rA.Width, rB.Y, rB.X + rB.Width - rA.X - rA.Width, rB.Height);
				ret.Add(r1);
				ret.Add(r2);
				if (rA.Y > rB.Y)
				{
					// fully above
					var r3 = new System.Drawing.Rectangle(rA.X, rB.Y, rA.Width, rA.Y - rB.Y);
					ret.Add(r3);
				}
				else if (rA.Y + rA.Height > rB.Y && rA.Y + rA.Height < rB.Y + rB.Height) // avoid ret empty result. Sensless dist.
				{
					// fully lower
					var r3 = new System.Drawing.Rectangle(rA.X, rA.Y + rA.Height, rA.Width, rB.Y + rB.Height - rA.Y - rA.Height);
					ret.Add(r3);
				}
				// cut rB in three pieces - one before and one after rA - rB is wider and rA has to be cut at the sides.
			}
			return ret;
		}

		/// <summary>
		/// Shared edges count as contained, so identical rectangles contain each other.
		/// </summary>
		private static bool IsCompletelyContained(System.Drawing.Rectangle outer, System.Drawing.Rectangle inner)
		{
			if (inner.X >= outer.X && inner.X + inner.Width <= outer.X + outer.Width && inner.Y >= outer.Y && inner.Y + inner.Height <= outer.Y + outer.Height)
				return true;
			return false;
		}
		#endregion //private methods
	}
}
