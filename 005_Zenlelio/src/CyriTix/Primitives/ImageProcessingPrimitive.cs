using System;
using Zenlelio.Micro.Document;
using Zenlelio.Micro.Diagnostics;
using Zenlelio.Micro.Processing;
using Zenlelio.Micro;

namespace CyriTix.Primitives
{
	/// <summary>
	/// Base for processing steps: pixel type support, tile sizing and output metadata derived from
	/// the input.
	/// </summary>
	public abstract partial class ImageProcessingPrimitive
	{
		private IFunctionExecuteSite executeSite;

		public IFunctionExecuteSite ExecuteSite
		{
			get { return executeSite; }
			set { executeSite = value; }
		}

		/// <summary>
		/// Memory factor for callers; the default 1 means no extra.
		/// </summary>
		public virtual float MemoryOverhead
		{
			get { return 1f; }
		}

		public abstract bool SupportsInputPixelType(PixelType pixelType);

		public abstract void Execute();

		public virtual Image2dBorder GetBorder2d()
		{
			return Image2dBorder.Empty;
		}

		public virtual Image3dBorder GetBorder3d()
		{
			return Image3dBorder.Empty;
		}

		/// <summary>
		/// Pixel count per tile per thread from 80% of free memory, minus the border pixels.
		/// </summary>
		public virtual int GetOptimalTileSize(double estimatedPostMemoryLoad, int nThreads, params PixelType[] pixelTypes)
		{
			int pixelSize = 0;
			if (pixelTypes.Length > 0)
			{
				foreach (var pt in pixelTypes)
				{
					pixelSize += PixelHelper.GetBytesPerPixel(pt);
				}
			}

			double memory = MemoryInfo.CurrentAvailablePhysicalOrVirtualMemory;
			memory = 0.8 * Math.Max(0, memory - estimatedPostMemoryLoad);

			// At least 4 bytes per pixel and one thread. 1000 MB free after load, 4 bytes, 2
			// threads gives 100M pixels.
			var result = (int) Math.Min(int.MaxValue, memory/(Math.Max(4, pixelSize)*Math.Max(1, nThreads)));

			// reduce for 2d border
			var border2d = GetBorder2d();
			if (!border2d.IsEmpty)
			{
				var sqrResult = Math.Sqrt(result);
				var borderedSqrResult2d = (sqrResult + border2d.TotalWidth)*(sqrResult + border2d.TotalHeight);
				// Border growth is taken off the budget: 100 pixels (10×10) with a 2×2 border
				// gives 144, so 100-44 = 56.
				result -= (int) (borderedSqrResult2d - result);
			}

			// reduce for 3d border
			var border3d = GetBorder3d();
			if (!border3d.IsEmpty)
			{
				var cubeResult = Math.Pow(result, 0.3333333333333333);
				var borderedCubeResult3d = (cubeResult + border3d.TotalWidth)*(cubeResult + border3d.TotalHeight)*(cubeResult + border3d.TotalDepth);
				// Same for 3D with the cube root as edge length; a large border can push this
				// below zero.
				result -= (int) (borderedCubeResult3d - result);
			}

			// Never negative; 0 means no tile fits.
			return Math.Max(0, result);
		}

		/// <summary>
		/// can be used to update the metadata of an clone of the input image:
		/// <code>var scaling = GetScaling(input.Metadata.Scaling);
		/// var context = this.CreateProcessingOutputMetadataContext(metadata);
		/// metadata.Scaling.CopyMetadataStore(scaling, context);</code>
		/// </summary>
		/// <param name="referenceScaling"></param>
		/// <returns></returns>
		public virtual Scaling GetScaling(Scaling referenceScaling)
		{
			// The defaults return unchanged copies, so overrides change only what they alter.
			return referenceScaling.Clone();
		}

		public virtual Scaling GetScaling(ImageDocument referenceImage)
		{
			return GetScaling(referenceImage.Metadata.Scaling);
		}

		/// <summary>
		/// can be used to update the metadata of an clone of the input image:
		/// <code>var bounds = input.Metadata.Bounds.Subset(GetBounds(input.Metadata.Bounds));
		/// var metadata = new ImageMetadata(bounds, input.Metadata.Scaling, input.Metadata.DisplaySetting, input.Metadata.Properties, input.Metadata.Information);
		/// var context = this.CreateProcessingOutputMetadataContext(metadata);
		/// metadata.Scaling.CopyMetadataStore(scaling, context);
		/// metadata.DisplaySetting.CopyMetadataStore(displaySetting, context);</code>
		/// </summary>
		/// <param name="referenceBounds"></param>
		/// <returns></returns>
		public virtual SubsetBounds GetBounds(SubsetBounds referenceBounds)
		{
			return referenceBounds.Clone();
		}

		public virtual SubsetBounds GetBounds(ImageDocument referenceImage)
		{
			return GetBounds(referenceImage.Bounds);
		}

		/// <summary>
		/// can be used to update the metadata of an clone of the input image:
		/// <code>var displaySetting = GetDisplaySetting(input.Metadata.DisplaySetting);
		/// var context = this.CreateProcessingOutputMetadataContext(metadata);
		/// metadata.DisplaySetting.CopyMetadataStore(displaySetting, context);</code>
		/// </summary>
		public virtual CyriTix.View.DisplaySetting GetDisplaySetting(CyriTix.View.DisplaySetting referenceDisplaySetting)
		{
			return referenceDisplaySetting.Clone();
		}

		public virtual CyriTix.View.DisplaySetting GetDisplaySetting(ImageDocument referenceImage)
		{
			return GetDisplaySetting(referenceImage.Metadata.DisplaySetting);
		}
	}
}
