// Stand-in for ZisDragDropIpc of the absent inter-process drag-and-drop library: named slots through which a drag source hands the data of a dragged document to a drop target; here both sides are in this process.
using System.Collections.Generic;

namespace Zenlelio.Micro.Utilities
{
    public class ZisDragDropIpc
    {
        private static readonly Dictionary<string, object> Slots = new Dictionary<string, object>();

        /// <summary>
        /// Offers <paramref name="data"/> under <paramref name="channel"/> until it is taken.
        /// </summary>
        public void Publish(string channel, object data)
        {
            lock (Slots)
            {
                Slots[channel] = data;
            }
        }

        /// <summary>
        /// Takes what was offered under <paramref name="channel"/>; null when nothing was.
        /// </summary>
        public object Take(string channel)
        {
            lock (Slots)
            {
                object data;
                if (Slots.TryGetValue(channel, out data))
                {
                    Slots.Remove(channel);
                }

                return data;
            }
        }
    }
}
