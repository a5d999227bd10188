/*
 * Narrows the general generator to the uniform and two ramp patterns and to four integer pixel
 * types. It also turns every advanced or default property into a simple one, both at construction
 * and after each metadata update.
 */
using System.Collections.Generic;
using System.Linq;
using CyriTix;
using Zenlelio.Micro.Processing.Primitives;
using Zenlelio.Micro.Metadata;
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.Processing
{
	[Function(Name = "ImageGeneratorSimple", Description = "Generates an image gradient (SimpleGUI)")]
	[ImageProcessingAttribute(0, 1, AffectedImageParts.All, CanProcessRois = false)]
	public class ImageGeneratorSimple : ImageGenerator
	{
		public ImageGeneratorSimple() : base()
		{
			this.Width = this.Height = 1024;
			// This runs before the Pattern and PixelType metadata are replaced; the new entries
			// are ShowAllMode.ShowAlways, so they are not affected.
			HideAdvanced();

			this.Metadata["Pattern"] = new FunctionPropertyMetadata("Pattern", 
				new MetadataListItemCollection(new object[]  { 
						ImageGeneratorPattern.Uniform, "@ImageGeneratorIP_Uniform|Uniform", 
						ImageGeneratorPattern.RampVertical, "@ImageGeneratorIP_RampVertical|RampVertical", 
						ImageGeneratorPattern.RampHorizontal, "@ImageGeneratorIP_RampHorizontal|RampHorizontal"  }),
						ImageGeneratorPattern.RampHorizontal, ShowAllMode.ShowAlways);
			this.Metadata.Remove("PixelType");
			this.Metadata.Add(new FunctionPropertyMetadata("PixelType",
				new MetadataListItemCollection(new object[]  { 
						Imaging.PixelType.Gray8, "@PixelTypes_Gray8|8 bit integer", 
						Imaging.PixelType.Gray16, "@PixelTypes_Gray16|16 bit integer", 
						Imaging.PixelType.Bgr24, "@PixelTypes_Bgr24|3x8 bit colour integer", 
						Imaging.PixelType.Bgr48, "@PixelTypes_Bgr48|3x16 bit colour integer"}),
						Imaging.PixelType.Gray8, ShowAllMode.ShowAlways));
			
			// Pattern is set to match the new default, because the base default Checker is not
			// offered here.
			this.Pattern = ImageGeneratorPattern.RampHorizontal;
		}

		public override void UpdateMetadata()
		{
			base.UpdateMetadata();

			// This must run again because the base UpdateMetadata resets SizeZ to Advanced
			// whenever the pattern is not a sphere pattern.
			HideAdvanced();
		}

		private void HideAdvanced()
		{
			foreach (FunctionPropertyMetadata m in this.Metadata.Values)
			{
				if (m.ShowAll == ShowAllMode.ShowInAdvMode || m.ShowAll == ShowAllMode.ShowAlways)
				{
					m.ShowAll = ShowAllMode.ShowAlways;
				}
			}
		}
	}
}
