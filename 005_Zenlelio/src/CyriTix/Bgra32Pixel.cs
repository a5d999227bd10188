using System;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Windows.Media;

namespace CyriTix
{
	/// <summary>
	/// Sequential layout with the fields in B, G, R, A order matches the byte order of
	/// PixelFormats.Bgra32, one byte each, 4 bytes per pixel.
	/// </summary>
	[System.Runtime.InteropServices.StructLayout( LayoutKind.Sequential, Pack = 4 )]
	[Serializable]
	public struct Bgra32Pixel
	{
		public const int Size = 4;

		/// <summary>
		/// Bits per pixel = 32
		/// </summary>
		public const int BitsPerPixel = 32;

		/// <summary>
		/// Maximum possible value of a pixel = 0xff
		/// </summary>
		public const byte MaxValue = 0xff;

		/// <summary>
		/// Minimum possible value of a pixel = 0x0
		/// </summary>
		public const byte MinValue = 0x0;

		/// <summary>
		/// Indicates if this is color format = true
		/// </summary>
		public const bool IsColor = true;

		public static readonly PixelFormat PixelFormat = PixelFormats.Bgra32;
		public byte Blue;
		public byte Green;
		public byte Red;
		public byte Alpha;

		/// <summary>
		/// Structure constructor initialized all the color components.
		/// </summary>
		/// <param name="value">Initial value for red, green and blue color components</param>
		public Bgra32Pixel( byte value )
		{
			// The constructors without an alpha argument make the pixel opaque (0xff).
			Blue = Red = Green = value;
			Alpha = 0xff;
		}

		/// <summary>
		/// Structure constructor initialized all the color components.
		/// </summary>
		/// <param name="blue">Initial value for blue color component.</param>
		/// <param name="green">Initial value for green color component.</param>
		/// <param name="red">Initial value for red color component.</param>
		public Bgra32Pixel( byte blue, byte green, byte red )
		{
			Blue = blue;
			Red = red;
			Green = green;
			Alpha = 0xff;
		}

		/// <summary>
		/// Structure constructor initialized all the color components.
		/// </summary>
		/// <param name="blue">Initial value for blue color component.</param>
		/// <param name="green">Initial value for green color component.</param>
		/// <param name="red">Initial value for red color component.</param>
		/// <param name="alpha">Initial value for Alpha componenet</param>
		public Bgra32Pixel( byte blue, byte green, byte red, byte alpha )
		{
			Blue = blue;
			Red = red;
			Green = green;
			Alpha = alpha;
		}

		/// <summary>
		/// '==' operator override comperes if two color values are equal
		/// </summary>
		public static bool operator ==( Bgra32Pixel pixel1, Bgra32Pixel pixel2 )
		{
			// All four channels take part, alpha included, so the same colour with a different
			// alpha is not equal.
			return pixel1.Red == pixel2.Red && pixel1.Green == pixel2.Green && pixel1.Blue == pixel2.Blue && pixel1.Alpha == pixel2.Alpha;
		}

		/// <summary>
		/// '!=' operator override comperes if two color values are not equal
		/// </summary>
		public static bool operator !=( Bgra32Pixel pixel1, Bgra32Pixel pixel2 )
		{
			return pixel1.Red != pixel2.Red || pixel1.Green != pixel2.Green || pixel1.Blue != pixel2.Blue || pixel1.Alpha != pixel2.Alpha;
		}

		/// <summary>
		/// Static method version of the '=' operator comperes if two color values are equal.
		/// </summary>
		public static bool Equals( Bgra32Pixel pixel1, Bgra32Pixel pixel2 )
		{
			return pixel1.Red == pixel2.Red && pixel1.Green == pixel2.Green && pixel1.Blue == pixel2.Blue && pixel1.Alpha == pixel2.Alpha;
		}

		  #region public void InitializeFrom (Bgr24Pixel source)
		/// <summary>
		/// Initializes this instance from a <see cref="CyriTix.Bgr24Pixel">Bgr24Pixel</see> with alpha set to 0xff.
		/// </summary>
		/// <param name="source">The <see cref="CyriTix.Bgr24Pixel">Bgr24Pixel</see> to copy the color components from.</param>
		#endregion
		public void InitializeFrom( Bgr24Pixel source )
		{
			Blue = source.Blue;
			Red = source.Red;
			Green = source.Green;
			Alpha = 0xff;
		}

		#region public void InitializeFrom (Bgra32Pixel source)
		/// <summary>
		/// Initializes this instance from another <see cref="CyriTix.Bgra32Pixel">Bgra32Pixel</see>, including alpha.
		/// </summary>
		/// <param name="source">The <see cref="CyriTix.Bgra32Pixel">Bgra32Pixel</see> to copy the color components from.</param>
		#endregion
		public void InitializeFrom( Bgra32Pixel source )
		{
			Blue = source.Blue;
			Red = source.Red;
			Green = source.Green;
			Alpha = source.Alpha;
		}

		/// <summary>
		/// Converts a <see cref="CyriTix.Bgra32Pixel">Bgra32Pixel</see> to a <c>byte</c> (grayscale).
		/// </summary>
		/// <returns>The converted byte value.</returns>
		public byte ToByte()
		{
			// An unweighted mean with integer truncation. The sum is at most 765, computed as an
			// int, so it cannot overflow. Example: (10 + 20 + 31) / 3 = 20.
			return (byte)( ( Blue + Green + Red ) / 3 );
		}

		/// <summary>
		/// Converts a <see cref="CyriTix.Bgra32Pixel">Bgra32Pixel</see> to a <c>UInt16</c> (grayscale).
		/// </summary>
		/// <returns>The converted (grayscale) UInt16 value.</returns>
		public UInt16 ToUInt16()
		{
			// The 8-bit mean goes into the high byte, so 255 becomes 0xFF00 (65280), not 65535.
			return (UInt16)( ( ( Blue + Green + Red ) / 3 ) << 8 );
		}

		/// <summary>
		/// Converts a <see cref="CyriTix.Bgra32Pixel">Bgra32Pixel</see> to a <see cref="CyriTix.Gray8Pixel">Gray8Pixel</see>.
		/// </summary>
		/// <returns>The converted Gray8 value.</returns>
		public Gray8Pixel ToGray8Pixel()
		{
			return new Gray8Pixel( (byte)( ( Blue + Green + Red ) / 3 ) );
		}

		/// <summary>
		/// Converts a <see cref="CyriTix.Bgra32Pixel">Bgra32Pixel</see> to a <see cref="CyriTix.Gray16Pixel">Gray16Pixel</see>.
		/// </summary>
		/// <returns>The converted Gray16 value.</returns>
		public Gray16Pixel ToGray16Pixel()
		{
			return new Gray16Pixel( (UInt16)( ( ( Blue + Green + Red ) / 3 ) << 8 ) );
		}

		  #region public Bgr48Pixel ToBgr48Pixel()
		/// <summary>
		/// Converts a <see cref="CyriTix.Bgra32Pixel">Bgra32Pixel</see> to a <see cref="CyriTix.Bgr48Pixel">Bgr48Pixel</see>.
		/// </summary>
		/// <returns>The converted Bgr48 value.</returns>
		#endregion
		public Bgr48Pixel ToBgr48Pixel()
		{
			// Each channel is shifted into the high byte, and alpha is dropped.
			return new Bgr48Pixel( (UInt16)( Blue << 8 ), (UInt16)( Green << 8 ), (UInt16)( Red << 8 ) );
		}

		  #region public override string ToString()
		/// <summary>
		/// Returns the color components of this instance as text.
		/// </summary>
		/// <returns>A <see cref="T:System.String"/> containing the red, green, blue and alpha values.</returns>
		#endregion
		public override string ToString()
		{
			// Prints in R, G, B, A order, not in field order.
			return string.Format( CultureInfo.InvariantCulture, "R:{0} G:{1} B:{2} A:{3}", Red, Green, Blue, Alpha );
		}

		  #region public override bool Equals (object obj)
		/// <summary>
		/// Returns a value indicating whether this instance is equal to a specified
		/// object.
		/// </summary>
		/// <param name="obj">An <see cref="T:System.Object"/> to compare to this instance.</param>
		/// <returns><b>True</b> if <paramref name="obj"/> is an instance of
		/// <see cref="Bgra32Pixel"/> and equals the value of this instance; otherwise, <b>false</b>.
		/// </returns>
		#endregion
		public override bool Equals( object obj )
		{
			if ( obj is Bgra32Pixel )
			{
				Bgra32Pixel pixel = (Bgra32Pixel)obj;
				return ( Red == pixel.Red && Green == pixel.Green && Blue == pixel.Blue && Alpha == pixel.Alpha );
			}

			return false;
		}

		  #region public override int GetHashCode()
		/// <summary>
		/// Returns the hash code for this instance.
		/// </summary>
		/// <returns>A 32-bit signed integer that is the hash code for this instance.</returns>
		#endregion
		public override int GetHashCode()
		{
			// XOR of the channels. Equal pixels hash equal, but many differ and collide: (1,1,1,1)
			// and (5,5,0,0) both give 0.
			return ( Red ^ Green ^ Blue ^ Alpha );
		}
	}
}
