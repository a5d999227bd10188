// Stand-in for the real-time server client's event data of a message that the server sent on its own over the slow connection; a handler that acts on it sets Executed.
using System;
using Zenlelio.Micro.Components.RTServer.Messages;

namespace Zenlelio.Micro.Components.RTServer
{
    public class ReceivedSlowMessageEventArgs : EventArgs
    {
        public ReceivedSlowMessageEventArgs(MessageBase message)
        {
            Message = message;
        }

        public MessageBase Message { get; private set; }

        public bool Executed { get; set; }
    }
}
