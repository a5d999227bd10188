/*
 * Holds the settings for periodic focus stabilisation: whether it is enabled, its period in
 * seconds and whether it pauses while images are acquired. Each setter raises a routed property
 * change only when the value changes. Clone and LoadFromXmlCore both handle the base data first
 * and then assign through these setters, so a copied or loaded instance announces its values.
 */
using System;

namespace Zenlelio.Micro.Acquisition
{
    /// <summary>
    /// The setup for the definite focus.
    /// </summary>
    [CLSCompliant(false)]
    public sealed class DefiniteFocusSetup : SetupBase
    {
        #region Fields

        /// <summary>
        /// Period in seconds.
        /// </summary>
        private uint period = 10;

        /// <summary>
        /// Flag indicating if the definite focus should be paused during the acquisition.
        /// </summary>
        private bool isPausedDuringAcquisition = true;

        /// <summary>
        /// Flag indicating if the definite focus should be stabilized periodically.
        /// </summary>
        private bool isPeriodicStabilization;
        #endregion

        #region Public Methods

        /// <summary>
        /// Gets or sets a value indicating whether this setup is periodic.
        /// </summary>
        /// <value>
        /// <c>true</c> if this setup should be periodic, otherwise <c>false</c>.
        /// </value>
        public bool IsPeriodicStabilization
        {
            get { return this.isPeriodicStabilization; }
            set
            {
                if (this.isPeriodicStabilization != value)
                {
                    this.isPeriodicStabilization = value;
                    this.OnRoutedPropertyChanged("IsPeriodicStabilization", this);
                }
            }
        }

        /// <summary>
        /// The period in seconds.
        /// </summary>
        /// <value>
        /// The period in seconds.
        /// </value>
        public uint Period
        {
            get { return this.period; }
            set
            {
                // Change events fire only on a real change; the period is in seconds and defaults
                // to 10.
                if (this.period != value)
                {
                    this.period = value;
                    this.OnRoutedPropertyChanged("Period", this);
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is paused during the acquisition.
        /// </summary>
        /// <value>
        /// <c>true</c> if the definite focus should be paused during the acquisition; otherwise, <c>false</c>.
        /// </value>
        public bool IsPausedDuringAcquisition
        {
            get { return this.isPausedDuringAcquisition; }
            set
            {
                if (this.isPausedDuringAcquisition != value)
                {
                    this.isPausedDuringAcquisition = value;
                    this.OnRoutedPropertyChanged("IsPausedDuringAcquisition", this);
                }
            }
        }

        /// <summary>
        /// Clones the setup.
        /// </summary>
        /// <returns>
        /// Retruns a clone of this instance.
        /// </returns>
        public override object Clone()
        {
            DefiniteFocusSetup clone = new DefiniteFocusSetup();

            // Base data is copied with SetClone before the three values are set.
            this.SetClone(clone, this);
            clone.IsPeriodicStabilization = this.IsPeriodicStabilization;
            clone.Period = this.Period;
            clone.IsPausedDuringAcquisition = this.IsPausedDuringAcquisition;
            return clone;
        }

        #endregion

        #region Load/Save

        /// <summary>
        /// Allows to load the data of this IXPersistable object from an IXStorage object.
        /// </summary>
        /// <param name="st">The IXStorage object from which the data should be loaded.</param>
        protected override void LoadFromXmlCore(IXStorage st)
        {
            base.LoadFromXmlCore(st);
            // Missing elements fall back to the same defaults as the field initialisers: no
            // periodic stabilisation, 10 seconds, paused during acquisition.
            this.IsPeriodicStabilization = st.GetElementValue("IsPeriodicStabilization", false);
            // The period is read as a long with a default of 10 and narrowed to uint for the
            // property.
            this.Period = (uint) st.GetElementValue("Period", 10L);
            this.IsPausedDuringAcquisition = st.GetElementValue("IsPausedDuringAcquisition", true);
        }

        /// <summary>
        /// Allows to save the data of this IXPersistable object to an IXStorage object.
        /// </summary>
        /// <param name="st">An IXStorage object that gets assigned to the IXPersistable object.</param>
        protected override void SaveToXmlCore(IXStorage st)
        {
            base.SaveToXmlCore(st);
            st.SetElementValue("IsPeriodicStabilization", this.isPeriodicStabilization);
            // Period is written as its uint value, which the loader reads back as a long.
            st.SetElementValue("Period", this.period);
            st.SetElementValue("IsPausedDuringAcquisition", this.isPausedDuringAcquisition);
        }

        #endregion
    }
}
