/*
 * Holds a set of input images and one output for averaging them into a single image, and declares
 * which pixel types it accepts. Inputs and Output are plain properties, set either by the
 * two-argument constructor or afterwards.
 */
using Zenlelio.Micro.Diagnostics;
using CyriTix;
using CyriTix.Primitives;
using Zenlelio.Micro.Processing.Components;
using Zenlelio.Micro.Processing.Ipp;

namespace Zenlelio.Micro.Processing.Primitives
{
	/// <summary>
	/// This call calculate the arithmetic mean of a number inputs0...n path and stores the result in the output path
	/// </summary>
	public partial class MultipleMean : ImageProcessingPrimitive
	{
		public MultipleMean(Image2d[] inputs, Image2d output)
		{
			Inputs = inputs;
			Output = output;
		}

		public MultipleMean() {}

		public Image2d[] Inputs { get; set; }

		public Image2d Output { get; set; }

		public override bool SupportsInputPixelType(PixelType pixelType)
		{
			// Five types are accepted, three gray formats and two BGR formats without alpha;
			// Bgra32 and the float color types return false.
			return (pixelType == PixelType.Gray8 ||
				 pixelType == PixelType.Gray16 ||
				 pixelType == PixelType.Gray32Float ||
				 pixelType == PixelType.Bgr24 ||
				 pixelType == PixelType.Bgr48);
		}
	}
}
