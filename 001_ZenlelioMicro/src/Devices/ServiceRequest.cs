/*
 * A request from a client to the service: Id names the job (e.g. "InitializeService",
 * "ExecuteExperiment", "ApplyParameterCollectionsSync", "ExecuteCommand") and the payload carries
 * its data. The service manager reads the job from Id and the data with GetPayload.
 */
namespace Zenlelio.Micro.Devices
{
    /// <summary>
    /// Request sent to the service.
    /// </summary>
    public class ServiceRequest : ProtocolPacket
    {
        /// <summary>
        /// Name of the device parameter that carries the RequestId of the request a command
        /// belongs to (e.g. to cancel a running snap).
        /// </summary>
        public const string DeviceParameterServiceRequestId = "ServiceRequestId";

        public ServiceRequest()
        {
        }

        public ServiceRequest(string id)
            : this(string.Empty, id, null)
        {
        }

        public ServiceRequest(string senderId, string id)
            : this(senderId, id, null)
        {
        }

        public ServiceRequest(string id, IXPersistable payload)
            : this(string.Empty, id, payload)
        {
        }

        public ServiceRequest(string senderId, string id, IXPersistable payload)
        {
            this.SenderId = senderId ?? string.Empty;
            this.Id = id ?? string.Empty;
            this.Payload = payload;
        }
    }
}
