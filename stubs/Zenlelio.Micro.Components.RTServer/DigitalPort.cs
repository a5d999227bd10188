// Stand-in for a digital port of the real-time server's IO card: no IO card is connected here, so an output port keeps the level it is driven to and an input port stays at its level (low); a change is reported to the subscribers unless change events are locked.
using System;

namespace Zenlelio.Micro.Components.RTServer
{
    public class DigitalPort : IDigitalInPort, IDigitalOutPort
    {
        private readonly object locker = new object();

        private bool value;

        private bool isLocked = true;

        public DigitalPort(string portKey, bool isOutput)
        {
            PortKey = portKey;
            IsOutput = isOutput;
            PollingFrequency = PollingFrequency.Off;
        }

        public event EventHandler<IOPortValueChangedEventArgs> ValueChangedEvent;

        public string PortKey { get; private set; }

        public bool IsOutput { get; private set; }

        public IOPortType PortType
        {
            get { return IOPortType.Digital; }
        }

        public PollingFrequency PollingFrequency { get; set; }

        public bool Value
        {
            get
            {
                lock (locker)
                {
                    return value;
                }
            }

            set
            {
                EventHandler<IOPortValueChangedEventArgs> handler;
                bool oldValue;
                lock (locker)
                {
                    oldValue = this.value;
                    this.value = value;
                    handler = isLocked || oldValue == value ? null : ValueChangedEvent;
                }

                if (handler != null)
                {
                    handler(this, new IOPortValueChangedEventArgs(oldValue, value));
                }
            }
        }

        public void SetValueChangedLockState(bool locked)
        {
            lock (locker)
            {
                isLocked = locked;
            }
        }
    }
}
