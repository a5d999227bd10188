namespace Zenlelio.Micro.Scripting.ProcessingSettings
{
	/// <summary>
	/// Processing settings for the MaxProjectionSetting function.
	/// </summary>
	public class MaximumChannelSetting : ChannelSettingBase
	{
	}
}
