using System.Windows;
using CyriTix;
using CyriTix.Primitives;

namespace Zenlelio.Micro.Processing.Primitives
{
	/// <summary>
	/// All in one Copy image processing primitive.
	/// </summary>
	public partial class Copy2d : ImageProcessingPrimitive2d1In1Out
	{
		/// <summary>
		/// -1 marks the extent as unset; ExecuteOnData passes -1 for both, so the partial Execute2d
		/// is expected to treat it as the full extent.
		/// </summary>
		private int width = -1;
		private int height = -1;

		public Copy2d()
			: base()
		{
		}

		public Copy2d(Image2d input, Image2d output)
			: base(input, output)
		{
		}

		public int Width
		{
			get
			{
				return width;
			}
			set
			{
				width = value;
			}
		}

		public int Height
		{
			get
			{
				return height;
			}
			set
			{
				height = value;
			}
		}

		public int X
		{
			get;
			set;
		}

		public int Y
		{
			get;
			set;
		}

		/// <summary>
		/// Executes the primitive for image input and image output.
		/// </summary>
		public override void Execute()
		{
			// The lock must stay held while Execute2d runs, because the pixel buffers are only
			// used inside the using block.
			using (var images = new ImageDataLock(this.Input, this.Output))
			{
				this.Execute2d(this.Input, this.Output, this.X, this.Y, this.Width, this.Height);
			}
		}

		/// <summary>
		/// Compares the internally supported pixel types with the passed pixel type.
		/// </summary>
		/// <param name="pixelType">The pixel type to compare with</param>
		/// <returns>true, when the pixel type is supported</returns>
		/// <remarks>
		/// The Copy2d primitive supports any input pixel type. With different
		/// target pixel types, conversion is also possible.
		/// </remarks>
		public override bool SupportsInputPixelType(PixelType pixelType)
		{
			// Any pixel type is accepted, because conversion to the output type is left to
			// Execute2d.
			return true;
		}

		/// <summary>
		/// Wraps the image data in Image2d objects and invokes Execute2d.
		/// </summary>
		public void ExecuteOnData(Image2dData inputData, Image2dData outputData)
		{
			// Copies from origin 0,0 with -1 extents, so the whole input is copied whatever X, Y,
			// Width and Height are set to.
			this.ExecuteOnData(inputData, outputData, 0, 0, -1, -1);
		}

		/// <summary>
		/// Copies the whole input into the output (see <see cref="ExecuteOnData(Image2dData, Image2dData, int, int, int, int)"/>).
		/// </summary>
		public static void Execute(Image2dData inputData, Image2dData outputData)
		{
			new Copy2d().ExecuteOnData(inputData, outputData);
		}

		/// <summary>
		/// Copies the region (x, y, width, height) of the input (inside its border; -1: up to the
		/// right or bottom edge) to the top left of the output, as far as the output reaches,
		/// converting to the output's pixel type. Borders are neither read nor written.
		/// </summary>
		public void ExecuteOnData(Image2dData inputData, Image2dData outputData, int x, int y, int width, int height)
		{
			if (width < 0)
			{
				width = inputData.Width - x;
			}
			if (height < 0)
			{
				height = inputData.Height - y;
			}
			width = System.Math.Min(width, outputData.Width);
			height = System.Math.Min(height, outputData.Height);
			if (width <= 0 || height <= 0)
			{
				return;
			}

			PixelConverter.CopyPixels(
				inputData.GetDataBuffer(), inputData.GetStride(), new Int32Rect(inputData.border.left + x, inputData.border.top + y, width, height), inputData.PixelType, Int32Rect.Empty,
				outputData.GetDataBuffer(), outputData.GetStride(), new Int32Rect(outputData.border.left, outputData.border.top, width, height), outputData.PixelType, Int32Rect.Empty,
				null);
		}

		private void Execute2d(Image2d input, Image2d output, int x, int y, int width, int height)
		{
			this.ExecuteOnData(input.Data, output.Data, x, y, width, height);
		}
	}
}
