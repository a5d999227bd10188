/*
 * Holds the per-channel normalize mode for the subtraction function; it stays unset until a script
 * assigns it.
 */
using Zenlelio.Micro.Scripting.Enumerations;

namespace Zenlelio.Micro.Scripting.ProcessingSettings
{
	/// <summary>
	/// Processing settings for the SubtractionSetting function.
	/// </summary>
	public class SubtractionChannelSetting : ChannelSettingBase
	{
        private ZenNormalizeMode? normalization;
		
		/// <summary>
		/// Normalize mode.
		/// </summary>
        public ZenNormalizeMode Normalization
		{
			internal get
			{
                // Throws InvalidOperationException if read before being set;
                // IsParameterModified("Normalization") tells whether it has been set.
                return normalization.Value;
			}
			set
			{
                SetParameterModified("Normalization");
                normalization = value;
			}
		}
	}
}
