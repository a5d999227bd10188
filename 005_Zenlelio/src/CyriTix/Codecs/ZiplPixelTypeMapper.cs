/*
 * Converts between the pixel type ids stored in ZVI image items and PixelType, in both directions,
 * for Gray8, Gray16 and Bgr24 only; every other id or type throws NotSupportedException.
 */
using System;

namespace CyriTix.Codecs
{
	/// <summary>
	/// Maps the pixel type ids of ZVI image items to pixel types and back.
	/// </summary>
	public static class ZiplPixelTypeMapper
	{
		public static PixelType GetPixelType(int ziplPixelTypeId)
		{
			// The cast does not check the id, so an id that no member names, such as 5, falls to
			// the default case and throws.
			switch ((ZiplPixelType)ziplPixelTypeId)
			{
				case ZiplPixelType.Gray8:
					return PixelType.Gray8;
				case ZiplPixelType.Gray16:
					return PixelType.Gray16;
				case ZiplPixelType.Bgr24:
					return PixelType.Bgr24;
				default:
					throw new NotSupportedException("ZVI pixel type " + ziplPixelTypeId + " is not supported.");
			}
		}

		public static ZiplPixelType GetZIPixelType(PixelType pixelType)
		{
			switch (pixelType)
			{
				case PixelType.Gray8:
					return ZiplPixelType.Gray8;
				case PixelType.Gray16:
					return ZiplPixelType.Gray16;
				case PixelType.Bgr24:
					return ZiplPixelType.Bgr24;
				default:
					throw new NotSupportedException("Pixel type " + pixelType + " cannot be stored in a ZVI file.");
			}
		}
	}
}
