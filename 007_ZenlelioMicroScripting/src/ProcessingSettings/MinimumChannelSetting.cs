namespace Zenlelio.Micro.Scripting.ProcessingSettings
{
	/// <summary>
	/// Processing settings for the MinProjectionSetting function.
	/// </summary>
	public class MinimumChannelSetting : ChannelSettingBase
	{
	}
}
