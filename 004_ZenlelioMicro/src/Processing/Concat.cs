/*
 * Offers ConcatBase as a function whose concatenation dimension is a user option, defaulting to C.
 */
using System;
using System.Linq;
using CyriTix;
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.Processing
{
	/// <summary>
	/// Generic Concatenation function
	/// </summary>
	[Function("Concat", "Concatenates two images in an arbitrary dimension.")]
	[ImageProcessing(2, 1, AffectedImageParts.Pixels | AffectedImageParts.ImageMetadata | AffectedImageParts.ImageBounds, SupportedImageTypes = SupportedImageTypes.IImage, CanProcessMultiBlockImages = false, CanProcessRois = false, CanProcessInPlace = true)]
	public sealed class Concat : ConcatBase
	{
		public Concat()
			: this(ImageDimension.C)
		{ }

		public Concat(ImageDimension concatenationDimension)
			: base(concatenationDimension)
		{
			// The offered choices are all ImageDimension values except I, M, H and S. The list is
			// walked backwards so RemoveAt does not skip items.
			var excludedDimensions = new[] { ImageDimension.I, ImageDimension.M, ImageDimension.H, ImageDimension.S };
			var list = MetadataListItemCollection.ForEnum(typeof(ImageDimension));
			for (int i = list.Count - 1; i >= 0; i--)
			{
				if (excludedDimensions.Contains((ImageDimension)list[i].Value))
				{
					list.RemoveAt(i);
				}
			}
			this.Metadata.Add(new ImageProcessingFunctionPropertyMetadata("ConcatenationDimension", list, concatenationDimension, default(ShowAllMode)));
		}

		[FunctionProperty(FunctionPropertyCategories.Parameter)]
		public ImageDimension ConcatenationDimension
		{
			get { return this.InternalConcatenationDimension; }

			set
			{
				// Only a changed value is forwarded; the base setter still rejects M and S.
				if (this.InternalConcatenationDimension != value)
				{
					this.InternalConcatenationDimension = value;
				}
			}
		}
	}
}
