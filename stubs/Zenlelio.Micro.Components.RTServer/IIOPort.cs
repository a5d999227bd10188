// Stand-in for the real-time server client's input/output port: a port of the IO card named by its key, polled at a frequency, that reports changes of its value unless its change events are locked.
using System;

namespace Zenlelio.Micro.Components.RTServer
{
    public interface IIOPort
    {
        event EventHandler<IOPortValueChangedEventArgs> ValueChangedEvent;

        string PortKey { get; }

        /// <summary>
        /// Whether the port is a digital line or a generic (analog) channel.
        /// </summary>
        IOPortType PortType { get; }

        PollingFrequency PollingFrequency { get; set; }

        /// <summary>
        /// While locked (true), changes of the value raise no ValueChangedEvent.
        /// </summary>
        void SetValueChangedLockState(bool locked);
    }
}
