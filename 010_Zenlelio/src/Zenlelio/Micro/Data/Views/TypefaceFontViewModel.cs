/*
 * Backs a font picker by listing every installed system font family and exposing the family,
 * style, weight, size and colour of one wrapped TypefaceFont for binding. A family, style or
 * weight change builds a new Typeface from the current one with just that part replaced, so the
 * other parts carry over, and stores it back. Size changes are rounded before they are stored and
 * also refresh the short family-and-size summary. The underline, strikethrough, uppercase and
 * small-caps flags live only here and are never written into the font.
 */
using System.Windows;
using System.Windows.Media;
using Zenlelio.Micro.Application;
using Zenlelio.Micro.Interfaces;
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.Data.Views
{
	[DataContextEntry("TypefaceFontViewModel")]
	public class TypefaceFontViewModel : BindableObject, IFontSelectorData
	{
		#region Private Properties and Fields

		/// <summary>
		/// Every font property below reads through this field, so TypefaceFont must be assigned
		/// before any of them is used.
		/// </summary>
		private TypefaceFont typefaceFont;

		private bool isFontUnderline;
		private bool isFontStrikethrough;
		private bool isFontUppercase;
		private bool isFontSmallCaps;

		private readonly MetadataListItemCollection fontFamilyListItems = new MetadataListItemCollection();

		#endregion Private Properties and Fields

		#region Construkor
		public TypefaceFontViewModel()
		{
			// Each family is listed with its Source name as its text, and the FontFamilyListItem
			// getter later matches on that name.
			foreach (FontFamily fontFamily in Fonts.SystemFontFamilies)
			{
				fontFamilyListItems.Add(new MetadataListItem(
					fontFamily,
					fontFamily.Source,
					fontFamily.Source,
					fontFamily));
			}
		}

		#endregion

		public TypefaceFont TypefaceFont
		{
			get
			{
				return typefaceFont;
			}

			set
			{
				if (typefaceFont != value)
				{
					typefaceFont = value;
					OnPropertyChanged("TypefaceFont");
				}
			}
		}

		public MetadataListItemCollection FontFamilyListItems
		{
			get
			{
				return fontFamilyListItems;
			}
		}

		public MetadataListItem FontFamilyListItem
		{
			get
			{
				// With no family set, the application's default family name is used; a family not
				// found in the list gets a fresh item that is not added to it.
				FontFamily ff = typefaceFont.Typeface.FontFamily;
				if (ff == null)
				{
					ff = new FontFamily(ApplicationOptions.FontFamily);
				}
				foreach (MetadataListItem fontFamilyListItem in fontFamilyListItems)
				{
					if (fontFamilyListItem.Text.Equals(ff.Source))
					{
						return fontFamilyListItem;
					}
				}
				return new MetadataListItem(
					ff,
					ff.Source,
					ff.Source,
					ff);
			}
			set
			{
				// value.Value is cast with as, so a value that is not a FontFamily yields a null
				// family; after the swap only FontFormatDisplayText is announced.
				if (TypefaceFont.Typeface.FontFamily != value.Value)
				{
					var newType = new Typeface(value.Value as FontFamily, TypefaceFont.Typeface.Style, TypefaceFont.Typeface.Weight, TypefaceFont.Typeface.Stretch);
					typefaceFont.Typeface = newType;
					OnPropertyChanged("FontFormatDisplayText");
				}
			}
		}

		public FontStyle FontStyle
		{
			get
			{
				return TypefaceFont.Typeface.Style;
			}

			set
			{
				if (TypefaceFont.Typeface.Style != value)
				{
					var newType = new Typeface(TypefaceFont.Typeface.FontFamily, value, TypefaceFont.Typeface.Weight, TypefaceFont.Typeface.Stretch);
					typefaceFont.Typeface = newType;
					OnPropertyChanged("FontStyle");
				}
			}
		}

		public FontWeight FontWeight
		{
			get
			{
				return TypefaceFont.Typeface.Weight;
			}

			set
			{
				if (TypefaceFont.Typeface.Weight != value)
				{
					var newType = new Typeface(TypefaceFont.Typeface.FontFamily, TypefaceFont.Typeface.Style, value, TypefaceFont.Typeface.Stretch);
					typefaceFont.Typeface = newType;
					OnPropertyChanged("FontWeight");
				}
			}
		}

		public SolidColorBrush FontColor
		{
			get
			{
				// Yields null when the stored brush is not a SolidColorBrush.
				return typefaceFont.Color as SolidColorBrush;
			}

			set
			{
				if (typefaceFont.Color != value)
				{
					typefaceFont.Color = value;
					OnPropertyChanged("FontColor");
				}
			}
		}

		public double FontSize
		{
			get
			{
				return typefaceFont.FontSizePt;
			}

			set
			{
				if (typefaceFont.FontSizePt != value)
				{
					// Sizes are rounded to whole points unless the fraction, rounded to one digit,
					// is 0.5: 12.3 becomes 12, 12.7 becomes 13, 12.5 stays, and 12.46 (its
					// fraction rounds to 0.5) is kept as 12.46.
					double floor = System.Math.Truncate(value);
					double decimalValue = System.Math.Round(value - floor, 1);
					if (decimalValue != 0.5)
					{
						value = System.Math.Round(value, System.MidpointRounding.AwayFromZero);
					}
					typefaceFont.FontSizePt = value;
					OnPropertyChanged("FontSize");
					OnPropertyChanged("FontFormatDisplayText");
				}
			}
		}

		public bool IsFontUnderline
		{
			get
			{
				return isFontUnderline;
			}

			set
			{
				if (isFontUnderline != value)
				{
					isFontUnderline = value;
					OnPropertyChanged("IsFontUnderline");
				}
			}
		}

		public bool IsFontStrikethrough
		{
			get
			{
				return isFontStrikethrough;
			}

			set
			{
				if (isFontStrikethrough != value)
				{
					isFontStrikethrough = value;
					OnPropertyChanged("IsFontStrikethrough");
				}
			}
		}

		public bool IsFontUppercase
		{
			get
			{
				return isFontUppercase;
			}

			set
			{
				if (isFontUppercase != value)
				{
					isFontUppercase = value;
					OnPropertyChanged("IsFontUppercase");
				}
			}
		}

		public string FontFormatDisplayText
		{
			get
			{
				string fontFamilyDisplayText = typefaceFont.Typeface.FontFamily.ToString();
				// Long family names are cut to 11 characters plus "..", so "Times New Roman" at 12
				// points gives "Times New R.., 12 pt".
				if (fontFamilyDisplayText.Length > 13)
				{
					fontFamilyDisplayText = fontFamilyDisplayText.Substring(0, 11) + "..";
				}
				string fontSizeDisplayText = ", " + typefaceFont.FontSizePt + " pt";
				return fontFamilyDisplayText + fontSizeDisplayText;
			}
		}

		public bool IsBoldVisible
		{
			get
			{
				// These fixed answers tell the selector which style toggles to offer: bold and
				// italic yes, the others no.
				return true;
			}
		}

		public bool IsItalicVisible
		{
			get
			{
				return true;
			}
		}

		public bool IsUnderlineVisible
		{
			get
			{
				return false;
			}
		}
		public bool IsStrikethroughVisible
		{
			get
			{
				return false;
			}
		}

		public bool IsUppercaseVisible
		{
			get
			{
				return false;
			}
		}

		public bool IsFontSmallCaps
		{
			get
			{
				return isFontSmallCaps;
			}
		 
			set
			{
				if (isFontSmallCaps != value)
				{
					isFontSmallCaps = value;
					OnPropertyChanged("IsFontSmallCaps");
				}
			}	
		}

		public bool IsSmallCapsVisible
		{
			get
			{
				return false;
			}
		}

		public void OnFontSelectorPropertyChanged(string propertyName)
		{
			// Lets outside code raise a change notification for any property name on this model.
			OnPropertyChanged(propertyName);
		}
	}
}
