// Stand-in for the real-time server client's event data of a text received over the fast connection (protocol state texts and data containers as XML).
using System;

namespace Zenlelio.Micro.Components.RTServer
{
    public class ReceivedFastDataEventArgs : EventArgs
    {
        public ReceivedFastDataEventArgs(string data)
        {
            Data = data;
        }

        public string Data { get; private set; }
    }
}
