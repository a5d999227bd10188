/*
 * What the service hands a client over WCF: the response, sent as its XML text.
 */
using System.Runtime.Serialization;

namespace Zenlelio.Micro.Devices
{
    [DataContract]
    public class ServiceResponsePackage
    {
        [IgnoreDataMember]
        public ServiceResponse ServiceResponse { get; set; }

        [DataMember]
        public string SerializedServiceResponse
        {
            get
            {
                return this.ServiceResponse == null ? null : this.ServiceResponse.GetXmlString("ServiceResponse");
            }

            set
            {
                this.ServiceResponse = string.IsNullOrEmpty(value) ? null : new ServiceResponse().LoadFromXmlString(value);
            }
        }
    }
}
