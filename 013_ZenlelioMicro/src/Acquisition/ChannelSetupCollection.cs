using Zenlelio.Micro.LM;

namespace Zenlelio.Micro.Acquisition
{
    /// <summary>
    /// Implements a collection of multiple exposures (like channels in multichannel fluorescence), types to <see cref="ChannelSetup"/>.
    /// </summary>
    public sealed class ChannelSetupCollection : BindableObjectCollection<ChannelSetup>
    {
    }
}
