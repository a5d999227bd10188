using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using Zenlelio.Micro.Data;
using Zenlelio.Micro.Diagnostics;
using Zenlelio.Micro.Document;
using CyriTix.View;
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.Graphics
{
    /// <summary>
    /// internal-only interface to retrieve scaling information
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Advanced)]
    public interface IHasChannels
    {
        /// <summary>
        /// interface cannot access ChannelSettings property security attribute
        /// </summary>
        /// <param name="channels"></param>
        void OnChannelsPropertyChanged(ChannelSettingCollection channels);
    }
}
