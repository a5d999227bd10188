/*
 * Holds a list of PixelInfo items. With at most eight items, its text form lists each one
 * separated by ";". With more, it reports only the largest grayscale value together with its
 * channel's short name. Clone copies each item through PixelInfo.Clone.
 */
using System.Collections.Generic;
using System.Text;
using CyriTix.Codecs;

namespace CyriTix.View
{
	public class PixelInfoGroup : List<PixelInfo>
	{
		public override string ToString()
		{
			if (this.Count > 8)
			{
				// Special Output for too many pixels.
				var valMax = -1.0;
				PixelInfo pixMax = null;
				foreach (var item in this)
				{
					if (item.Pixel is Gray16Pixel)
					{
						var p = (Gray16Pixel)item.Pixel;
						if (p.Value > valMax)
						{
							pixMax = item;
							valMax = p.Value;
						}
					}
					else if (item.Pixel is Gray8Pixel)
					{
						var p = (Gray8Pixel)item.Pixel;
						if (p.Value > valMax)
						{
							pixMax = item;
							valMax = p.Value;
						}
					}
					else if (item.Pixel is Gray32FloatPixel)
					{
						var p = (Gray32FloatPixel)item.Pixel;
						if (p.Value > valMax)
						{
							pixMax = item;
							valMax = p.Value;
						}
					}
					else if (item.Pixel is Gray64ComplexFloatPixel)
					{
						var p = (Gray64ComplexFloatPixel)item.Pixel;
						// Complex pixels are ranked by their magnitude.
						if (p.Abs() > valMax)
						{
							pixMax = item;
							valMax = p.Abs();
						}
					}
				}
				// If none of the pixels has a listed type, pixMax stays null and all pixels are
				// listed instead.
				if (pixMax == null)
					return string.Join(";", this);
				// F0 rounds to a whole number, so a maximum of 1234.6 in a channel whose ShortName
				// is "488" prints "1235 (488 nm)".
				return valMax.ToString("F0") + " (" + pixMax.ChannelSetting.ShortName + " nm)";
			}
			else
			{
				var builder = new StringBuilder();
				foreach (var item in this)
				{
					if (builder.Length > 0)
						builder.Append(";");
					builder.Append(item.ToString());
				}
				return builder.ToString();
			}
		}

		/// <summary>
		/// Deep copy
		/// </summary>
		/// <returns></returns>
		public PixelInfoGroup Clone()
		{
			var copy = new PixelInfoGroup();
			foreach (var p in this)
			{
				copy.Add(p.Clone());
			}
			return copy;
		}
	}
}
