// Stand-in for the real-time server client's event data of a port whose value changed: the value before and after.
using System;

namespace Zenlelio.Micro.Components.RTServer
{
    public class IOPortValueChangedEventArgs : EventArgs
    {
        public IOPortValueChangedEventArgs(object oldValue, object newValue)
        {
            OldValue = oldValue;
            NewValue = newValue;
        }

        public object OldValue { get; private set; }

        public object NewValue { get; private set; }
    }
}
