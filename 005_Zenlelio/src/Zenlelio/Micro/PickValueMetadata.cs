/*
 * Holds the display state for a picked pixel value: two display flags and the pixel position info.
 * Only assigning the position info raises PropertyChanged. Handlers are added and removed with a
 * compare-and-swap loop instead of a lock, so concurrent subscribers do not overwrite each other's
 * changes.
 */
using System.Windows.Interop;

namespace Zenlelio.Micro
{
    using System.ComponentModel;
    using System.Threading;

    public class PickValueMetadata : INotifyPropertyChanged, IValueMetaData
    {
        PropertyChangedEventHandler propertyChanged;
        public event PropertyChangedEventHandler PropertyChanged
        {
            add
            {
                PropertyChangedEventHandler initial, current;
                initial = this.propertyChanged;
                do
                {
                    current = initial;
                    PropertyChangedEventHandler upcoming = (PropertyChangedEventHandler)System.Delegate.Combine(current, value);
                    // The swap happens only if the field still holds current. Otherwise
                    // CompareExchange returns the newer delegate, and the loop rebuilds the
                    // combined delegate from it and retries.
                    initial = Interlocked.CompareExchange(ref this.propertyChanged, upcoming, current);
                }
                while ((object)initial != current);
            }

            remove
            {
                PropertyChangedEventHandler initial, current;
                initial = this.propertyChanged;
                do
                {
                    current = initial;
                    PropertyChangedEventHandler upcoming = (PropertyChangedEventHandler)System.Delegate.Remove(current, value);
                    initial = Interlocked.CompareExchange(ref this.propertyChanged, upcoming, current);
                }
                while ((object)initial != current);
            }
        }

        /// <summary>
        /// These auto-properties raise no PropertyChanged, so bindings do not see later changes to
        /// them.
        /// </summary>
        public bool ShowCoordinates { get; set; }
        public bool ShowValue { get; set; }

        Imaging.View.PixelPositionInfo pixelPositionInfo = new Imaging.View.PixelPositionInfo();
        public Imaging.View.PixelPositionInfo PixelPositionInfo
        {
            get { return this.pixelPositionInfo; }
            set
            {
                this.pixelPositionInfo = value;
                this.OnPropertyChanged("PixelPositionInfo");
            }
        }

        public PickValueMetadata()
        {
            // ShowValue starts true and ShowCoordinates starts false.
            ShowValue = true;
        }

        public PickValueMetadata(Imaging.View.PixelPositionInfo pixelPositionInfo)
            : this()
        {
            // This writes the field directly, so no PropertyChanged is raised during construction.
            // It replaces the instance made by the field initializer.
            this.pixelPositionInfo = pixelPositionInfo;
        }

        void OnPropertyChanged(string name)
        {
            // With no subscribers nothing is raised.
            if (this.propertyChanged != null)
            {
                this.propertyChanged(this, new PropertyChangedEventArgs(name));
            }
        }

    }

}
