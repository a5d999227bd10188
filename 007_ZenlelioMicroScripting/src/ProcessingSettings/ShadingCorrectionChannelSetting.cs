/*
 * Holds the per-channel shading correction mode and offset; each stays unset until a script
 * assigns it, and its setter records the parameter name before storing.
 */
using Zenlelio.Micro.Scripting.Enumerations;

namespace Zenlelio.Micro.Scripting.ProcessingSettings
{
	/// <summary>
	/// Processing settings for ShadingCorrectionSetting
	/// </summary>
	public class ShadingCorrectionChannelSetting : ChannelSettingBase
	{
        /// <summary>
        /// Mode and offset are tracked independently, so setting only one leaves the other unset
        /// and unmarked.
        /// </summary>
        private ZenShadingCorrectionMode? mode;
        private double? offset;

        /// <summary>
        /// Mode to calculate the shading reference. Bright - brightfield calculation based on brightest regions, Dark - fluorescence calculation based on darks regions,
		/// </summary>
        public ZenShadingCorrectionMode Mode
		{
			internal get
			{
                // Throws InvalidOperationException when read before being set.
                return this.mode.Value;
			}
			set
			{
                SetParameterModified("Mode");
                this.mode = value;
            }
		}

		/// <summary>
		/// Custom Offset for each pixel.
		/// </summary>
        public double Offset
		{
			internal get
			{
                return this.offset.Value;
			}
			set
			{
                SetParameterModified("Offset");
                this.offset = value;
            }
		}
    }
}
