/*
 * An answer or notice from the service to its clients: Id names the kind (e.g. "ExperimentState",
 * "ServiceRequestState", "UserInformation", "ParameterCollections"), the request, sender and client
 * ids tie it to the request it answers, and the payload carries the data.
 */
namespace Zenlelio.Micro.Devices
{
    /// <summary>
    /// Response sent by the service.
    /// </summary>
    public class ServiceResponse : ProtocolPacket
    {
        public ServiceResponse()
        {
        }

        public ServiceResponse(string senderId, string clientId, string id, IXPersistable payload)
        {
            this.SenderId = senderId ?? string.Empty;
            this.ClientId = clientId ?? string.Empty;
            this.Id = id ?? string.Empty;
            this.Payload = payload;
        }

        public ServiceResponse(string requestId, string senderId, string clientId, string id, IXPersistable payload)
            : this(senderId, clientId, id, payload)
        {
            this.RequestId = requestId ?? string.Empty;
        }
    }
}
