/*
 * Holds per-channel hue, saturation and lightness shifts. Each stays unset until assigned, and its
 * setter marks the parameter name as modified before storing the value.
 */
namespace Zenlelio.Micro.Scripting.ProcessingSettings
{
	/// <summary>
	/// Processing Settings for HueSaturationLightnessSetting
	/// </summary>
	public class HueSaturationLightnessChannelSetting : ChannelSettingBase
	{
        private int? hue;
        private int? saturation;
        private int? lightness;

		/// <summary>
		/// Hue
		/// Must be between [-180;180]
		/// </summary>
        public int Hue
		{
			internal get
			{
                // Throws InvalidOperationException if read before Hue has been set.
                return this.hue.Value;
			}
			set
			{
                // The setter does not enforce the documented range: a Hue of 200 is stored and
                // marked modified as given. The same holds for Saturation and Lightness.
                SetParameterModified("Hue");
                this.hue = value;
            }
		}

		/// <summary>
		/// Saturation
		/// Must be between [-100 to 100]
		/// </summary>
        public int Saturation
		{
			internal get
			{
                return this.saturation.Value;
			}
			set
			{
                SetParameterModified("Saturation");
                this.saturation = value;
            }
		}

		/// <summary>
		/// Lightness
		/// Must be between [-100 .. 100]
		/// </summary>
        public int Lightness
		{
			internal get
			{
                return this.lightness.Value;
			}
			set
			{
                SetParameterModified("Lightness");
                this.lightness = value;
            }
		}
	}
}
