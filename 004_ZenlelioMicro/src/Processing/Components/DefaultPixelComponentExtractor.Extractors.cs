/*
 * The copy routines of the extractors whose ExtractComponent was missing: like the Bgr24 and Bgr48
 * ones, each copies the component chosen by PixelComponentIndex from the source bounds into the
 * target, which has the extractor's component type (Extract converts it afterwards when needed).
 */
using CyriTix;
using CyriTix.Primitives;

namespace Zenlelio.Micro.Processing.Components
{
	public sealed partial class DefaultPixelComponentExtractor
	{
		private partial class Bgr96FloatExtractor
		{
			protected override void ExtractComponent(Image2d target)
			{
				CopyComponent(this, target);
			}
		}

		private partial class Gray8Extractor
		{
			protected override void ExtractComponent(Image2d target)
			{
				CopyComponent(this, target);
			}
		}

		private partial class Gray32FloatExtractor
		{
			protected override void ExtractComponent(Image2d target)
			{
				CopyComponent(this, target);
			}
		}

		private partial class Gray64ComplexFloatExtractor
		{
			protected override void ExtractComponent(Image2d target)
			{
				CopyComponent(this, target);
			}
		}

		// The same buffer copy as Bgr24Gray8Extractor and Gray16Extractor make.
		private static void CopyComponent(Extractor extractor, Image2d target)
		{
			target.BeginAccess();
			try
			{
				extractor.ImageAccessor.CopyPixelsToBuffer(extractor.SrcBounds, extractor.SourceClipRect, target.GetDataBuffer(), target.BufferSize, target.Stride, target.PixelType, extractor.DestinationRect, extractor.DestinationClipRect, new DataMapping() { PixelComponent = extractor.PixelComponentIndex }, BoundsOrigin.Relative);
			}
			finally
			{
				target.EndAccess();
			}
		}
	}
}
