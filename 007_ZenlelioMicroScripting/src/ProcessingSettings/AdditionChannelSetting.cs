/*
 * Holds the per-channel normalization choice for the addition function; the value stays unset
 * until a script assigns it.
 */
using Zenlelio.Micro.Scripting.Enumerations;

namespace Zenlelio.Micro.Scripting.ProcessingSettings
{
	/// <summary>
	/// Processing settings for the AdditionSetting function.
	/// </summary>
	public class AdditionChannelSetting : ChannelSettingBase
	{
        private ZenAdditionMode? normalization;
		
		/// <summary>
        /// Chooses the normalization mode
		/// </summary>
        public ZenAdditionMode Normalization
		{
			internal get
			{
                // Reading before any assignment throws InvalidOperationException from
                // Nullable.Value, so check IsParameterModified("Normalization") first.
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
