/*
 * Equalizes the histogram of a single 2D image in place, accepting only Gray8, Gray16, Bgr24 and
 * Bgr48 pixels.
 */
using Zenlelio.Micro.Diagnostics;
using CyriTix;
using CyriTix.Primitives;
using Zenlelio.Micro.Processing;

namespace Zenlelio.Micro.Processing.Primitives
{
	/// <summary>
	/// Adjusts the intensity distribution of the specified image along the whole intensity range.
	/// </summary>
	public partial class HistogramEqualization2d : ImageProcessingPrimitive2d1InPlace
	{
		private static readonly ILog2 log = Log4NetWrapper.GetLogger(typeof(HistogramEqualization2d));

		public override bool SupportsInputPixelType(PixelType pixelType)
		{
			switch (pixelType)
			{
				case PixelType.Gray8:
				case PixelType.Gray16:
				case PixelType.Bgr24:
				case PixelType.Bgr48:
					return true;
				default:
					return false;
			}
		}

		public override void Execute()
		{
			// Input must be set beforehand, by the constructor or by Execute(Image2d). Because
			// EndAccess sits in finally, the access opened here is closed even when ExecuteOnData
			// throws.
			Input.BeginAccess();
			try
			{
				ExecuteOnData(Input);
			}
			finally
			{
				Input.EndAccess();
			}
		}
	}
}
