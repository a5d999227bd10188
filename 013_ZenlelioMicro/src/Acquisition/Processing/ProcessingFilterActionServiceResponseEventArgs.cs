/*
 * An action of a processing filter that has something for the clients: the service response to
 * send them.
 */
using System;
using Zenlelio.Micro.Devices;

namespace Zenlelio.Micro.Acquisition.Processing
{
    public class ProcessingFilterActionServiceResponseEventArgs : EventArgs
    {
        public ProcessingFilterActionServiceResponseEventArgs(ServiceResponse response)
        {
            this.Response = response;
        }

        public ServiceResponse Response { get; private set; }
    }
}
