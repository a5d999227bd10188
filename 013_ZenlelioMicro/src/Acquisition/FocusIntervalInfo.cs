/*
 * Holds the interval settings for how often focusing runs: a start-with flag, a main interval and
 * a sub-interval, each with its own enabled flag. Setters raise property-change notifications and
 * mark the object modified. The sub-interval is kept between MinInterval and one below
 * MainInterval, and MaxSubInterval is recomputed whenever the main interval changes. The object
 * saves its backing fields to XML and loads them back through the setters, so loaded values are
 * clamped the same way as values from the UI.
 */
using System;
using System.Linq;

using Zenlelio.Micro;

namespace Zenlelio.Micro.Acquisition
{
    /// <summary>
    /// Dataclass for all three-state items ("IsChecked", "MainInterval" and "SubInterval").
    /// </summary>
    public sealed class FocusIntervalInfo : BindableObject, IXPersistable, ICloneable
    {
        #region Member variables

        private bool isStartWithEnabled = false;
        private bool isMainIntervalEnabled = false;
        private bool isSubIntervalEnabled = false;
        private int mainInterval = 1;
        private int subInterval = 1;
        /// <summary>
        /// minInterval and maxInterval have no setters, so every instance works within 1 to
        /// int.MaxValue.
        /// </summary>
        private int minInterval = 1;
        private int maxInterval = int.MaxValue;

        #endregion

        #region Private fields

        /// <summary>
        /// This value is derived from mainInterval and is not persisted. It is exposed only so
        /// bindings can limit the sub-interval input.
        /// </summary>
        private int maxSubInterval = int.MaxValue;

        #endregion

        #region Properties

        /// <summary>
        /// Enabled status of "StartWith"-Checkbox 
        /// </summary>
        public bool IsStartWithEnabled
        {
            get { return this.isStartWithEnabled; }
            set
            {
                if (this.isStartWithEnabled != value)
                {
                    this.isStartWithEnabled = value;

                    this.OnPropertyChanged("IsStartWithEnabled");
                    this.SetModified();
                }
            }
        }

        /// <summary>
        /// Enabled status of "MainInterval"-Checkbox 
        /// </summary>
        public bool IsMainIntervalEnabled
        {
            get { return this.isMainIntervalEnabled; }
            set
            {
                if (this.isMainIntervalEnabled != value)
                {
                    this.isMainIntervalEnabled = value;

                    this.OnPropertyChanged("IsMainIntervalEnabled");
                    this.SetModified();
                }
            }
        }

        /// <summary>
        /// Enabled status of "SubInterval"-Checkbox 
        /// </summary>
        public bool IsSubIntervalEnabled
        {
            get { return this.isSubIntervalEnabled; }
            set
            {
                if (this.isSubIntervalEnabled != value)
                {
                    this.isSubIntervalEnabled = value;

                    this.OnPropertyChanged("IsSubIntervalEnabled");
                    this.SetModified();
                }
            }
        }

        /// <summary>
        /// MainInterval 
        /// </summary>
        public int MainInterval
        {
            get { return this.mainInterval; }
            set
            {
                if (this.mainInterval != value)
                {
                    this.mainInterval = value;

                    // The value is clamped into MinInterval to MaxInterval before anything else
                    // reads it, because GetClippedSubInterval and the MaxSubInterval update below
                    // both use the new main interval.
                    if (this.mainInterval < MinInterval)
                    {
                        this.mainInterval = MinInterval;
                    }

                    if (this.mainInterval > MaxInterval)
                    {
                        this.mainInterval = MaxInterval;
                    }

                    // The sub-interval is re-clipped against the new main interval. Example: main
                    // 10 becomes 4 while sub is 6, so sub becomes 3 and MaxSubInterval becomes
                    // Math.Max(1, 3) = 3.
                    this.SubInterval = GetClippedSubInterval(this.SubInterval);
                    this.MaxSubInterval = Math.Max(1, this.mainInterval - 1);

                    this.OnPropertyChanged("MainInterval");
                    this.SetModified();
                }
            }
        }

        /// <summary>
        /// SubInterval 
        /// </summary>
        public int SubInterval
        {
            get { return this.subInterval; }
            set
            {
                if (this.subInterval != value)
                {
                    var oldSubInterval = this.subInterval;

                    // Because of clipping, the stored value can differ from the requested one.
                    // Notification and SetModified happen only when the stored value actually
                    // changed. For example, with main 4 and sub already 3, a request for 7 clips
                    // back to 3 and raises nothing.
                    this.subInterval = GetClippedSubInterval(value);

                    if (this.subInterval != oldSubInterval)
                    {
                        this.OnPropertyChanged("SubInterval");
                        this.SetModified();
                    }
                }
            }
        }

        /// <summary>
        /// MinInterval 
        /// </summary>
        public int MinInterval
        {
            get { return this.minInterval; }
        }

        /// <summary>
        /// MaxInterval 
        /// </summary>
        public int MaxInterval
        {
            get { return this.maxInterval; }
        }

        /// <summary>
        /// MaxSubInterval 
        /// </summary>
        public int MaxSubInterval
        {
            get { return this.maxSubInterval; }
            private set
            {
                if (this.maxSubInterval != value)
                {
                    this.maxSubInterval = value;

                    // Being derived, this raises a property change but does not call SetModified.
                    this.OnPropertyChanged("MaxSubInterval");
                }
            }
        }

        /// <summary>
        /// Checks ("StartWith" or "MainInterval") for Checked-Status
        /// </summary>
        public bool HasEnabledFocusAction
        {
            // The sub-interval flag is not counted, so with only IsSubIntervalEnabled set this
            // returns false.
            get { return this.IsStartWithEnabled || this.IsMainIntervalEnabled; }
        }

        #endregion

        #region Implementation of ICloneable

        public object Clone()
        {
            // The initializer writes the backing fields directly, so the copy raises no change
            // notifications, is not marked modified and skips clipping.
            return new FocusIntervalInfo()
                {
                    isStartWithEnabled = isStartWithEnabled,
                    isMainIntervalEnabled = isMainIntervalEnabled, 
                    isSubIntervalEnabled = isSubIntervalEnabled,
                    mainInterval = mainInterval,
                    subInterval = subInterval,
                    maxSubInterval = maxSubInterval
                };           
        }

        #endregion

        #region Implementation of IXPersistable

        void IXPersistable.LoadFromXml(IXStorage st)
        {
            // Loading goes through the public setters, so values are clamped and notifications and
            // SetModified fire. A missing element falls back to false or 1.
            IsStartWithEnabled = st.GetElementValue("IsStartWithEnabled", false);
            IsMainIntervalEnabled = st.GetElementValue("IsMainIntervalEnabled", false);
            IsSubIntervalEnabled = st.GetElementValue("IsSubIntervalEnabled", false);
            // MainInterval must be loaded before SubInterval so the sub-interval is clipped
            // against the loaded main interval and not the default of 1.
            MainInterval = st.GetElementValue("MainInterval", 1);
            SubInterval = st.GetElementValue("SubInterval", 1);
        }

        void IXPersistable.SaveToXml(IXStorage st)
        {
            // Saving writes the backing fields as they are, with no clamping or notification. The
            // values are boxed to object for the storage call.
            st.SetElementValue("IsStartWithEnabled", this.isStartWithEnabled);
            st.SetElementValue("IsMainIntervalEnabled", this.isMainIntervalEnabled);
            st.SetElementValue("IsSubIntervalEnabled", this.isSubIntervalEnabled);
            st.SetElementValue("MainInterval", this.mainInterval);
            st.SetElementValue("SubInterval", this.subInterval);
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Clip SubInterval using MainInterval and MinInterval
        /// </summary>
        /// <param name="newSubInterval">New value</param>
        /// <returns>Clipped sub interval</returns>
        private int GetClippedSubInterval(int newSubInterval)
        {
            // The minimum check comes first, so any request at or below MinInterval becomes
            // MinInterval. The upper bound is one below MainInterval, which keeps the sub-interval
            // shorter than the main interval. Example: with main 5, a request of 8 returns 4 and a
            // request of 0 returns 1.
            if (newSubInterval <= this.MinInterval)
            {
                return this.MinInterval;
            }
            else if (newSubInterval >= this.MainInterval)
            {
                return Math.Max(this.MinInterval, this.MainInterval - 1);
            }
            else
            {
                return newSubInterval;
            }
        }

        #endregion
    }
}
