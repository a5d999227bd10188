/*
 * Provides INotifyPropertyChanged for subclasses: OnPropertyChanged raises PropertyChanged with
 * the given name and does nothing when no handler is attached.
 */
using System.ComponentModel;
using System.Windows;
using System.Xml.Serialization;

using System.Runtime.Serialization;

namespace Zenlelio.Micro.Base
{
    [DataContract]
    public class BindableObject : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
