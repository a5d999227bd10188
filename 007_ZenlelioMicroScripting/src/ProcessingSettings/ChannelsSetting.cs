/*
 * Keeps one settings object per channel index. The object is created on first request with T's
 * parameterless constructor and kept for reuse.
 */
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace Zenlelio.Micro.Scripting.ProcessingSettings
{
    [ComVisible(false)]
    public class ChannelsSetting<T> : System.Runtime.InteropServices.StandardOleMarshalObject where T : ChannelSettingBase, new()
    {
        internal ChannelsSetting()
        {
            this.Items = new Dictionary<int, ChannelSettingBase>();
        }

        internal Dictionary<int, ChannelSettingBase> Items { get; private set; }

        public T this[int channelIndex]
        {
            get
            {
                ChannelSettingBase item = null;
                // A hit returns the stored object. On a miss, for example index 3 on an empty map,
                // a new T is created, stored under 3 and returned, so later reads of [3] get that
                // same object.
                if (this.Items.TryGetValue(channelIndex, out item))
                    return item as T;

                item = new T();
                this.Items.Add(channelIndex, item);
                return item as T;
            }
        }
    }
}
