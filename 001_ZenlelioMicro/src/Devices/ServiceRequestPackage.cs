/*
 * What a client hands the service over WCF: the request as its XML text.
 */
using System.Runtime.Serialization;

namespace Zenlelio.Micro.Devices
{
    [DataContract]
    public class ServiceRequestPackage
    {
        public ServiceRequestPackage()
        {
        }

        public ServiceRequestPackage(ServiceRequest request)
        {
            this.SerializedServiceRequest = request.GetXmlString("ServiceRequest");
        }

        [DataMember]
        public string SerializedServiceRequest { get; set; }
    }
}
