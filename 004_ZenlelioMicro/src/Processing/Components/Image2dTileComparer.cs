/*
 * Compares image tiles by value: their rectangle and their X and Y index and count. Two separately
 * created tiles with the same values therefore count as equal, for example as dictionary keys.
 */
#region Using directives

using System;
using System.Collections.Generic;

using CyriTix.Primitives;

#endregion

namespace Zenlelio.Micro.Processing.Components
{

	public class Image2dTileComparer : IEqualityComparer<Image2dTile>
	{
		#region Public Methods and Operators

		public Boolean Equals(Image2dTile x, Image2dTile y)
		{
			if (ReferenceEquals(x, y))
			{
				return true;
			}
			if ((ReferenceEquals(y, null)) || (ReferenceEquals(x, null)))
			{
				return false;
			}

			return y.Rect.Equals(x.Rect) && y.IndexX == x.IndexX && y.IndexY == x.IndexY && y.CountX == x.CountX && y.CountY == x.CountY;
		}

		public Int32 GetHashCode(Image2dTile obj)
		{
			if (ReferenceEquals(obj, null))
			{
				throw new ArgumentNullException("obj");
			}

			// Each field is mixed in by multiplying by 397 and XOR-ing. Unchecked lets the
			// products wrap on overflow instead of throwing.
			unchecked
			{
				var hashCode = obj.Rect.GetHashCode();
				hashCode = (hashCode * 397) ^ obj.IndexX;
				hashCode = (hashCode * 397) ^ obj.IndexY;
				hashCode = (hashCode * 397) ^ obj.CountX;
				hashCode = (hashCode * 397) ^ obj.CountY;
				return hashCode;
			}
		}

		#endregion
	}
}
