// Stand-in for the device host's soft key assignment: the command (name, parameter, display name) that one programmable key of the stand runs.
using System.ComponentModel;

namespace Zenlelio.Micro.Devices.Mtb
{
    public class SoftKeyExecutable : INotifyPropertyChanged
    {
        private string command;
        private object commandParameter;
        private string name;

        public SoftKeyExecutable(int softKeyIndex)
        {
            SoftKeyIndex = softKeyIndex;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The zero-based number of the key on the stand.
        /// </summary>
        public int SoftKeyIndex { get; private set; }

        public string Command
        {
            get { return command; }
            set { command = value; OnPropertyChanged("Command"); }
        }

        public object CommandParameter
        {
            get { return commandParameter; }
            set { commandParameter = value; OnPropertyChanged("CommandParameter"); }
        }

        public string Name
        {
            get { return name; }
            set { name = value; OnPropertyChanged("Name"); }
        }

        /// <summary>
        /// Leaves the key without a command.
        /// </summary>
        public void Reset()
        {
            Command = null;
            CommandParameter = null;
            Name = null;
        }

        private void OnPropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
