/*
 * Works with orientations made of three flags, flip, reverse and rotate, which give eight cases.
 * Transform applies them to a point in this order: flip negates y, reverse negates x, and then
 * rotate turns (x, y) into (-y, x); any offset is added last. The int, double, Point, Vector, Size
 * and Rect overloads all follow this rule, and Combine, Inverse and ToMatrix give results
 * consistent with it. A change to the flag order in Transform therefore affects all of them.
 */
using System;
using System.Windows;

namespace CyriTix
{
	public class ImageOrientationHelper
	{
		#region Combine Orientations

		/// <summary>
		/// The result acts like Transform with o2 followed by Transform with o1; for example,
		/// Combine(Flip, Rotate) gives Reverse plus Rotate, and both map (x, y) to (-y, -x).
		/// </summary>
		public static ImageOrientation Combine(ImageOrientation o1, ImageOrientation o2)
		{
			bool f = (o1 & ImageOrientation.Flip) != 0;
			bool r = (o1 & ImageOrientation.Reverse) != 0;
			bool t = (o1 & ImageOrientation.Rotate) != 0;
			bool F = (o2 & ImageOrientation.Flip) != 0;
			bool R = (o2 & ImageOrientation.Reverse) != 0;
			bool T = (o2 & ImageOrientation.Rotate) != 0;
			// Rotate first;
			if (T)
			{
				var fx = f;
				f = r;
				r = fx;
			}
			bool x = f != F;
			bool X = r != R;
			bool y = t ? true : T;
			// Two rotations make a half turn, which equals flip plus reverse, so rotate is cleared
			// and both mirror bits toggle.
			if (t && T)
			{
				y = false;
				x = !x;
				X = !X;
			}
			return (ImageOrientation)((x ? 1 : 0) | (X ? 2 : 0) | (y ? 4 : 0));
		}

		public static ImageOrientation Inverse(ImageOrientation o)
		{
			bool f = (o & ImageOrientation.Flip) != 0;
			bool r = (o & ImageOrientation.Reverse) != 0;
			bool t = (o & ImageOrientation.Rotate) != 0;
			// Mirrors are their own inverse; with rotate, undoing it swaps and negates the mirror
			// bits, so Rotate alone inverts to Flip, Reverse and Rotate.
			if ( t )
			{
				var h = f;
				f = !r;
				r = !h;
			}
			return (ImageOrientation)((f ? 1 : 0) | (r ? 2 : 0) | (t ? 4 : 0));
		}

		#endregion Combine Orientations

		#region Transformations

		#region int Transformations

		public static void Transform(ImageOrientation o, ref int x, ref int y)
		{ Transform(o, ref x, ref y, 0, 0); }

		public static void Transform(ImageOrientation o, ref int x, ref int y, int dx, int dy)
		{
			if ((o & ImageOrientation.Flip) != 0)
				y = -y;
			if ((o & ImageOrientation.Reverse) != 0)
				x = -x;
			if ((o & ImageOrientation.Rotate) != 0)
			{
				var h = x;
				x = -y;
				y = h;
			}
			x += dx;
			y += dy;
		}


		#endregion int Transformations

		#region double Transformations

		public static void Transform(ImageOrientation o, ref double x, ref double y)
		{ Transform(o, ref x, ref y, 0, 0); }

		public static void Transform(ImageOrientation o, ref double x, ref double y, double dx, double dy)
		{
			if ((o & ImageOrientation.Flip) != 0)
				y = -y;
			if ((o & ImageOrientation.Reverse) != 0)
				x = -x;
			if ((o & ImageOrientation.Rotate) != 0)
			{
				var h = x;
				x = -y;
				y = h;
			}
			x += dx;
			y += dy;
		}

		#endregion double Transformations

		#region Point Transformations

		public static Point Transform(ImageOrientation o, Point p)
		{ return Transform(o, p, new Vector(0, 0)); }

		public static Point Transform(ImageOrientation o, Point p, Vector d)
		{
			double x = p.X;
			double y = p.Y;
			Transform(o, ref x, ref y);
			return new Point(x + d.X, y + d.Y);
		}

		#endregion Point Transformations

		#region Vector Transformations

		public static Vector Transform(ImageOrientation o, Vector v)
		{
			double x = v.X;
			double y = v.Y;
			Transform(o, ref x, ref y);
			return new Vector(x, y);
		}

		#endregion Vector Transformations

		#region Size Transformations

		public static System.Drawing.Size Transform(ImageOrientation o, System.Drawing.Size s)
		{
			double w = s.Width;
			double h = s.Height;
			Transform(o, ref w, ref h);
			// The absolute values make rotate swap width and height, so 640 x 480 becomes 480 x
			// 640, while mirrors leave the size unchanged.
			return new System.Drawing.Size((int)Math.Abs(w), (int)Math.Abs(h));
		}

		public static System.Windows.Size Transform(ImageOrientation o, System.Windows.Size s)
		{
			double w = s.Width;
			double h = s.Height;
			Transform(o, ref w, ref h);
			return new System.Windows.Size(Math.Abs(w), Math.Abs(h));
		}


		#endregion Size Transformations

		#region Rect Transformations

		public static Rect Transform(ImageOrientation o, Rect rect)
		{ return Transform(o, rect, new Vector(0, 0)); }

		public static Rect Transform(ImageOrientation o, Rect rect, Vector d)
		{
			double l = rect.Left;
			double r = rect.Right;
			double t = rect.Top;
			double b = rect.Bottom;
			Transform(o, ref l, ref t, d.X, d.Y);
			Transform(o, ref r, ref b, d.X, d.Y);
			// Both corners move with the offset, and min and abs rebuild a normal rect because
			// mirroring can swap which corner is left or top.
			return new Rect(Math.Min(l, r), Math.Min(t, b), Math.Abs(r - l), Math.Abs(b - t));
		}

		#endregion Rect Transformations

		#endregion  Transformations

		#region ToMatrix

		/// <summary>
		/// The entries fit Transform when read as x' = mxx*x + mxy*y and y' = myx*x + myy*y; Rotate
		/// alone gives mxy = -1 and myx = 1.
		/// </summary>
		public static void ToMatrix(ImageOrientation o, out double mxx, out double mxy, out double myx, out double myy)
		{
			bool fx = (o & ImageOrientation.Flip) != 0;
			bool rx = (o & ImageOrientation.Reverse) != 0;
			bool tx = (o & ImageOrientation.Rotate) != 0;
			if (!tx)
			{
				mxx = rx ? -1 : 1;
				mxy = 0;
				myx = 0;
				myy = fx ? -1 : 1;
				return;
			}
			mxx = 0;
			mxy = -(fx ? -1 : 1);
			myx = rx ? -1 : 1;
			myy = 0;
			return;
		}

		#endregion ToMatrix

		#region IsImageOrientationValid

		public static bool IsImageOrientationValid(ImageOrientation orientation)
		{
			// This is only a range check against Original and FlipReverseRotate.
			if ((int)orientation < (int)ImageOrientation.Original) return false;
			if ((int)orientation > (int)ImageOrientation.FlipReverseRotate) return false;
			return true;
		}

		#endregion IsImageOrientationValid

	}
}
