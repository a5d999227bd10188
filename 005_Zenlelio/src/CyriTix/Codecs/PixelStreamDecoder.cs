/*
 * Decodes a JPEG or JPEG XR byte stream with the WPF bitmap decoders and copies the pixels of the
 * first frame into an ImageSubBlock. CanDecode names the two compressions that DecodeStream
 * handles; any other value passes through DecodeStream with no effect. A format error is logged
 * and rethrown. A not-supported error is logged, and the stream is then handed to the sub-block's
 * own ReadPixelsFromStream instead.
 */
using System;
using System.IO;
using Zenlelio.Micro.Diagnostics;
using System.Windows.Media.Imaging;
using System.Windows;

namespace CyriTix.Codecs
{
	internal static class PixelStreamDecoder
	{
		public static bool CanDecode(ZisRawCompression compression)
		{
			switch (compression)
			{
				case ZisRawCompression.JpgFile:
				case ZisRawCompression.JpegXrFile:
					return true;
			}
			return false;
		}

		public static void DecodeStream(Stream stream, ImageSubBlock subBlock, ZisRawCompression compression)
		{
			try
			{
				switch (compression)
				{
					case ZisRawCompression.JpegXrFile:
						{
							var diagnose = BitmapCreateOptions.IgnoreColorProfile;
							var options = BitmapCreateOptions.PreservePixelFormat | diagnose;
							// OnLoad decodes the whole image while the decoder is built, so the
							// frame no longer needs the stream afterwards.
							var cache = BitmapCacheOption.OnLoad;
							var decoder = new WmpBitmapDecoder(stream, options, cache);
							subBlock.CopyPixelsFromBitmapSource(decoder.Frames[0]);
						}
						break;
					case ZisRawCompression.JpgFile:
						{
							var options = BitmapCreateOptions.PreservePixelFormat;
							var cache = BitmapCacheOption.OnLoad;
							var decoder = new JpegBitmapDecoder(stream, options, cache);
							subBlock.CopyPixelsFromBitmapSource(decoder.Frames[0]);
						}
						break;
				}
			}
			catch (FileFormatException e)
			{
				Log.ErrorFormat("DecodeStream: {0}", e);
				throw;
			}
			catch (NotSupportedException e)
			{
				Log.ErrorFormat("DecodeStream: {0}", e);
				// The fallback passes the full stream length as the byte count.
				subBlock.ReadPixelsFromStream(stream, stream.Length, false);
			}
		}

		#region Logging
		//Logger
		static readonly ILog2 Log = Log4NetWrapper.GetLogger(typeof(PixelStreamDecoder));
		#endregion Logging

	}
}
