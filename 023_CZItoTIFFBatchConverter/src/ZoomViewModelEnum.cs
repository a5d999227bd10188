/*
 * Holds the zoom divisor chosen in the window, d1 by default, and raises PropertyChanged("Div")
 * when it changes. MainWindow listens for that notification and copies the value into
 * options.Zoom.
 */
using CZItoTIFFConverter;

using System;
using System.ComponentModel;

namespace CZItoTIFFBatchConverter
{
    public class ZoomViewModelEnum : INotifyPropertyChanged
    {
        private CZItoTIFFConverter.Divisor _div = CZItoTIFFConverter.Divisor.d1;

        public ZoomViewModelEnum()
        {
        }

        public CZItoTIFFConverter.Divisor Div
        {
            get
            {
                return _div;
            }
            set
            {
                // Setting the same divisor again raises nothing, so options.Zoom is not rewritten.
                if (_div != value)
                {
                    _div = value;
                    NotifyPropertyChanged("Div");
                }
            }
        }


        private void NotifyPropertyChanged(String propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }


        public event PropertyChangedEventHandler PropertyChanged;
    }
}
