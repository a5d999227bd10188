using System;
using System.Diagnostics.CodeAnalysis;
using System.Xml.Serialization;

namespace CyriTix
{
	/// <summary>
	/// A half-open range [Start, Start + Size) along one dimension. Size defaults to 1.
	/// </summary>
	public class ImageDimensionRange
	{
		private ImageDimension dimension;
		private int start;
		private int size;

		#region Properties

		public ImageDimensionRange( ImageDimension dimension )
			: base()
		{
			this.dimension = dimension;
			this.size = 1;
		}

		public ImageDimensionRange( ImageDimension dimension, int start )
			: base()
		{
			this.dimension = dimension;
			this.start = start;
			this.size = 1;
		}

		public ImageDimensionRange( ImageDimension dimension, int start, int size )
			: base()
		{
			this.dimension = dimension;
			this.start = start;
			this.size = size;
		}
		
		public ImageDimension Dimension
		{
			get { return dimension; }
		}

		public int Start
		{
			get { return start; }
			set { start = value; }
		}

		public int Size
		{
			get { return size; }
			set { size = value; }
		}
		#endregion

		#region ImageDimensionRange Members

		public ImageDimensionRange Clone()
		{
			return new ImageDimensionRange(dimension, start, size);
		}

		public bool Contains(int index)
		{
			// Example: start 2 and size 3 contains 2, 3 and 4. Size 0 contains nothing.
			return (index >= start && index < start + size);
		}

		public bool IntersectsWith( ImageDimensionRange otherRange )
		{
			// Ranges that only touch do not intersect: (0, size 2) and (2, size 1) do not.
			return ( otherRange.start < (start+size) && 
				(otherRange.start+otherRange.size) > start );
		}

		#endregion

		#region Public methods

		public override string ToString()
		{
			// Prints the last index inclusive with a trailing space, e.g. "Z(2-4) ".
			return string.Format( "{0}({1}-{2}) ", dimension, start, start + size - 1 );
		}

		/// <summary>
		/// Determines whether the specified <see cref="T:System.Object"/> is equal to the current <see cref="T:System.Object"/>.
		/// </summary>
		/// <returns>
		/// true if the specified object  is equal to the current object; otherwise, false.
		/// </returns>
		/// <param name="obj">The <see cref="T:System.Object"/> to compare with the current <see cref="T:System.Object"/>. </param><filterpriority>2</filterpriority>
		public override bool Equals(object obj)
		{
			var range2 = obj as ImageDimensionRange;

			return range2 != null && (range2.Dimension == this.Dimension && range2.Start == this.Start && range2.Size == this.Size);
		}

		/// <summary>
		/// Serves as a hash function for a particular type. 
		/// </summary>
		/// <returns>
		/// A hash code for the current <see cref="T:System.Object"/>.
		/// </returns>
		/// <filterpriority>2</filterpriority>
		[SuppressMessage("Microsoft.Usage", "CA2303:DoNotHardcodeLocaleSpecificStrings")]
		public override int GetHashCode()
		{
			// Using prime number
			var hash = 17;

			// Start and Size are mutable and part of the hash. Changing them while the range is a
			// key in a hash-based collection makes it unreachable.
			hash = (31*hash) + this.Dimension.GetHashCode();
			hash = (31*hash) + this.Start.GetHashCode();
			hash = (31*hash) + this.Size.GetHashCode();

			return hash;
		}

		#endregion	
	}
}
