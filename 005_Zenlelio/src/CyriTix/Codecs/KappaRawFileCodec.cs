/*
 * Loads KAPPA RAW images into an ImageDocument as a single sub-block, and refuses to save.
 * AddFileTypeInfos registers the "raw" and "mraw" extensions for loading with this codec. OpenCore
 * picks color or grayscale from the extension, reads the image size from a header and checks the
 * file length against it. It then fills the sub-block either as 16-bit gray or, after Debayer, as
 * 48-bit BGR, and records the thread and dispatcher it ran on. InitializeSubBlockDataCore later
 * uses that thread to run bitmap initialization, and DisposeCore calls ResetDecoder with this
 * codec on every sub-block.
 */
using System;
using System.IO;
using System.Threading;
using System.Windows;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using Zenlelio.Micro.Document;
using Zenlelio.Micro.Reflection;

namespace CyriTix.Codecs
{
	/// <summary>
	/// Image codec for KAPPA RAW files.
	/// </summary>
	[PlugIn(typeof(FileTypeInfo))]
	internal partial class KappaRawFileCodec : ImageCodec
	{
		/// <summary>
		/// Adds the file type info objects.
		/// </summary>
		public static void AddFileTypeInfos()
		{
			FileTypeInfoPool.AddInfo(new FileTypeInfo(
				"raw",
				"Kappa RAW files",
				typeof(ImageDocument),
				FileTypeGroups.Images,
				FileTypeUsage.Load,
				typeof(KappaRawFileCodec)));

			FileTypeInfoPool.AddInfo(new FileTypeInfo(
				"mraw",
				"Kappa RAW files (monochrome import)",
				typeof(ImageDocument),
				FileTypeGroups.Images,
				FileTypeUsage.Load,
				typeof(KappaRawFileCodec)));
		}


		/// <summary>
		/// Set at the end of a successful OpenCore; InitializeSubBlockDataCore compares against
		/// them to decide whether it must marshal.
		/// </summary>
		private Thread storageOwnerThread;
		private Dispatcher storageOwnerDispatcher;


		protected override void OpenCore(string fileName, ImageOpeningOptions options)
		{
			ImageDocument imageDocument = this.GetImageDocument();
			bool monochrome = true;

			// Only ".raw", compared case-insensitively, selects color decoding; ".mraw" and any
			// other extension load as grayscale.
			string extension = Path.GetExtension(fileName).ToLower();
			if (extension == ".raw")
			{
				monochrome = false;
			}
			
			imageDocument.SubBlocks.Clear();

			byte[] bytes = new byte[9835520];
			int bytesRead;

			using (FileStream fileStream = File.Open(fileName, FileMode.Open, FileAccess.Read))
			{
				// A single Read fills at most the fixed buffer, and the length check below relies
				// on bytesRead.
				bytesRead = fileStream.Read(bytes, 0, bytes.Length);
			}

			// The header fields read below sit in bytes 16 to 21, so at least 22 bytes are
			// required.
			if (bytesRead < 22)
			{
				throw new InvalidOperationException("File too short");
			}

			// Width and height are little-endian 16-bit values, e.g. bytes 0x80, 0x02 give 128 +
			// 2*256 = 640.
			int width = bytes[16] + bytes[17] * 256;
			int height = bytes[20] + bytes[21] * 256;

			// The file must hold exactly height + 1 rows of width 16-bit values, e.g. width 640
			// and height 480 need 2*640*481 = 615680 bytes.
			if (bytesRead != (2 * width * (height + 1)))
			{
				throw new InvalidOperationException("File size and header info does not match");
			}

			ImageSubBlock subBlock = new ImageSubBlock();
			imageDocument.SubBlocks.Add(subBlock);

			if (monochrome)
			{
				subBlock.Initialize(PixelType.Gray16, new SubsetBounds(width, height));
				subBlock.CopyPixelsFromArray(
					new SubsetBounds(width, height),
					new Int32Rect(0, 0, width, height),
					bytes,
					width*2,
					width*2,
					PixelType.Gray16,
					new Int32Rect(0, 0, width, height),
					new Int32Rect(0, 0, width, height),
					BoundsOrigin.Absolute);
			}
			else
			{
				// Demosaic the raw data into a 48-bit BGR buffer.
				byte[] whole_new = new byte[width * 2 * 3 * height];
				Debayer(whole_new, bytes, 2 * width, width, height);

				subBlock.Initialize(PixelType.Bgr48, new SubsetBounds(width, height));
				subBlock.CopyPixelsFromArray(
					new SubsetBounds(width, height),
					new Int32Rect(0, 0, width, height),
					whole_new,
					width * 3 * 2,
					0,
					PixelType.Bgr48,
					new Int32Rect(0, 0, width, height),
					new Int32Rect(0, 0, width, height),
					BoundsOrigin.Absolute);
			}

			this.storageOwnerThread = Thread.CurrentThread;
			this.storageOwnerDispatcher = Dispatcher.CurrentDispatcher;

			this.OnOpened(options);
		}

		protected override void InitializeSubBlockMetadataCore(
			ImageSubBlock subBlock, object codecParameters)
		{
			// metadata is not supported
		}

		protected override void InitializeSubBlockDataCore(
			ImageSubBlock subBlock,
			object codecParameters,
			object decoderData)
		{
			BitmapFrame bitmapSource = codecParameters as BitmapFrame;

			if (bitmapSource != null)
			{
				// Freezing lets the bitmap be used from the owner thread's dispatcher as well as
				// from the calling thread.
				bitmapSource.Freeze();

				// The bounds are saved here and restored after initialization, so the sub-block
				// keeps the bounds it had before.
				var oldBounds = subBlock.Bounds.Clone();

				bool dispatched = false;

				// Marshals only when both the thread and the dispatcher differ, and Invoke blocks
				// until the owner thread has run the initialization.
				if (this.storageOwnerThread != Thread.CurrentThread)
				{
					var ownerDispatcher = this.storageOwnerDispatcher;

					if (ownerDispatcher != Dispatcher.CurrentDispatcher)
					{
						ownerDispatcher.Invoke(new ThreadStart(
							() =>
							{
								subBlock.InitializeFromBitmapSource(bitmapSource);
							}));

						dispatched = true;
					}
				}

				if (!dispatched)
				{
					subBlock.InitializeFromBitmapSource(bitmapSource);
				}

				subBlock.Bounds.Clear();
				subBlock.Bounds.Union(oldBounds);
			}
		}

		protected override void SaveCore(string fileName, ImageSavingOptions options)
		{
			// The codec is registered with FileTypeUsage.Load only.
			throw new NotSupportedException("Cannot save in KAPPA RAW format");
		}


		protected override void DisposeCore(bool disposing)
		{
			ImageDocument imageDocument = this.TryGetImageDocument();

			if (imageDocument != null)
			{
				foreach (ImageSubBlock subBlock in imageDocument.SubBlocks)
				{
					subBlock.ResetDecoder(this);
				}
			}
		}
	}
}
