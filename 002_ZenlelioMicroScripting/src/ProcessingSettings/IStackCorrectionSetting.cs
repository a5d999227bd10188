/*
 * Declares stack-correction settings as per-channel entries reached by index, plus one entry
 * applied to all channels at once.
 */
namespace Zenlelio.Micro.Scripting.ProcessingSettings
{
    /// <summary>
    /// Represents stack correction settings.
    /// </summary>
    public interface IStackCorrectionSetting
    {
        /// <summary>
        /// Gets the setting for a specific channel.
        /// </summary>
        /// <param name="index">The channel index.</param>
        StackCorrectionChannelSetting GetChannel(int index);

        /// <summary>
        /// Gets the setting that is applied to all channels.
        /// </summary>
        StackCorrectionChannelSetting AllChannels
        {
            // Read-only, since the interface declares no setter.
            get;
        }
    }
}
