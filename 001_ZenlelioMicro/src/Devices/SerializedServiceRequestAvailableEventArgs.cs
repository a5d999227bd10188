/*
 * Raised by the service manager with the XML text of each request before it is read.
 */
using System;

namespace Zenlelio.Micro.Devices
{
    public class SerializedServiceRequestAvailableEventArgs : EventArgs
    {
        public SerializedServiceRequestAvailableEventArgs(string request)
        {
            this.Request = request;
        }

        public string Request { get; private set; }
    }
}
