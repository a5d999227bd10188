/*
 * Merges two input images into one output that holds both inputs' data as channels, with
 * ConcatBase doing the joining.
 */
using System.Linq;

using Zenlelio.Micro;
using Zenlelio.Micro.Processing.Primitives;
using Zenlelio.Micro.Reflection;
using Zenlelio.Micro.Metadata;
using CyriTix;
using CyriTix.Primitives;

namespace Zenlelio.Micro.Processing
{
	/// <summary>
	///This function produces an output image that contains all data from the two input images.
	/// </summary>
	[Function("AddChannels", "Produces an output image that contains all data from the two input images.")]
	[ImageProcessing(2, 1, AffectedImageParts.ImageBounds, SupportedImageTypes = SupportedImageTypes.IImage, CanProcessMultiBlockImages = false, CanProcessRois = false, CanProcessInPlace = true)]
	public sealed class AddChannels : ConcatBase
	{
		/// <summary>
		/// Passes C as the dimension along which the base class joins the inputs.
		/// </summary>
		public AddChannels() : base(ImageDimension.C)
		{
		}
	}
}
