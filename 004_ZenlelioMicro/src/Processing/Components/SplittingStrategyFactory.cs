/*
 * Builds the splitting strategies used for processing: cluster, sub-block and ordered
 * dimensionality strategies, plus wrappers that skip scaled blocks, auto-crop, enforce standard
 * order or chain several strategies. Construction goes through virtual methods, and the
 * convenience overloads call the general ones, so a subclass that overrides one method changes
 * every route to it. Default is one shared instance created on first use.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Zenlelio.Micro.Reflection;
using CyriTix;
using Zenlelio.Micro.Processing.Components.Splitters;

namespace Zenlelio.Micro.Processing.Components
{
	public class SplittingStrategyFactory
	{
		/// <summary>
		/// Lazy&lt;T&gt; in its default mode creates the instance once, even under concurrent first
		/// access.
		/// </summary>
		static readonly Lazy<SplittingStrategyFactory> defaultInstance = new Lazy<SplittingStrategyFactory>(() => new SplittingStrategyFactory());

		public static SplittingStrategyFactory Default
		{
			get
			{
				return defaultInstance.Value;
			}
		}

		protected internal SplittingStrategyFactory()
		{
		}

		[NotNull]
		public virtual ISplittingStrategy GetClusterSplittingStrategy(ThirdProcessingDimension dimension3d)
		{
			// Where drops None and Distinct drops repeats, so the third dimension is added only
			// when it is a real dimension not already among Column, Row and Mosaic.
			var dimensions = new[] { ImageDimension.Column, ImageDimension.Row, ImageDimension.M, dimension3d.ToImageDimension() };
			var splitDimensions = dimensions.Where(d => d != ImageDimension.None).Distinct();
			return GetClusterSplittingStrategy(splitDimensions);
		}

		[NotNull]
		public virtual ISplittingStrategy GetClusterSplittingStrategy2d()
		{
			return GetClusterSplittingStrategy(ThirdProcessingDimension.None);
		}

		[NotNull]
		public virtual ISplittingStrategy GetClusterSplittingStrategy([NotNull] IEnumerable<ImageDimension> clusterDimensions)
		{
			return new ClusterSplittingStrategy(clusterDimensions);
		}

		/// <summary>
		/// This overload is not virtual and forwards to the virtual enumerable overload, so
		/// overriding that one also covers this one.
		/// </summary>
		public ISplittingStrategy GetClusterSplittingStrategy([NotNull] params ImageDimension[] clusterDimensions)
		{
			return GetClusterSplittingStrategy((IEnumerable<ImageDimension>)clusterDimensions);
		}

		[NotNull]
		public virtual ISplittingStrategy GetSubblockSplittingStrategy(ThirdProcessingDimension thirdProcessingDimension)
		{
			// None selects the 2D strategy; any other value must pass the 3D strategy's validity
			// check, or its constructor throws ArgumentOutOfRangeException.
			if (thirdProcessingDimension != ThirdProcessingDimension.None)
			{
				return new SubblockSplittingStrategy3d(thirdProcessingDimension.ToImageDimension());
			}

			return new SubblockSplittingStrategy2d();
		}

		[NotNull]
		public virtual ISplittingStrategy GetSubblockSplittingStrategy2d()
		{
			return this.GetSubblockSplittingStrategy(ThirdProcessingDimension.None);
		}

		[NotNull]
		public virtual ISplittingStrategy GetDimensionalitySplittingStrategy(ThirdProcessingDimension thirdProcessingDimension)
		{
			return new OrderedSplittingStrategy(GetClusterSplittingStrategy(thirdProcessingDimension));
		}

		[NotNull]
		public virtual ISplittingStrategy GetDimensionalitySplittingStrategy2d()
		{
			return this.GetDimensionalitySplittingStrategy(ThirdProcessingDimension.None);
		}

		public virtual ISplittingStrategy WithIgnoreScaledBlocks(ISplittingStrategy coreStrategy)
		{
			return new NoScaledBlocksSplittingStrategy(coreStrategy);
		}

		public virtual ISplittingStrategy WithAutoCropping(ISplittingStrategy coreStrategy)
		{
			return new AutoCroppingSplittingStrategy(coreStrategy);
		}

		public virtual ISplittingStrategy WithStandardOrder(ISplittingStrategy coreStrategy)
		{
			// Prevents double wrapping: an OrderedSplittingStrategy, or a subclass of it, is
			// returned as is, and any other strategy is wrapped once.
			if (coreStrategy is OrderedSplittingStrategy == false)
			{
				return new OrderedSplittingStrategy(coreStrategy);
			}

			return coreStrategy;
		}

		public virtual ISplittingStrategy Chain(params ISplittingStrategy[] strategies)
		{
			return new ChainedSplittingStrategy(strategies);
		}

		private sealed class ChainedSplittingStrategy : ISplittingStrategy
		{
			private readonly ISplittingStrategy[] strategies;

			public ChainedSplittingStrategy(ISplittingStrategy[] strategies)
			{
				if (strategies == null)
				{
					throw new ArgumentNullException("strategies");
				}

				this.strategies = strategies;
			}

			public IEnumerable<ImageAccessor> Split(ImageAccessor image)
			{
				// Starts from a one-element sequence and feeds every output of one strategy into
				// the next. If the first yields 3 pieces and the second splits each into 2, the
				// result has 6, while an empty array returns just the input. Nothing is split
				// until the result is enumerated.
				var result = this.strategies.Aggregate((IEnumerable<ImageAccessor>)new[] { image }, (current, item) => current.SelectMany(item.Split));
				return result;
			}
		}
	}
}
