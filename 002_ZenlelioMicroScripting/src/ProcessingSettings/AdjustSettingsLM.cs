/*
 * Extends the shared adjustment settings with a light-microscopy entry point that hands out
 * stack-correction settings.
 */
using Zenlelio.Micro.Scripting.Enumerations;

namespace Zenlelio.Micro.Scripting.ProcessingSettings
{
    public class AdjustSettingsLM : AdjustSettings
    {
        /// <summary>
        /// Gets the settings instance for image stack corrections such as flicker and decay correction in the Light microscopy.
        /// </summary>
        /// <returns>Return an instance of StackCorrectionSetting.</returns>
        public StackCorrectionSetting StackCorrectionSetting()
        {
            // A new instance is returned on every call, so changes made on one returned object are
            // not seen through the next call.
            return new StackCorrectionSetting();
        }
    }
}
