/*
 * Bindable wrapper around one Brush: setting Color stores it and raises PropertyChanged named
 * "Color", while the brush passed to the constructor is stored without any notification.
 */
namespace Zenlelio.Micro.Controls
{
    using System.ComponentModel;
    using System.Windows.Media;

    public class ChannelColorItem : INotifyPropertyChanged
    {
        private Brush color;

        public ChannelColorItem()
        {
        }

        public ChannelColorItem(Brush clr)
        {
            color = clr;
        }

        public Brush Color
        {
            get
            {
                return color;
            }
            set
            {
                color = value;
                FireChanged("Color");
            }
        }

        /// <summary>
        /// Raises PropertyChanged with the given name only when a handler is attached; with none
        /// attached the call does nothing.
        /// </summary>
        private void FireChanged(string name)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(name));
            }
        }
        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        #endregion
    }
}
