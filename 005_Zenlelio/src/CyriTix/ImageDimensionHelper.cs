using System;
using Zenlelio.Micro;
using System.Diagnostics.CodeAnalysis;

namespace CyriTix
{
	/// <summary>
	/// This static class defines a text converter functions for the <see cref="CyriTix.ImageDimension">ImageDimension</see> enum.
	/// </summary>
	public static class ImageDimensionHelper
	{
		/// <summary>
		/// Converts a <c>Int32</c> value to the corresponding <see cref="CyriTix.ImageDimension">ImageDimension</see>.
		/// </summary>
		/// <param name="value">
		/// The integer value which should be converted to the corresponding <see cref="CyriTix.ImageDimension">ImageDimension</see>.
		/// </param>
		public static ImageDimension FromInt32( int value )
		{
			// The int is cast to char unchecked, so only the low 16 bits count: 0x10058 maps like
			// 0x58, 'X'.
			return FromChar( (char)value );
		}

		/// <summary>
		/// Converts a unicode <c>Char</c> to the corresponding <see cref="CyriTix.ImageDimension">ImageDimension</see>.
		/// </summary>
		/// <param name="value">
		/// The char which should be converted to the corresponding <see cref="CyriTix.ImageDimension">ImageDimension</see>.
		/// </param>
		/// <remarks>
		/// Here some examples:
		/// 
		/// ImageDimension.X  -> 'X'
		/// ImageDimension.Y  -> 'Y'
		/// ImageDimension.Z  -> 'Z'
		/// ImageDimension.C  -> 'C'
		/// ImageDimension.T  -> 'T'
		/// ImageDimension.S  -> 'S'
		/// 
		/// </remarks>
		public static ImageDimension FromChar( char value )
		{
			// Only upper-case letters match. 'x' and any unlisted char give None.
			switch ( value )
			{
				case 'X':
					return ImageDimension.X;

				case 'Y':
					return ImageDimension.Y;

				case 'C':
					return ImageDimension.C;

				case 'Z':
					return ImageDimension.Z;

				case 'T':
					return ImageDimension.T;

				case 'S':
					return ImageDimension.S;

				case 'R':
					return ImageDimension.R;

				case 'I':
					return ImageDimension.I;

				case 'B':
					return ImageDimension.B;

				case 'M':
					return ImageDimension.M;

				case 'H':
					return ImageDimension.H;

				case 'V':
					return ImageDimension.V;

				default:
					return ImageDimension.None;
			}
		}

		/// <summary>
		/// Converts a <see cref="CyriTix.ImageDimension">ImageDimension</see> value to the corresponding <c>Int32</c>.
		/// </summary>
		/// <param name="dimension">
		/// The <see cref="CyriTix.ImageDimension">ImageDimension</see> which should be converted to the corresponding integer value.
		/// </param>
		/// <remarks>
		/// Here some examples:
		/// 
		/// ImageDimension.X  -> 'X'
		/// ImageDimension.Y  -> 'Y'
		/// ImageDimension.Z  -> 'Z'
		/// ImageDimension.C  -> 'C'
		/// ImageDimension.T  -> 'T'
		/// ImageDimension.S  -> 'S'
		/// 
		/// </remarks>
		public static int ToInt32( ImageDimension dimension )
		{
			return ToChar( dimension );
		}

		/// <summary>
		/// Converts a a <see cref="CyriTix.ImageDimension">ImageDimension</see> value to the corresponding unicode char.
		/// </summary>
		/// <param name="dimension">The value which should be converted to the corresponding char.</param>
		/// <remarks>
		/// Here some examples:
		/// 
		/// ImageDimension.X  ->  'X'
		/// ImageDimension.Y  ->  'Y'
		/// ImageDimension.Z  ->  'Z'
		/// ImageDimension.C  ->  'C'
		/// ImageDimension.T  ->  'T'
		/// ImageDimension.S  ->  'S'
		/// 
		/// </remarks>
		public static char ToChar( this ImageDimension dimension )
		{
			switch ( dimension )
			{
				case ImageDimension.X:
					return 'X';

				case ImageDimension.Y:
					return 'Y';

				case ImageDimension.C:
					return 'C';

				case ImageDimension.Z:
					return 'Z';

				case ImageDimension.T:
					return 'T';

				case ImageDimension.R:
					return 'R';

				case ImageDimension.S:
					return 'S';

				case ImageDimension.I:
					return 'I';

				case ImageDimension.B:
					return 'B';

				case ImageDimension.M:
					return 'M';

				case ImageDimension.H:
					return 'H';

				case ImageDimension.V:
					return 'V';

				default:
					// Members not listed here come back as their numeric value cast to char.
					return (char)dimension;
			}
		}

		/// <summary>
		/// Gets the name of the dimension.
		/// </summary>
		/// <param name="dimension">The dimension.</param>
		public static string GetText(ImageDimension dimension)
		{
			return GetText(dimension, false);
		}

		/// <summary>
		/// Gets the name of the dimension.
		/// </summary>
		/// <param name="dimension">The dimension.</param>
		/// <param name="plural">Use plural form?</param>
		[SuppressMessage("Microsoft.Globalization", "CA1303:Do not pass literals as localized parameters", MessageId = "CyriTix.Localizer.GetString(System.String,System.String)")]
		public static string GetText(ImageDimension dimension, bool plural)
		{			
			// The key doubles as the fallback text when the localizer has no entry for "S_" + key.
			string key = string.Empty;

			switch (dimension)
			{
				case ImageDimension.X:
					key = plural ? "X-Positions" : "X-Position";
					break;

				case ImageDimension.Y:
					key = plural ? "Y-Positions" : "Y-Position";
					break;

				case ImageDimension.Z:
					key = plural ? "Z-Positions" : "Z-Position";
					break;

				case ImageDimension.C:
					key = plural ? "Channels" : "Channel";
					break;

				case ImageDimension.T:
					// Time, Rotation, Phase, Illumination, View and Block have no plural form, so
					// plural is ignored for them.
					key = "Time"; 
					break;

				case ImageDimension.S:
					key = plural ? "Scenes" : "Scene";
					break;

				case ImageDimension.R:
					key = "Rotation"; 
					break;

				case ImageDimension.H:
					key = "Phase"; 
					break;

				case ImageDimension.I:
					key = "Illumination"; 
					break;

				case ImageDimension.V:
					key = "View"; 
					break;

				case ImageDimension.B:
					key = "Block";
					break;

				default:
					// M and any other unlisted member use the enum name, e.g. "M", as the key.
					key = dimension.ToString();
					break;
			}

			return Localizer.Instance.GetString("S_" + key, key);
		}
	}
}
