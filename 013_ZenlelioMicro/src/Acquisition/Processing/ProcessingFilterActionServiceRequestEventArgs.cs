/*
 * An action of a processing filter that asks the service for something: the service request it
 * wants performed.
 */
using System;
using Zenlelio.Micro.Devices;

namespace Zenlelio.Micro.Acquisition.Processing
{
    public class ProcessingFilterActionServiceRequestEventArgs : EventArgs
    {
        public ProcessingFilterActionServiceRequestEventArgs(ServiceRequest request)
        {
            this.Request = request;
        }

        public ServiceRequest Request { get; private set; }
    }
}
