// Stand-in for the real-time server's low-level protocol client interface: connecting to the server and finding its log, sending messages over the slow connection and data over the fast one, and the events of what the server sends.
using System;
using Zenlelio.Micro.Components.RTServer.Messages;

namespace Zenlelio.Micro.Components.RTServer
{
    public interface ILowLevelClient
    {
        /// <summary>
        /// A message that the server sent on its own (not as the response to a request).
        /// </summary>
        event EventHandler<ReceivedSlowMessageEventArgs> ReceivedUnrequestedSlowMessageEvent;

        /// <summary>
        /// A text that the server sent over the fast connection.
        /// </summary>
        event EventHandler<ReceivedFastDataEventArgs> ReceivedFastDataEvent;

        bool IsConnected { get; }

        bool Initialize();

        void Uninitialize();

        /// <summary>
        /// The path of the real-time server's log file; false when the server keeps none.
        /// </summary>
        bool GetRTServerLogFilePath(out string path);

        /// <summary>
        /// Sends a message and gives the server's return value (0 for success).
        /// </summary>
        MessageBase.MessageBaseError SendMessage(MessageBase message, int timeout, ref int responseValue);

        /// <summary>
        /// Sends a request and gives the server's response.
        /// </summary>
        MessageBase.MessageBaseError SendMessage(MessageBase message, int timeout, ref Response response);

        /// <summary>
        /// Sends a text under a data key to a recipient on the server over the fast connection.
        /// </summary>
        bool SendDataToFastConnection(string recipient, string dataKey, string data);
    }
}
