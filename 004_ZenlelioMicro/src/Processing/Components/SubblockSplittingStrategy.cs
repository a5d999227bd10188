/*
 * Splits images by their stored sub-blocks, either in 2D or along a chosen third dimension. The
 * shared IntersectingBounds, Scale and ScaleAccuracy settings are handed to the accessor's own
 * split methods. Both concrete constructors start with Scale 1 and ScaleAccuracy 0.01.
 */
using System;
using System.Collections.Generic;
using Zenlelio.Micro.Diagnostics;
using CyriTix;
using CyriTix.Primitives;
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.Processing.Components
{
	public abstract class SubblockSplittingStrategyBase : ISplittingStrategy
	{
		public abstract IEnumerable<ImageAccessor> Split(ImageAccessor image);

		/// <summary>
		/// Null is allowed: the 2D strategy passes it through unchanged, while the 3D strategy
		/// replaces it with the input image's bounds.
		/// </summary>
		[CanBeNull]
		public SubsetBounds IntersectingBounds { get; set; }
		public double Scale { get; set; }
		public double ScaleAccuracy { get; set; }
	}

	public class SubblockSplittingStrategy2d : SubblockSplittingStrategyBase
	{
		public SubblockSplittingStrategy2d()
		{
			this.Scale = 1;
			this.ScaleAccuracy = .01;
		}

		public override IEnumerable<ImageAccessor> Split(ImageAccessor image)
		{
			if (image == null)
			{
				throw new ArgumentNullException("image");
			}

			return image.Split2dBySubBlocks(this.IntersectingBounds, this.Scale, this.ScaleAccuracy);
		}
	}

	public class SubblockSplittingStrategy3d : SubblockSplittingStrategyBase
	{
		public SubblockSplittingStrategy3d(ImageDimension thirdProcessingDimension)
		{
			// Dimensions that fail the third-processing-dimension check are rejected before any
			// state is set.
			if (thirdProcessingDimension.IsValidThirdProcessingDimension() == false)
			{
				throw new ArgumentOutOfRangeException("thirdProcessingDimension");
			}

			this.ThirdProcessingDimension = thirdProcessingDimension;

			this.Scale = 1;
			this.ScaleAccuracy = .01;
			this.BoundsOrigin = BoundsOrigin.LowerLeft;
		}

		/// <summary>
		/// Uses Z slices as the third dimension.
		/// </summary>
		public SubblockSplittingStrategy3d()
			: this(ImageDimension.Z)
		{

		}

		public BoundsOrigin BoundsOrigin { get; set; }
		public ImageDimension ThirdProcessingDimension { get; private set; }

		public override IEnumerable<ImageAccessor> Split(ImageAccessor image)
		{
			if (image == null)
			{
				throw new ArgumentNullException("image");
			}

			return image.Split3dBySubBlocks(this.ThirdProcessingDimension, this.IntersectingBounds ?? image.Bounds, this.Scale, this.ScaleAccuracy);
		}
	}
}
