/*
 * The WCF contract of the service: a client logs on, hands in requests as packages and logs off
 * (asking the service to shut down if it wants); responses come back through the callback
 * contract IServiceDuplexCallback of the client's session.
 */
using System.ServiceModel;
using Zenlelio.Micro.Devices;

namespace Zenlelio.Micro.Service
{
    [ServiceContract(SessionMode = SessionMode.Required, CallbackContract = typeof(IServiceDuplexCallback))]
    public interface IServiceDuplex
    {
        [OperationContract(IsOneWay = true)]
        void TakeRequest(ServiceRequestPackage request);

        [OperationContract]
        bool TakeLogOn();

        [OperationContract(IsOneWay = true)]
        void TakeLogOff(bool shutdown);
    }
}
