namespace Zenlelio.Micro.Processing.Primitives
{
	using CyriTix.Primitives;

	public partial class ChangeOrientation2d
	{
		/// <summary>
		/// Turns Input upside down, in place.
		/// </summary>
		private unsafe void FlipImage()
		{
			Image2d image = Input;
			int stride = image.Stride;
			int lineBytes = image.GetBytesPerLine();
			byte* data = (byte*)image.GetDataBufferAtOffset();
			for (int top = 0, bottom = image.Height - 1; top < bottom; top++, bottom--)
			{
				byte* a = data + (long)top * stride;
				byte* b = data + (long)bottom * stride;
				for (int i = 0; i < lineBytes; i++)
				{
					byte t = a[i];
					a[i] = b[i];
					b[i] = t;
				}
			}
		}

		/// <summary>
		/// Mirrors Input left to right, in place.
		/// </summary>
		private unsafe void ReverseImage()
		{
			Image2d image = Input;
			int stride = image.Stride;
			int bytesPerPixel = image.GetBytesPerPixel();
			byte* data = (byte*)image.GetDataBufferAtOffset();
			for (int y = 0; y < image.Height; y++)
			{
				byte* line = data + (long)y * stride;
				for (int left = 0, right = image.Width - 1; left < right; left++, right--)
				{
					byte* a = line + left * bytesPerPixel;
					byte* b = line + right * bytesPerPixel;
					for (int i = 0; i < bytesPerPixel; i++)
					{
						byte t = a[i];
						a[i] = b[i];
						b[i] = t;
					}
				}
			}
		}

		/// <summary>
		/// Turns Input 90 degrees clockwise into Output, which is Input.Height wide and Input.Width
		/// high: the input pixel (x, y) goes to (Input.Height - 1 - y, x).
		/// </summary>
		private void RotateImageCW()
		{
			Rotate(true);
		}

		/// <summary>
		/// Turns Input 90 degrees counter-clockwise into Output: the input pixel (x, y) goes to
		/// (y, Input.Width - 1 - x).
		/// </summary>
		private void RotateImageCCW()
		{
			Rotate(false);
		}

		private unsafe void Rotate(bool clockwise)
		{
			Image2d source = Input;
			Image2d target = Output;
			int bytesPerPixel = source.GetBytesPerPixel();
			int sourceStride = source.Stride;
			int targetStride = target.Stride;
			byte* sourceData = (byte*)source.GetDataBufferAtOffset();
			byte* targetData = (byte*)target.GetDataBufferAtOffset();
			int width = source.Width;
			int height = source.Height;
			for (int y = 0; y < height; y++)
			{
				byte* from = sourceData + (long)y * sourceStride;
				for (int x = 0; x < width; x++, from += bytesPerPixel)
				{
					int targetX = clockwise ? height - 1 - y : y;
					int targetY = clockwise ? x : width - 1 - x;
					byte* to = targetData + (long)targetY * targetStride + targetX * bytesPerPixel;
					for (int i = 0; i < bytesPerPixel; i++)
					{
						to[i] = from[i];
					}
				}
			}
		}
	}
}
