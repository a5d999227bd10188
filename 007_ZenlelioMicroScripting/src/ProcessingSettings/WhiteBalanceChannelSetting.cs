/*
 * Holds the per-channel colour temperature change for white balance; it stays unset until a script
 * assigns it.
 */
namespace Zenlelio.Micro.Scripting.ProcessingSettings
{
	/// <summary>
	/// Processing settings for WhiteBalanceSetting
	/// </summary>
	public class WhiteBalanceChannelSetting : ChannelSettingBase
	{
        private int? temperatureDelta;

		/// <summary>
		/// Choose between [-10 .. 10]  gives white balance correction
		/// </summary>
        public int TemperatureDelta
		{
			internal get
			{
                return this.temperatureDelta.Value;
			}
			set
			{
                // No range check: a value outside -10..10 is stored and marked modified as given.
                SetParameterModified("TemperatureDelta");
                this.temperatureDelta = value;
            }
		}
    }
}
