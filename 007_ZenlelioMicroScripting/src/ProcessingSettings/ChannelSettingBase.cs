using Zenlelio.Micro.Scripting.Enumerations;

namespace Zenlelio.Micro.Scripting.ProcessingSettings
{
    /// <summary>
    /// Base class for per channel processing settings.
    /// </summary>
    public abstract class ChannelSettingBase : ParameterModifiedCache
    {
        /// <summary>
        /// Chooses the execution mode. Default uses the OpenMP settings configured by the administrator,
        /// single threaded runs only single threaded, multithreaded runs multithreaded.
        /// </summary>
        public ZenChannelProcessingMode ChannelProcessingMode { get; set; }
    }
}
