// Stand-in for the device host's report that a soft key of the microscope stand was pressed: the key's name and the command assigned to it.
using System;

namespace Zenlelio.Micro.Devices.Mtb
{
    public class SoftKeyExecutedEventArgs : EventArgs
    {
        public SoftKeyExecutedEventArgs(string name, string command, object commandParameter)
        {
            Name = name;
            Command = command;
            CommandParameter = commandParameter;
        }

        public string Name { get; private set; }

        public string Command { get; private set; }

        public object CommandParameter { get; private set; }
    }
}
