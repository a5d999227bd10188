/*
 * The display reset ImageGenerator's PostExecuteOverride calls (absent): each output channel's
 * mapping is bound to that channel's generated data, set to the range of the generated pixel type
 * and to the data's minimum and maximum, as Invert and Distance do for their outputs.
 */
using CyriTix;
using Zenlelio.Micro.Metadata;

namespace Zenlelio.Micro.Processing
{
	public partial class ImageGenerator
	{
		private void ResetDisplaySetting()
		{
			ImageMetadataStore metadata = this.Output?.GetMetadata();
			if (metadata == null)
			{
				return;
			}

			int bitCount = PixelHelper.GetComponentBitCount(this.PixelType);
			for (int i = 0; i < metadata.DisplaySetting.Channels.Count; i++)
			{
				var channelSetting = metadata.DisplaySetting.Channels[i];
				channelSetting.SetCurrentImageAccessor(this.Output.CreateAccessor(new SubsetBounds { StartC = i }));
				channelSetting.InitializeRange(bitCount, this.PixelType);
				channelSetting.UpdateFactorAndOffset();
				channelSetting.SetMinMax();
			}
		}
	}
}
