/*
 * Two view models that hold the values for an alignment bar and a focus bar, and tell the view to
 * redraw through an event. Each value change raises PropertyChanged and then calls Refresh.
 * Refresh fires the redraw event on the application's UI dispatcher, so a plot handler can touch
 * WPF objects even when the value is set from another thread. The focus bar keeps a running peak
 * (Maximum) and a display Range, which is twice the peak. A value of -1 in these fields means they
 * are not yet set.
 */
using System;
using System.Windows;
using Zenlelio.Micro.Devices.ApoTome;

namespace Zenlelio.Micro.Acquisition.Wizards
{
    public class ApoTomeAlignmentBarViewModel : ViewModelBase
    {
        double current;

        public ApoTomeAlignmentBarViewModel()
        {
            current = 0.0;
        }

        public event EventHandler AlignmentBarDataChanged;

        public double Current
        {
            get { return current; }
            set
            {
                // Setting the same value again does nothing, so no redraw is raised.
                if (value != current)
                {
                    current = value;
                    OnPropertyChanged("Current");
                    Refresh();
                }
            }
        }

        /// <summary>
        /// Always raises the change and redraws, even if Current was already 0.
        /// </summary>
        public void Reset()
        {
            current = 0.0;
            OnPropertyChanged("Current");
            Refresh();
        }

        public void Refresh()
        {
            if (AlignmentBarDataChanged != null)
            {
                // On a worker thread, Dispatcher.CurrentDispatcher returns that thread's own
                // dispatcher, so the comparison fails and the event is marshalled to the UI
                // thread. Invoke blocks the caller until the handler has run.
                if (System.Windows.Threading.Dispatcher.CurrentDispatcher == System.Windows.Application.Current.Dispatcher)
                {
                    AlignmentBarDataChanged(this, EventArgs.Empty);
                } else
                {
                    System.Windows.Application.Current.Dispatcher.Invoke(() =>
                    {
                        AlignmentBarDataChanged(this, EventArgs.Empty);
                    });
                }
            }
        }
    }

    /// <summary>
    /// The bar scale only grows as the focus value rises, until a canvas click rescales it to the
    /// current value.
    /// </summary>
    public class ApoTomeFocusBarViewModel : ViewModelBase
    {
        double range;
        double current;
        double maximum;

        public ApoTomeFocusBarViewModel() 
        {
            range = -1.0;
            current = -1.0;
            maximum = -1.0;
        }

        public event EventHandler FocusBarDataChanged;

        public double Range
        {
            get { return range; }
            private set { range = value; OnPropertyChanged("Range"); }
        }

        public double Maximum
        {
            get { return maximum; }
            private set { maximum = value; OnPropertyChanged("Maximum"); }
        }

        public double Current
        {
            get { return current; }
            set
            {
                // Values at or below zero are ignored, which keeps -1 free to act as the unset
                // marker.
                if (value > 0.0 && value != current)
                {
                    current = value;
                    if (maximum <= 0.0 || current > maximum)
                        Maximum = current;
                    // Example: from the unset state, setting 5 gives Maximum 5 and Range 10.
                    // Setting 8 raises Maximum to 8, but Range stays 10. Setting 12 gives Maximum
                    // 12, which exceeds 10, so Range becomes 24.
                    if (range < 0.0)
                        Range = 2.0 * maximum;

                    if (maximum > range)
                        Range = 2.0 * maximum;

                    OnPropertyChanged("Current");
                    Refresh();
                }
            }
        }

        /// <summary>
        /// Rescales the bar to the present value. Example: with current 3, Maximum 12 and Range 24,
        /// a click gives Maximum 3 and Range 6. This does nothing until all three values are
        /// positive.
        /// </summary>
        public void CanvasClicked()
        {
            if (range <= 0.0 || maximum <= 0.0 || current <= 0.0)
                return;

            Maximum = current;
            Range = 2.0 * maximum;
            
            Refresh();
        }

        public void Reset()
        {
            Range = -1.0;
            Maximum = -1.0;
            // Writes the field directly because the Current setter rejects non-positive values and
            // could not restore -1.
            current = -1.0;
            OnPropertyChanged("Current");
            Refresh();
        }

        public void Refresh()
        {
            if (FocusBarDataChanged != null)
            {
                if (System.Windows.Threading.Dispatcher.CurrentDispatcher == System.Windows.Application.Current.Dispatcher)
                {
                    FocusBarDataChanged(this, EventArgs.Empty);
                }
                else
                {
                    System.Windows.Application.Current.Dispatcher.Invoke(() =>
                    {
                        FocusBarDataChanged(this, EventArgs.Empty);
                    });
                }
            }
        }
    }
}
