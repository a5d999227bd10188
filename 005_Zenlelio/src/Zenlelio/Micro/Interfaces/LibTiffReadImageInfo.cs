using System;
using CyriTix;

namespace Zenlelio.Micro.Interfaces
{
	/// <summary>
	/// Structure for getting image from .tif file
	/// </summary>
	public struct LibTiffReadImageInfo
	{
		/// <summary>
		/// Read image data pointer
		/// </summary>
		public IntPtr PtrBuffer { get; set; }

		/// <summary>
		/// Read image data buffer size
		/// </summary>
		public int SizeBuffer { get; set; }

		/// <summary>
		/// Image width
		/// </summary>
		public int Width { get; set; }

		/// <summary>
		/// Image height
		/// </summary>
		public int Height { get; set; }

		/// <summary>
		/// Image line pitch
		/// </summary>
		public int LineStride { get; set; }

		/// <summary>
		/// Pixel type for image
		/// </summary>
		public PixelType PixelType { get; set; }
	}
}
