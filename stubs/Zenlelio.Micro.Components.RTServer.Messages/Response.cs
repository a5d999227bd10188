// Stand-in for the real-time server's response message: the server's return value (0 for success) and the feedback records it sends with the response.
namespace Zenlelio.Micro.Components.RTServer.Messages
{
    public class Response : MessageBase
    {
        public Response()
        {
            Feedbacks = new LowLevelProtocolFeedbackContainer();
        }

        public int ReturnValue { get; set; }

        public LowLevelProtocolFeedbackContainer Feedbacks { get; set; }
    }
}
