/*
 * Holds an intensity profile array and a display Range for plotting it. Range is the running
 * maximum over every profile set since the last reset or canvas click, so the plot scale only
 * grows. A canvas click shrinks it to the peak of the current profile. Changes raise
 * PropertyChanged and a UI-thread ProfileDataChanged event.
 */
using System;
using System.Windows;
using Zenlelio.Micro.Devices.ApoTome;

namespace Zenlelio.Micro.Acquisition.Wizards
{
    public class ApoTomeProfileViewModel : ViewModelBase
    {
        double[] profile;
        double range;

        public ApoTomeProfileViewModel()
        {
            range = -1.0;
            profile = null;
        }

        public event EventHandler ProfileDataChanged;

        public double Range
        {
            get { return range; }
            private set
            {
                if (value != range)
                {
                    range = value;
                    OnPropertyChanged("Range");
                }
            }
        }

        public double[] Profile
        {
            get { return profile; }
            set
            {
                // A new profile counts as unchanged only when the old and new arrays are both
                // non-null, have the same length and are equal element by element. Any other case,
                // including null, is a change.
                bool changed = true;

                if (profile != null && value != null)
                {
                    int len = value.Length;
                    if (len == profile.Length)
                    {
                        bool allsame = true;
                        for (int i = 0; i < len; i++)
                            if (value[i] != profile[i])
                            {
                                allsame = false;
                                break;
                            }
                        changed = ! allsame;
                    }
                }

                if (changed)
                {
                    // Stores the caller's array reference, so later edits to that array go
                    // undetected by this comparison.
                    profile = value;
                    // Example: with Range 50, a profile peaking at 30 leaves Range at 50, and one
                    // peaking at 70 raises it to 70. A null or empty profile sets it to -1.
                    Range = UpdateRange(range);
                    OnPropertyChanged("Profile");
                    Refresh();
                }
            }
        }

        public void CanvasClicked()
        {
            Range = UpdateRange(-1.0);
            Refresh();
        }

        /// <summary>
        /// Clears only the Range. The profile array is kept, and Range is recomputed from it on the
        /// next change or click.
        /// </summary>
        public void Reset()
        {
            Range = -1.0;
            OnPropertyChanged("Profile");
            Refresh();
        }

        public void Refresh()
        {
            if (ProfileDataChanged != null)
            {
                if (System.Windows.Threading.Dispatcher.CurrentDispatcher == System.Windows.Application.Current.Dispatcher)
                {
                    ProfileDataChanged(this, EventArgs.Empty);
                }
                else
                {
                    System.Windows.Application.Current.Dispatcher.Invoke(() =>
                    {
                        ProfileDataChanged(this, EventArgs.Empty);
                    });
                }
            }
        }

        /// <summary>
        /// Returns the larger of currentrange and the profile's maximum. A negative currentrange
        /// means unset, so the scan starts from profile[0].
        /// </summary>
        private double UpdateRange(double currentrange)
        {
            if (profile == null || profile.Length < 1)
                return -1.0;

            double maxy = currentrange;
            int len = profile.Length;

            if (maxy < 0.0)
                maxy = profile[0];

            for (int i = 0; i < len; i++)
                if (profile[i] > maxy)
                    maxy = profile[i];

            return maxy;
        }
    }
}
