using System.Collections.Generic;

namespace Zenlelio.Micro.Processing
{
    /// <summary>
    /// The per-channel values of a multi-channel function parameter, keyed by channel index
    /// (0, 1, ...); see <see cref="MultiChannelHelpers"/>.
    /// </summary>
    public class MultiChannelValueDictionary : Dictionary<int, object>
    {
    }
}
