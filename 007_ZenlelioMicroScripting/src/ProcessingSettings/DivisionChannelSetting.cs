namespace Zenlelio.Micro.Scripting.ProcessingSettings
{
	/// <summary>
	/// Processing settings for DivideSetting
	/// </summary>
	public class DivisionChannelSetting : ChannelSettingBase
	{
	}
}
