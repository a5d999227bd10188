/*
 * Holds the image name, channel name and image component that together identify one image channel,
 * as three plain settable properties with no checks or behaviour of their own.
 */
namespace Zenlelio.Micro.Analyzing.Regions
{
	/// <summary>
	/// description of the image channel statistic feature
	/// </summary>
	public class FeatureImageChannel
	{
		public FeatureImageChannel(string imageName, string channelName, CyriTix.ImageComponent imageComponent)
		{
			this.ImageName = imageName;
			this.ImageChannelName = channelName;
			this.ImageComponent = imageComponent;
		}

		public string ImageName
		{
			get;
			set;
		}
		public string ImageChannelName
		{
			get;
			set;
		}
		public CyriTix.ImageComponent ImageComponent
		{
			get;
			set;
		}
	}
}
