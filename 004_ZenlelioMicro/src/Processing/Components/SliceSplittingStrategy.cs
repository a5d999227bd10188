/*
 * Splits an image accessor into one accessor per combination of coordinates. It passes the chosen
 * dimensions to the bounds' own Split and wraps each resulting subsection with CreateAccessor. The
 * strategy keeps only a read-only dimension list and builds a fresh BasicSplitter on every call,
 * so no state carries over between calls. ImageAccessorSplitter slices one dimension at a time
 * from the image's sub-blocks, grouping the blocks by the indices they cover.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using CyriTix;
using CyriTix.Primitives;

namespace Zenlelio.Micro.Processing.Components
{
	/// <summary>
	/// <para>Provides an <see cref="ISplittingStrategy" /> implementation that creates one output image per data slice.</para>
	/// <para>A data slice is an image section that is defined by constant coordinates.</para>
	/// <para>For example <c>L2, D3</c> are two data slices of a 5-dimensional image, while <c>C3, Z5, M1, T-2</c>
	/// are four slices from a 10-dimensional image.</para>
	/// </summary>
	/// <remarks>
	/// <para>
	/// You can control the number of result slices by using the two constructors. If you use the constructor without arguments,
	/// one output image will be created for each combination of C, Z, M and T coordinates that is available starting from the bottom left
	/// pixel of the original input image.
	/// </para>
	/// <para>
	/// By providing a parameter array, you can define the dimensions that should <strong>not</strong> be used for slicing.
	/// So for example <c>new SliceSplittingStrategy(ImageDimension.C)</c> will enumerate all combinations of Z, M and T coordinates.
	/// You can provide as many splitting dimensions as you like: Using <c>ImageDimension.Column, ImageDimension.Row</c> would return
	/// all data channels as output images.
	/// </para>
	/// <para>
	/// If for example only C and T dimensions are requested, but the input image has only Z and M bounds, only one output image will be created.
	/// </para>
	/// </remarks>
	/// <seealso cref="ImageDimension"/>
	public class SliceSplittingStrategy : ISplittingStrategy
	{
		/// <summary>
		/// Wraps a private array copy, so later changes to the caller's collection or array never
		/// reach this instance.
		/// </summary>
		private readonly ReadOnlyCollection<ImageDimension> slicingDimensions;

		/// <summary>
		/// Initializes a new <c>SliceSplittingStrategy</c> instance.
		/// </summary>
		/// <param name="slicingDimensions">The image dimensions that are used to slice the data. That means these
		/// dimensions will not contribute to split operations.</param>
		/// <exception cref="ArgumentNullException"><paramref name="slicingDimensions"/> is <c>null</c>.</exception>
		public SliceSplittingStrategy(IEnumerable<ImageDimension> slicingDimensions)
		{
			// ToArray throws ArgumentNullException for a null argument and takes a snapshot; an
			// empty list is kept and later reaches the bounds split as an empty array.
			this.slicingDimensions = new ReadOnlyCollection<ImageDimension>(slicingDimensions.ToArray());
		}

		/// <summary>
		/// Initializes a new <c>SliceSplittingStrategy</c> instance.
		/// </summary>
		/// <param name="slicingDimensions">The image dimensions that are used to slice the data. That means these
		/// dimensions will not contribute to split operations.</param>
		/// <exception cref="ArgumentNullException"><paramref name="slicingDimensions"/> is <c>null</c>.</exception>
		public SliceSplittingStrategy(params ImageDimension[] slicingDimensions)
			: this((IEnumerable<ImageDimension>)slicingDimensions)
		{
		}

		/// <summary>
		/// Gets the image dimensions that are used to slice the data.
		/// </summary>
		/// <value>The slicing dimensions.</value>
		public ReadOnlyCollection<ImageDimension> SlicingDimensions
		{
			get
			{
				return this.slicingDimensions;
			}
		}

		/// <summary>
		/// Splits the specified image according to this instance's settings.
		/// </summary>
		/// <param name="image">The image to split.</param>
		/// <returns>A collection of image accessors.</returns>
		public IEnumerable<ImageAccessor> Split(ImageAccessor image)
		{
			return new BasicSplitter(image).Split(this.slicingDimensions);
		}

		#region BasicSplitter
		internal class BasicSplitter
		{
			readonly ImageAccessor image;

			public BasicSplitter(ImageAccessor image)
			{
				this.image = image;
			}

			public IEnumerable<ImageAccessor> Split(IEnumerable<ImageDimension> splittingDimensions)
			{
				// Bounds are read and split as soon as Split is called, but CreateAccessor is
				// deferred: each enumeration of the result creates new accessors for the same
				// subsection bounds.
				var bounds = this.image.GetBounds();
				var subsectionBounds = bounds.Split(splittingDimensions.ToArray());
				var outputImages = subsectionBounds.Select(b => this.image.CreateAccessor(b));
				return outputImages;
			}
		}
		#endregion BasicSplitter

		#region Old
		internal class ImageAccessorSplitter
		{
			private readonly ImageAccessor imageAccessor;

			public ImageAccessorSplitter(ImageAccessor imageAccessor)
			{
				this.imageAccessor = imageAccessor;
			}

			public IEnumerable<ImageAccessor> Split(IEnumerable<ImageDimension> slicingDimensions)
			{
				// Starts from the whole image, and each loop pass replaces every current piece
				// with its slices along one more dimension. For example, slicing by C (Start 0,
				// Size 2) and then by Z (Start 0, Size 3) yields 2 × 3 = 6 accessors.
				IEnumerable<ImageAccessor> images = new[] { imageAccessor };
				foreach (var dimension in slicingDimensions)
				{
					// The copy gives each deferred lambda its own dimension, since the lambdas run
					// only when the result is enumerated, after the loop has moved on.
					var dimension1 = dimension;
					images = images.SelectMany(s => Split(s, dimension1));
				}

				return images;
			}

			internal static IEnumerable<ImageAccessor> Split(ImageAccessor image, ImageDimension dimension)
			{
				var allBlocks = image.GetSubBlocks();
				// The lookup is keyed by index along the dimension, so a block whose range has
				// Start 2 and Size 3 is listed under 2, 3 and 4 and lands in every slice it
				// touches.
				var blocksByIndex = allBlocks
					.Select(b => OneForEachIndex(b, dimension))
					.SelectMany(x => x)
					.ToLookup(t => t.Item1, t => t.Item2);
				var bounds = image.Bounds;
				var range = bounds.GetRange(dimension);
				// Creates one slice per index in the image's range, including negative starts:
				// Start -2 and Size 3 gives -2, -1 and 0. A key with no blocks yields an empty
				// sequence from the lookup, not an error.
				var indices = Enumerable.Range(range.Start, range.Size);

				return indices.Select(i =>
				{
					ImageAccessor accessor = blocksByIndex[i].ToImageAccessor(bounds.GetSlice(dimension, i));
					var source = image.Container;
					// The container link is copied only when the image has one.
					if (source != null)
					{
						accessor.SetContainerImageReference(source);
					}

					return accessor;
				});
			}

			/// <summary>
			/// Yields one (index, block) pair per index the block covers along the dimension; a
			/// block with range size zero yields none and so appears in no slice.
			/// </summary>
			private static IEnumerable<Tuple<int, ImageSubBlock>> OneForEachIndex(ImageSubBlock block, ImageDimension dimension)
			{
				SubsetBounds bounds = block.Bounds;
				ImageDimensionRange range = bounds.GetRange(dimension);
				var indices = Enumerable.Range(range.Start, range.Size);
				foreach (var index in indices)
				{
					yield return Tuple.Create(index, block);
				}
			}
		}
		#endregion Old
	}
}
