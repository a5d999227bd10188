/*
 * Carries one response of the service to those who listen for responses.
 */
using System;

namespace Zenlelio.Micro.Devices
{
    public class ServiceResponseAvailableEventArgs : EventArgs
    {
        public ServiceResponseAvailableEventArgs(ServiceResponse response)
        {
            this.Response = response;
        }

        public ServiceResponse Response { get; private set; }
    }
}
