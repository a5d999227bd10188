/*
 * Bindable single laser wavelength: setting WaveLength stores the value and raises PropertyChanged
 * named "WaveLength" when handlers are attached, while a constructor value is stored without
 * notification. No unit or range is enforced, and the parameterless constructor leaves it at zero.
 */
namespace Zenlelio.Micro.Controls
{
    using System.ComponentModel;

    public class LaserLineItem : INotifyPropertyChanged
    {
        private double waveLength;

        public LaserLineItem()
        {
        }

        public LaserLineItem(double WaveLength)
        {
            waveLength = WaveLength;
        }

        public double WaveLength
        {
            get { return waveLength; }
            set { waveLength = value; FireChanged("WaveLength"); }
        }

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
