namespace Zenlelio.Micro.Scripting.ProcessingSettings
{
	/// <summary>
	/// Processing settings for the CombineSetting function.
	/// </summary>
	public class CombineChannelSetting : ChannelSettingBase
	{
	}		
}
