/*
 * Describes widths on the four sides of a 2D image along with a border mode, optional attached
 * data and a margin flag, and supports equality, containment tests and in-place growing or
 * shrinking. Constructors set mode to 1 unless a mode is passed, while Empty and new
 * Image2dBorder() leave it at 0.
 */
using System;

namespace CyriTix.Primitives
{
	public struct Image2dBorder : System.ICloneable
	{
		/// <summary>
		/// Default value with all sides 0 and mode 0, so it equals new Image2dBorder() but not new
		/// Image2dBorder(0), whose mode is 1; IsEmpty is true for both.
		/// </summary>
		private static readonly Image2dBorder s_empty = new Image2dBorder();

		/// <summary>
		/// The public fields and the properties below read and write the same storage.
		/// </summary>
		public int left;
		public int top;
		public int right;
		public int bottom;
		/// <summary>
		/// Mode is kept as an int and cast to and from BorderMode by the Mode property, so any int
		/// value can be stored.
		/// </summary>
		public int mode;
		public object relatedData;
		private bool useAsMargin;

		public Image2dBorder( int uniformLength )
		{
			left = top = right = bottom = uniformLength;
			mode = 1;
			relatedData = null;
			useAsMargin = false;
		}

		public Image2dBorder( int uniformLength, BorderMode mode )
		{
			left = top = right = bottom = uniformLength;
			this.mode = (int)mode;
			relatedData = null;
			useAsMargin = false;
		}

		public Image2dBorder( int left, int top, int right, int bottom )
		{
			this.left = left;
			this.top = top;
			this.right = right;
			this.bottom = bottom;
			mode = 1;
			relatedData = null;
			useAsMargin = false;
		}

		public Image2dBorder( int left, int top, int right, int bottom, BorderMode mode )
		{
			this.left = left;
			this.top = top;
			this.right = right;
			this.bottom = bottom;
			this.mode = (int)mode;
			relatedData = null;
			useAsMargin = false;
		}

		public Image2dBorder( int left, int top, int right, int bottom, BorderMode mode, object relatedData, bool useAsMargin )
		{
			this.left = left;
			this.top = top;
			this.right = right;
			this.bottom = bottom;
			this.mode = (int)mode;
			this.relatedData = relatedData;
			this.useAsMargin = useAsMargin;
		}

		public int Left
		{
			get { return left; }
			set { left = value; }
		}

		public int Top
		{
			get { return top; }
			set { top = value; }
		}

		public int Right
		{
			get { return right; }
			set { right = value; }
		}

		public int Bottom
		{
			get { return bottom; }
			set { bottom = value; }
		}

		public int TotalWidth
		{
			get
			{
				return left + right;
			}
		}

		public int TotalHeight
		{
			get
			{
				return top + bottom;
			}
		}


		public BorderMode Mode
		{
			get { return (BorderMode)this.mode; }
			set { mode = (int)value; }
		}

		public object RelatedData
		{
			get { return this.relatedData; }
			set { relatedData = value; }
		}

		public bool UseAsMargin
		{
			get { return this.useAsMargin; }
			set { this.useAsMargin = value; }
		}

		/// <summary>
		/// Hashes only the four sides; since == also compares them, equal borders always share a
		/// hash, while borders that differ only in mode, data or margin flag collide.
		/// </summary>
		public override int GetHashCode()
		{
			return left.GetHashCode() ^
				top.GetHashCode() ^
				right.GetHashCode() ^
				bottom.GetHashCode();
		}

		public override bool Equals( object obj )
		{
			if ( obj is Image2dBorder )
			{
				Image2dBorder border = (Image2dBorder)obj;
				return ( this == border );
			}

			return false;
		}

		public bool Equals( Image2dBorder border )
		{
			return ( this == border );
		}


		/// <summary>
		/// Compares the sides and mode only; relatedData and useAsMargin do not affect equality.
		/// </summary>
		public static bool operator ==( Image2dBorder t1, Image2dBorder t2 )
		{
			return t1.left == t2.left && t1.top == t2.top && t1.bottom == t2.bottom && t1.right == t2.right && t1.mode == t2.mode;
		}

		public static bool operator !=( Image2dBorder t1, Image2dBorder t2 )
		{
			return !( t1 == t2 );
		}

		/// <summary>
		/// True when each side is at least as wide as the matching side of the argument: (5,5,5,5)
		/// is inside (2,3,4,5), but (5,5,5,1) is not.
		/// </summary>
		public bool IsInside( Image2dBorder border )
		{
			return ( left >= border.left &&
				top >= border.top &&
				bottom >= border.bottom &&
				right >= border.right );
		}

		/// <summary>
		/// True when all four sides are equal, whatever their value, including all zero.
		/// </summary>
		public bool IsUniform
		{
			get
			{
				return ( left == right && bottom == top && top == left );
			}
		}

		public bool IsEmpty
		{
			get
			{
				return ( left == 0 && top == 0 && right == 0 && bottom == 0 );
			}
		}

		public static Image2dBorder Empty
		{
			get
			{
				return s_empty;
			}
		}


		public override string ToString()
		{
			// Produces text such as "2,3,4,5 - " followed by the Mode enum's text.
			return left + "," + top + "," + right + "," + bottom + " - " + this.Mode;
		}

		/// <summary>
		/// Grows or shrinks the border by the specified amount.
		/// </summary>
		public void Inflate( Image2dBorder deltaBorder )
		{
			// Inflate and Deflate change this value in place without clamping, so sides may become
			// negative; when called on a copy, such as a struct returned by a property, only that
			// copy changes.
			this.left += deltaBorder.Left;
			this.top += deltaBorder.Top;
			this.right += deltaBorder.Right;
			this.bottom += deltaBorder.Bottom;
		}

		/// <summary>
		/// Grows or shrinks the border by the specified amount.
		/// </summary>
		public void Inflate( int deltaBorder )
		{
			this.left += deltaBorder;
			this.top += deltaBorder;
			this.right += deltaBorder;
			this.bottom += deltaBorder;
		}

		public void Deflate ( Image2dBorder deltaBorder )
		{
			this.left -= deltaBorder.Left;
			this.top -= deltaBorder.Top;
			this.right -= deltaBorder.Right;
			this.bottom -= deltaBorder.Bottom;
		}

		public void Deflate ( int deltaBorder )
		{
			this.left -= deltaBorder;
			this.top -= deltaBorder;
			this.right -= deltaBorder;
			this.bottom -= deltaBorder;
		}

		#region ICloneable Members

		/// <summary>
		/// Returns a copy of this instance.
		/// </summary>
		/// <returns>The copy.</returns>
		public object Clone()
		{
			// Copies field by field and returns the result boxed; relatedData is copied as a
			// reference, so both borders share the same attached object.
			Image2dBorder border = new Image2dBorder
			{
				left = this.left,
				top = this.top,
				right = this.right,
				bottom = this.bottom,
				mode = this.mode,
				relatedData = this.relatedData,
				useAsMargin = this.useAsMargin
			};

			return border;
		}

		#endregion
	}
}
