// Stand-in for the real-time server's message base: a data container sent over the slow connection, named by the key its type is registered under, that may ask for a response.
namespace Zenlelio.Micro.Components.RTServer.Messages
{
    public class MessageBase : DataContainer
    {
        /// <summary>
        /// The result of a transfer.
        /// </summary>
        public enum MessageBaseError
        {
            ALLOK = 0,
            NotConnected,
            Timeout,
            UnknownMessage,
            NoResponse
        }

        /// <summary>
        /// The name the message's type is registered under (DataContainerElement.Register), else its class name.
        /// </summary>
        public string Key
        {
            get { return DataContainerElement.GetRegisteredName(GetType()) ?? GetType().Name; }
        }

        public bool WantsResponse { get; set; }
    }
}
