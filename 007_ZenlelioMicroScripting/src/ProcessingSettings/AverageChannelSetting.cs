namespace Zenlelio.Micro.Scripting.ProcessingSettings
{
	/// <summary>
	/// Processing settings for the AverageSetting function.
	/// </summary>
	public class AverageChannelSetting : ChannelSettingBase
	{
	}		
}
