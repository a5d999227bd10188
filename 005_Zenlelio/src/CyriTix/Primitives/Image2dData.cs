namespace CyriTix.Primitives
{
	using System;
	using System.Windows;

	/// <summary>
	/// This wrapps a raw buffer full of pixels as an image source
	/// </summary>
	public struct Image2dData
	{
		/// <summary>
		/// Empty image data
		/// </summary>
		private static readonly Image2dData s_empty = new Image2dData();

		/// <summary>
		/// Structure is passed unmanaged, do not change data layout!
		/// </summary>
		public int width;

		/// <summary>
		/// Structure is passed unmanaged, do not change data layout!
		/// </summary>
		public int height;

		/// <summary>
		/// Structure is passed unmanaged, do not change data layout!
		/// </summary>
		public int pixelType;

		/// <summary>
		/// Structure is passed unmanaged, do not change data layout!
		/// </summary>
		public IntPtr dataLines;

		/// <summary>
		/// Structure is passed unmanaged, do not change data layout!
		/// </summary>
		public Image2dBorder border;

		/// <summary>
		/// Structure is passed unmanaged, do not change data layout!
		/// </summary>
		public int leftOrg;

		/// <summary>
		/// Structure is passed unmanaged, do not change data layout!
		/// </summary>
		public int topOrg;

		/// <summary>
		/// Structure is passed unmanaged, do not change data layout!
		/// </summary>
		public int widthOrg;

		/// <summary>
		/// Structure is passed unmanaged, do not change data layout!
		/// </summary>
		public int heightOrg;

        /// <summary>
        /// This field is not marked as part of the unmanaged layout, and it follows heightOrg.
        /// </summary>
        public Image2d Owner;

		/// <summary>
		/// Gets the pixel type of the buffer
		/// </summary>
		public PixelType PixelType
		{
			get
			{
				return (PixelType)this.pixelType;
			}
		}

		/// <summary>
		/// Gets the width of the image
		/// </summary>
		public int Width
		{
			get
			{
				return this.width;
			}
		}

		/// <summary>
		/// Gets the height of the image
		/// </summary>
		public int Height
		{
			get
			{
				return this.height;
			}
		}

		/// <summary>
		/// Gets a value indicating whether left boundary is valid.
		/// </summary>
		public bool LeftValid
		{
			get
			{
				// A zero origin means the buffer starts at the original edge, so no valid data
				// lies beyond the left side.
				return this.leftOrg != 0;
			}
		}

		/// <summary>
		/// Gets a value indicating whether top boundary is valid.
		/// </summary>
		public bool TopValid
		{
			get
			{
				return this.topOrg != 0;
			}
		}

		/// <summary>
		/// Gets a value indicating whether right boundary is valid.
		/// </summary>
		public bool RightValid
		{
			get
			{
				// The right side has neighbouring data only when this part does not end at the
				// original width. For example, with leftOrg 0, width 100 and widthOrg 100, it is
				// false.
				return this.leftOrg + this.Width != this.widthOrg;
			}
		}

		/// <summary>
		/// Gets a value indicating whether is bottom boundary is valid.
		/// </summary>
		public bool BottomValid
		{
			get
			{
				return this.topOrg + this.Height != this.heightOrg;
			}
		}

		/// <summary>
		/// Gets the address of the whole buffer: the first byte of the first border line.
		/// </summary>
		public unsafe IntPtr GetDataBuffer()
		{
			// The line table points inside the border (see Image2d.AllocateDataLines): the buffer
			// starts border.top lines above and border.left pixels left of the first entry.
			if (this.dataLines == IntPtr.Zero)
			{
				return IntPtr.Zero;
			}

			byte* firstLine = ((byte**)this.dataLines)[-this.border.top];
			return (IntPtr)(firstLine - this.border.left * this.GetBytesPerPixel());
		}

		/// <summary>
		/// Gets the data of the lines top to top + count - 1 as an image of its own, on the same
		/// buffer: the lines above and below the strip serve as its border, so a filter can run
		/// on strips side by side.
		/// </summary>
		public Image2dData GetLineStratumData(int top, int count)
		{
			Image2dData stratum = this;
			stratum.height = count;
			stratum.topOrg = this.topOrg + top;
			stratum.dataLines = this.dataLines + top * IntPtr.Size;
			return stratum;
		}

		/// <summary>
		/// Calculates the stride within memory. Equivalent to BytesPerLine. 
		/// </summary>
		/// <returns>
		/// Number of bytes in memory for on line, including pixels outside bounds.
		/// </returns>
		public int GetStride()
		{
			// Stride uses the bordered width. For example, width 100, border total width 4 and 3
			// bytes per pixel give 312.
			return this.TotalWidth * this.GetBytesPerPixel();
		}

		/// <summary>
		/// Gets the stride (<see cref="GetStride"/>), the form the processing primitives read.
		/// </summary>
		public int Stride
		{
			get { return this.GetStride(); }
		}

		/// <summary>
		/// Calculates the number of bytes per pixel for pixel type of this
		/// codec. Pure function.
		/// </summary>
		/// <returns>
		/// Returns the number of bytes that are used to represent one pixel in
		/// memory, based on pixel type of this codec..
		/// </returns>
		public int GetBytesPerPixel()
		{
			return PixelHelper.GetBytesPerPixel(this.PixelType);
		}

		/// <summary>
		/// Calculates the number of bytes used for one horizontal line in memory
		/// for bitmap part outside of bounds. Pure function.
		/// </summary>
		/// <returns>
		/// the byte count
		/// </returns>
		public int GetBytesPerLine()
		{
			// Unlike GetStride, this leaves out the border. With the numbers above it gives 300.
			return PixelHelper.GetBytesPerPixel(this.PixelType) * this.width;
		}

		/// <summary>
		/// Calculates the number of bits per pixel based on pixel type of this
		/// codec. Pure function.
		/// </summary>
		/// <returns>
		/// the bit count
		/// </returns>
		public int GetBitsPerPixel()
		{
			return PixelHelper.GetBitsPerPixel(this.PixelType);
		}

		/// <summary>
		/// Gets the total width including border.
		/// </summary>
		public int TotalWidth
		{
			get
			{
				return this.width + this.border.TotalWidth;
			}
		}

		/// <summary>
		/// Gets the total height including border.
		/// </summary>
		public int TotalHeight
		{
			get
			{
				return this.height + this.border.TotalHeight;
			}
		}

		/// <summary>
		/// Calculates the number of bytes which are allocated for bitmap bits in 
		/// memory for the part outside of bounds. Pure function.
		/// </summary>
		/// <returns>
		/// the byte count
		/// </returns>
		public int BufferSize
		{
			get
			{
				// int arithmetic can overflow for very large buffers.
				return this.TotalWidth * this.TotalHeight * PixelHelper.GetBytesPerPixel(this.PixelType);
			}
		}

		/// <summary>
		/// Common ImageData.Empty
		/// </summary>
		public static Image2dData Empty
		{
			get
			{
				return s_empty;
			}
		}

		/// <summary>
		/// Gets a value indicating whether ImageData is empty (no reasonable Values / references)
		/// </summary>
		public bool IsEmpty
		{
			get
			{
				// Checks the bordered size, so a zero-sized image with a non-zero border does not
				// count as empty.
				if (this.TotalWidth == 0 || 
					this.TotalHeight == 0)
				{
					// exit
					return true;
				}

				return false;
			}
		}

		/// <summary>
		/// Gets a debug-text with key-contents.
		/// </summary>
		/// <returns>
		/// debug-text
		/// </returns>
		public override string ToString()
		{
			if (this.IsEmpty)
			{
				return "Empty";
			}
			else
			{
				return string.Format("{0}*{1} ({2}) / border : {3}", this.width, this.height, this.PixelType, this.border);
			}
		}
	}
}
