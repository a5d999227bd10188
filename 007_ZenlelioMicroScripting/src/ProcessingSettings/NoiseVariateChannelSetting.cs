/*
 * Holds the per-channel signal to noise ratio and noise distribution type for the noise function;
 * each stays unset until a script assigns it.
 */
using Zenlelio.Micro.Scripting.Enumerations;

namespace Zenlelio.Micro.Scripting.ProcessingSettings
{
	/// <summary>
	/// Processing settings for NoiseVariateSetting
	/// </summary>
	public class NoiseVariateChannelSetting : ChannelSettingBase
	{
        private double? signalToNoiseRatio;
        private ZenDistributionType? distribution;

		/// <summary>
		/// The signal to noise ratio.
		/// </summary>
		public double SignalToNoiseRatio
		{
			internal get
			{
                // Reading before assignment throws InvalidOperationException; IsParameterModified
                // tells whether a value exists.
                return this.signalToNoiseRatio.Value;
			}
			set
			{
                // Marked under "SignalToNoiseRatio". Distribution is tracked separately, so a
                // script may set one and leave the other unset.
                SetParameterModified("SignalToNoiseRatio");
                this.signalToNoiseRatio = value;
            }
		}

		/// <summary>
		/// The distribution type of the noise.
		/// </summary>
        public ZenDistributionType Distribution
		{
			internal get
			{
                return this.distribution.Value;
			}
			set
			{
                SetParameterModified("Distribution");
                this.distribution = value;
            }
		}
    }
}
