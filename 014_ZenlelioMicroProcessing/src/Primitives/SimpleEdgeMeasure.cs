/*
 * Measures edges in a single-channel float image and stores the result in Output. Execute
 * validates the input, holds its access open, and chooses the four-tap path when KernelLength is 4
 * or the one-tap path otherwise. GetBorder2d reports how many clamped border pixels the kernel
 * needs.
 */
using CyriTix;
using CyriTix.Primitives;

namespace Zenlelio.Micro.Processing.Primitives
{
	public partial class SimpleEdgeMeasure : ImageProcessingPrimitive
	{
		public SimpleEdgeMeasure()
		{
		}

		public SimpleEdgeMeasure(Image2d input, double output, int kernelLength)
		{
			Input = input;
			Output = output;
			KernelLength = kernelLength;
		}


		public int KernelLength { get; set; }

		public Image2d Input { get; set; }

		public double Output { get; set; }

		public override void Execute()
		{
			Image2d input = Input;
			if (input == null) { throw ProcessingExceptionHelper.MissingInput(GetType().Name); }
			if (!SupportsInputPixelType(input.PixelType)) { throw ProcessingExceptionHelper.UnsupportedInputPixelType(GetType().Name, input.PixelType); }

			// BeginAccess is always paired with the EndAccess in the finally block, even when the
			// chosen path throws.
			input.BeginAccess();
			try
			{
				int mask = KernelLength;
				// Any value other than 4, including 0 and negative values, uses Execute1.
				switch (mask)
				{
					case 4:
						{
							Execute4(input);
							break;

						}
					default:
						{
							Execute1(input);
							break;
						}
				}
			}
			finally
			{
				input.EndAccess();
			}
		}

		public override bool SupportsInputPixelType(PixelType pixelType)
		{
			return pixelType == PixelType.Gray32Float;
		}

		public override Image2dBorder GetBorder2d()
		{

			// The border grows with KernelLength: a kernel of 4 requests 3 and 4 pixels on the two
			// nonzero sides, and pixels outside the image are clamped.
			return new Image2dBorder(KernelLength - 1, 0, KernelLength, 0, BorderMode.Repeat);
		}
	}
}
