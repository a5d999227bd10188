/*
 * Pairs a pixel value of any type with the channel setting it belongs to, and provides a text form
 * and a copy.
 */
using Zenlelio.Micro.Utilities;

namespace CyriTix.View
{
	public class PixelInfo
	{
		private ChannelSetting channel;
		private object pixel;

		public PixelInfo(object pixel, ChannelSetting channel)
		{
			this.pixel = pixel;
			this.channel = channel;
		}

		public ChannelSetting ChannelSetting
		{
			get { return channel; }
		}

		public object Pixel
		{
			get { return pixel; }
		}

		public override string ToString()
		{
			// A null pixel prints as "Empty PixelInfo".
			if (pixel != null)
				return pixel.ToString();
			return "Empty PixelInfo";
		}

		/// <summary>
		/// Deep copy
		/// </summary>
		/// <returns></returns>
		public PixelInfo Clone()
		{
			PixelInfo result = null;
			object copy = null;
			try
			{
				copy = CopyPrimitives.Copy(this.Pixel);
			}
			finally
			{
				// Clone needs a non-null ChannelSetting, which it clones alongside the copied
				// pixel.
				result = new PixelInfo(copy, this.ChannelSetting.Clone());
			}
			return result;
		}
	}
}
