/*
 * The callback contract through which the service hands its responses to a connected client.
 */
using System.ServiceModel;
using Zenlelio.Micro.Devices;

namespace Zenlelio.Micro.Service
{
    public interface IServiceDuplexCallback
    {
        [OperationContract(IsOneWay = true)]
        void TakeResponse(ServiceResponsePackage response);
    }
}
