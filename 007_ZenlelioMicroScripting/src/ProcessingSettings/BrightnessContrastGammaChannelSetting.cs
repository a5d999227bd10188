/*
 * Holds per-channel contrast, brightness and gamma for the brightness, contrast and gamma
 * function. Each value starts unset, and its setter records the parameter name as modified before
 * storing the value.
 */
namespace Zenlelio.Micro.Scripting.ProcessingSettings
{
	/// <summary>
	/// Processing settings for BrightnessContrastGammaPolySetting
	/// </summary>
	public class BrightnessContrastGammaChannelSetting : ChannelSettingBase
	{
        /// <summary>
        /// The nullable fields tell values a script never set apart from values explicitly set to
        /// zero.
        /// </summary>
        private double? contrast;
        private int? brightness;
        private double? gamma;

		/// <summary>
		/// Contrast
		/// </summary>
        public double Contrast
		{
			internal get
			{
                // Reading an unset value throws InvalidOperationException; the same applies to
                // Brightness and Gamma.
                return this.contrast.Value;
			}
			set
			{
                // Recorded under the property name, which is the string readers pass to
                // IsParameterModified.
                SetParameterModified("Contrast");
                this.contrast = value;
            }
		}

		/// <summary>
		/// Brightness
		/// </summary>
        public int Brightness
		{
			internal get
			{
                return this.brightness.Value;
			}
			set
			{
                SetParameterModified("Brightness");
                this.brightness = value;
            }
		}

		/// <summary>
		/// Gamma
		/// </summary>
        public double Gamma
		{
			internal get
			{
                return this.gamma.Value;
			}
			set
			{
                SetParameterModified("Gamma");
                this.gamma = value;
            }
		}
	}
}
