/*
 * Splits an image into per-component images, one call per component index. SupportsConversion
 * decides which pairs of source and result pixel types are allowed, and GetNumberOfImages turns an
 * allowed pair into a component count. ExtractComponentPixels checks the index against that count,
 * then picks an extractor by the source pixel type. Each extractor is configured through its
 * properties and copies one component either straight into the target or into an intermediate
 * image of its own component type, which is then converted to the target's pixel type. A single
 * shared instance is created lazily on first use.
 */
using System;
using CyriTix;
using CyriTix.Primitives;

namespace Zenlelio.Micro.Processing.Components
{
	/// <summary>
	///     Extracts components from an RGB image.
	/// </summary>
	public sealed partial class DefaultPixelComponentExtractor : IPixelComponentExtractor
	{
		/// <summary>
		///     Gets a singleton instance of this class without initializing unmanaged resources.
		/// </summary>
		public static IPixelComponentExtractor Instance
		{
			get { return instance.Value; }
		}

		#region Constructors

		/// <summary>
		/// Lazy in its default thread-safe mode builds the instance once, on the first access to
		/// Instance, even with concurrent callers.
		/// </summary>
		static readonly Lazy<DefaultPixelComponentExtractor> instance = new Lazy<DefaultPixelComponentExtractor>(() => new DefaultPixelComponentExtractor());

		/// <summary>
		/// Internal, so code outside this assembly can only reach the shared Instance.
		/// </summary>
		internal DefaultPixelComponentExtractor()
		{
		}
		#endregion

		#region DefaultPixelComponentExtractor Members

		/// <summary>
		/// Extracts the individual components that result from converting or "splitting" an image
		/// </summary>
		/// <param name="sourceImage"> The non-null <see cref="ImageAccessor" />. The source image to extract pixel components from.</param>
		/// <param name="sourceRect">
		///     The <see cref="T:System.Windows.Int32Rect" /> structure that specifies the portion of the source image to
		///     extract the component from. If empty, uses the whole source image.
		/// </param>
		/// <param name="pixelComponentIndex">
		///     A <see cref="T:System.Int32" /> specifying the index of the pixel
		///     component to extract.
		/// </param>
		/// <param name="target"> The target <see cref="Image2d" />. This parameter must not be <see langword="null" />.</param>
		/// <exception cref="ArgumentOutOfRangeException">
		///     <paramref name="pixelComponentIndex" /> is out of range for
		///     <paramref name="sourceImage" />.
		/// </exception>
		/// <exception cref="ArgumentException"> <paramref name="sourceImage" /> has an unsupported
		/// source <see cref="PixelType" />.</exception>
		/// <exception cref="InvalidOperationException">
		///     The <see cref="Image2d.PixelType" /> of the <paramref name="target" />
		///     <see cref="Image2d" /> is unsupported.
		/// </exception>
		public void ExtractComponentPixels(ImageAccessor sourceImage, System.Windows.Int32Rect sourceRect, int pixelComponentIndex, Image2d target)
		{
			// GetNumberOfImages throws InvalidOperationException first when the pair of pixel
			// types is unsupported, so an unsupported target type fails here before any copying.
			// For a supported pair, only indices from zero up to the count minus one get through.
			if (pixelComponentIndex < 0 || pixelComponentIndex >= GetNumberOfImages(sourceImage.PixelType, target.PixelType))
				throw new ArgumentOutOfRangeException("pixelComponentIndex");

			// An empty rectangle means the whole image, so it is replaced by one at the origin
			// sized to the accessor's bounds.
			if (sourceRect.IsEmpty)
			{
				var bounds = sourceImage.GetBounds();
				sourceRect = new System.Windows.Int32Rect(0, 0, bounds.SizeX, bounds.SizeY);
			}

			var srcBounds = new SubsetBounds(sourceRect);
			// The destination always starts at the target's origin and has the source rectangle's
			// size. For example, a source rectangle at (10, 20) of 100 by 50 is written to (0, 0)
			// with size 100 by 50.
			var destRect = new System.Windows.Int32Rect(0, 0, sourceRect.Width, sourceRect.Height);
			// Both clip rectangles are left empty for every extractor.
			var sourceClipRect = System.Windows.Int32Rect.Empty;
			var destClipRect = System.Windows.Int32Rect.Empty;
			var sourcePixelType = sourceImage.PixelType;
			var destPixelType = target.PixelType;

			// The source pixel type picks the extractor, and with it the component type produced
			// before any conversion to the target's type: Bgra32 and Bgr24 give Gray8, Bgr48 gives
			// Gray16, and Bgr96Float or Gray64ComplexFloat give Gray32Float.
			switch (sourcePixelType)
			{
				case PixelType.Bgra32:
					new Gray8Extractor{ ImageAccessor = sourceImage, PixelComponentIndex = pixelComponentIndex, DestinationRect = destRect, SourceClipRect = sourceClipRect, SourcePixelType = sourcePixelType, DestinationClipRect = destClipRect, SrcBounds = srcBounds}.Extract(target);
					break;
				case PixelType.Bgr24:
					new Bgr24Gray8Extractor { ImageAccessor = sourceImage, PixelComponentIndex = pixelComponentIndex, DestinationRect = destRect, SourceClipRect = sourceClipRect, SourcePixelType = sourcePixelType, DestinationClipRect = destClipRect, SrcBounds = srcBounds }.Extract(target);
					break;
				case PixelType.Bgr48:
					new Gray16Extractor{ ImageAccessor = sourceImage, PixelComponentIndex = pixelComponentIndex, DestinationRect = destRect, SourceClipRect = sourceClipRect, SourcePixelType = sourcePixelType, DestinationClipRect = destClipRect, SrcBounds = srcBounds }.Extract(target);
					break;
				case PixelType.Bgr96Float:
				case PixelType.Gray64ComplexFloat:
					new Gray32FloatExtractor{ ImageAccessor = sourceImage, PixelComponentIndex = pixelComponentIndex, DestinationRect = destRect, SourceClipRect = sourceClipRect, SourcePixelType = sourcePixelType, DestinationClipRect = destClipRect, SrcBounds = srcBounds }.Extract(target);
					break;
				case PixelType.Bgr192ComplexFloat:
					// A Bgr192ComplexFloat source is the only case where the target's type also
					// matters: a color target gets a Bgr96Float component, a Gray64ComplexFloat
					// target keeps complex gray pixels, and any other target gets Gray32Float.
					if (destPixelType.GetIsColor())
						new Bgr96FloatExtractor { ImageAccessor = sourceImage, PixelComponentIndex = pixelComponentIndex, DestinationRect = destRect, SourceClipRect = sourceClipRect, SourcePixelType = sourcePixelType, DestinationClipRect = destClipRect, SrcBounds = srcBounds }.Extract(target);
					else if (destPixelType == PixelType.Gray64ComplexFloat )
						new Gray64ComplexFloatExtractor { ImageAccessor = sourceImage, PixelComponentIndex = pixelComponentIndex, DestinationRect = destRect, SourceClipRect = sourceClipRect, SourcePixelType = sourcePixelType, DestinationClipRect = destClipRect, SrcBounds = srcBounds }.Extract(target);
					else
						new Gray32FloatExtractor { ImageAccessor = sourceImage, PixelComponentIndex = pixelComponentIndex, DestinationRect = destRect, SourceClipRect = sourceClipRect, SourcePixelType = sourcePixelType, DestinationClipRect = destClipRect, SrcBounds = srcBounds }.Extract(target);
					break;
				default:
					throw new ArgumentException("sourceImage has an unsupported pixel type: " + sourcePixelType, "sourceImage");
			}

			// Records on the target which component index it now holds.
			target.PixelPlane = pixelComponentIndex;
		}

		/// <summary>
		///     Gets the number of images the current instance can split an <see cref="Image2d" /> into.
		/// </summary>
		/// <param name="pixelType">PixelType of the source image.</param>
		/// <param name="resultPixelType">PixelType of the result images.</param>
		/// <returns>
		///     The number of images the current instance can split an <see cref="Image2d" /> into, based upon the PixelType
		/// </returns>
		public int GetNumberOfImages(PixelType pixelType, PixelType resultPixelType)
		{
			// Unsupported pairs, including same-type pairs and single-channel gray sources, stop
			// here, so the switch below only sees supported pairs.
			if (!SupportsConversion(pixelType, resultPixelType))
				throw new InvalidOperationException("This conversion is not supported by the current instance. Use the SupportsConversion method to check.");

			switch (pixelType)
			{
				case PixelType.Bgr24:
				case PixelType.Bgr48:
				case PixelType.Bgr96Float:
				case PixelType.Bgra32:
				case PixelType.Gray64ComplexFloat:
					// These sources give one image per component, as counted by GetComponentCount.
					return pixelType.GetComponentCount();
				case PixelType.Bgr192ComplexFloat:
					// For this source the count also depends on the result type.
					return GetNumberOfImagesBgrComplex(resultPixelType);
				default:
					throw new ArgumentOutOfRangeException("pixelType", "Unknown pixel type " + pixelType);
			}
		}

		/// <summary>
		///     Gets a value indicating whether the current <see cref="IPixelComponentExtractor" /> supports the
		///     splitting of the specified source <see cref="PixelType" />
		///     into the desired result <see cref="PixelType" />.
		/// </summary>
		/// <param name="pixelType">The source <see cref="PixelType" />.</param>
		/// <param name="resultPixelType">The desired result <see cref="PixelType" />.</param>
		/// <returns>
		///     A value indicating whether the current <see cref="IPixelComponentExtractor" /> supports the
		///     splitting of the specified source <see cref="PixelType" /> into the desired result <see cref="PixelType" />
		/// </returns>
		public bool SupportsConversion(PixelType pixelType, PixelType resultPixelType)
		{
			// Splitting into the same pixel type is never supported, which also rules out
			// Gray64ComplexFloat and Bgr192ComplexFloat to themselves.
			if (pixelType == resultPixelType)
				return false;
			switch (pixelType)
			{
				// Single-channel gray sources have nothing to split.
				case PixelType.Gray8:
				case PixelType.Gray16:
				case PixelType.Gray32Float:
					return false;
				case PixelType.Bgr24:
				case PixelType.Bgr48:
				case PixelType.Bgra32:
				case PixelType.Bgr96Float:
					// Real-valued color sources split only into non-color result types.
					return !resultPixelType.GetIsColor();
				case PixelType.Gray64ComplexFloat:
					// A complex gray source splits into anything except Bgr192ComplexFloat and, by
					// the check above, itself.
					return resultPixelType != PixelType.Bgr192ComplexFloat;
				case PixelType.Bgr192ComplexFloat:
					// Every other result type is accepted here, but GetNumberOfImagesBgrComplex
					// then throws ArgumentOutOfRangeException for result types it does not list.
					return true;
				default:
					// Pixel types not listed throw rather than return false.
					throw new ArgumentOutOfRangeException("pixelType");
			}
		}

		/// <summary>
		/// The index check in ExtractComponentPixels uses these counts. For example, a
		/// Gray64ComplexFloat result allows indices 0 to 2, and a Gray32Float result allows 0 to 5.
		/// </summary>
		private static int GetNumberOfImagesBgrComplex(PixelType resultPixelType)
		{
			switch (resultPixelType)
			{
				case PixelType.Gray8:
				case PixelType.Gray16:
				case PixelType.Gray32Float:
					return 6;
				case PixelType.Bgr24:
				case PixelType.Bgr48:
				case PixelType.Bgra32:
				case PixelType.Bgr96Float:
					return 2;
				case PixelType.Gray64ComplexFloat:
					return 3;
				default:
					throw new ArgumentOutOfRangeException("resultPixelType");
			}
		}
		#endregion

		#region Extractors

		/// <summary>
		/// Base for the per-type copy routines. Callers set the public properties in an object
		/// initializer and then call Extract. ComponentPixelType is fixed by each subclass
		/// constructor and is the pixel type that ExtractComponent writes.
		/// </summary>
		private abstract class Extractor
		{
			protected abstract void ExtractComponent(Image2d target);

			protected Extractor(PixelType componentPixelType)
			{
				this.ComponentPixelType = componentPixelType;
			}

			public System.Windows.Int32Rect DestinationClipRect { get; set; }
			public System.Windows.Int32Rect DestinationRect { get; set; }
			public int PixelComponentIndex { get; set; }
			public System.Windows.Int32Rect SourceClipRect { get; set; }
			public PixelType SourcePixelType { get; set; }
			public SubsetBounds SrcBounds { get; set; }
			public ImageAccessor ImageAccessor { get; set; }

			PixelType ComponentPixelType { get; set; }

			public void Extract(Image2d target)
			{
				// A target that already has the component type is filled directly. Otherwise an
				// intermediate image with the target's width, height and border receives the
				// component, InitializeFrom converts it into the target's pixel type, and the
				// intermediate is disposed.
				if (target.PixelType == this.ComponentPixelType)
					ExtractComponent(target);
				else
				{
					using (var intermediate = new Image2d(target.Width, target.Height, this.ComponentPixelType, target.Border))
					{
						ExtractComponent(intermediate);
						target.InitializeFrom(intermediate, Image2dInitializeModes.MaxPossibleSize | Image2dInitializeModes.Plane, target.PixelType);
					}
				}
			}
		}
		
		private partial class Bgr96FloatExtractor : Extractor
		{
			/// <summary>
			/// Used for Bgr192ComplexFloat sources with a color target.
			/// </summary>
			public Bgr96FloatExtractor() : base(PixelType.Bgr96Float) { }
		}

		private class Bgr24Gray8Extractor : Extractor
		{
			public Bgr24Gray8Extractor() : base(PixelType.Gray8) { }

			protected override void ExtractComponent(Image2d target)
			{
				// BeginAccess and EndAccess bracket the use of the data buffer, and the finally
				// block makes EndAccess run even if the copy throws.
				target.BeginAccess();
				try
				{
					// The DataMapping picks which source component is copied, reading from the
					// SrcBounds built from the source rectangle, with BoundsOrigin.Relative.
					ImageAccessor.CopyPixelsToBuffer(SrcBounds, SourceClipRect, target.GetDataBuffer(), target.BufferSize, target.Stride, target.PixelType, DestinationRect, DestinationClipRect, new DataMapping() { PixelComponent = PixelComponentIndex }, BoundsOrigin.Relative);
				}
				finally
				{
					target.EndAccess();
				}
			}
		}

		private partial class Gray8Extractor : Extractor
		{
			public Gray8Extractor() : base(PixelType.Gray8) { }
		}

		private class Gray16Extractor : Extractor
		{
			public Gray16Extractor() : base(PixelType.Gray16) { }

			protected override void ExtractComponent(Image2d target)
			{
				target.BeginAccess();
				try
				{
					// The same copy as in the Bgr24 case, but producing a Gray16 component from
					// Bgr48 sources.
					ImageAccessor.CopyPixelsToBuffer(SrcBounds, SourceClipRect, target.GetDataBuffer(), target.BufferSize, target.Stride, target.PixelType, DestinationRect, DestinationClipRect, new DataMapping() { PixelComponent = PixelComponentIndex }, BoundsOrigin.Relative);
				}
				finally
				{
					target.EndAccess();
				}
			}
		}

		private partial class Gray32FloatExtractor : Extractor
		{
			/// <summary>
			/// Shared by Bgr96Float and Gray64ComplexFloat sources, and by Bgr192ComplexFloat
			/// sources whose target is neither color nor Gray64ComplexFloat.
			/// </summary>
			public Gray32FloatExtractor() : base(PixelType.Gray32Float) { }
		}

		private partial class Gray64ComplexFloatExtractor : Extractor
		{
			/// <summary>
			/// Used only when a Bgr192ComplexFloat source is split into a Gray64ComplexFloat
			/// target.
			/// </summary>
			public Gray64ComplexFloatExtractor() : base(PixelType.Gray64ComplexFloat) { }
		}
		 
		#endregion
	}
}
