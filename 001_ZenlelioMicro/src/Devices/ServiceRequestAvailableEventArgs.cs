/*
 * Raised by the service manager with a request that no built-in job handles.
 */
using System;

namespace Zenlelio.Micro.Devices
{
    public class ServiceRequestAvailableEventArgs : EventArgs
    {
        public ServiceRequestAvailableEventArgs(ServiceRequest request)
        {
            this.Request = request;
        }

        public ServiceRequest Request { get; private set; }
    }
}
