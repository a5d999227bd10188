namespace Zenlelio.Micro.Scripting.ProcessingSettings
{
	/// <summary>
	/// Processing settings for MultiplicationSetting
	/// </summary>
	public class MultiplicationChannelSetting : ChannelSettingBase
	{
	}
}
