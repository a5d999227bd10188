/*
 * Holds one persisted, bindable flag that says whether a software autofocus may be enabled for a
 * hardware autofocus strategy. The setter notifies bindings and marks the object modified. Cloning
 * copies the flag, and the XML load and save round-trip it under a single element name.
 */
using System;

namespace Zenlelio.Micro.Acquisition
{
    /// <summary>
    /// Options hardware wise for a specific AF Strategy
    /// </summary>
    public sealed class HardwareAutofocusStrategyOptions : BindableObject, IXPersistable, ICloneable
    {
        #region Fields

        private bool isSupportedBySoftwareAutofocus;

        #endregion
        
        #region Properties

        /// <summary>
        /// Gets or sets the IsSupportedBySoftwareAutofocus property. That means, if true, the software autofocus could be enabled.
        /// </summary>
        public bool IsSupportedBySoftwareAutofocus
        {
            get
            {
                return this.isSupportedBySoftwareAutofocus;
            }

            set
            {
                // Skips notification and SetModified when the value is unchanged, so assigning the
                // current value again never marks the object modified.
                if (this.isSupportedBySoftwareAutofocus != value)
                {
                    this.isSupportedBySoftwareAutofocus = value;

                    this.OnPropertyChanged("IsSupportedBySoftwareAutofocus");

                    this.SetModified();
                }
            }
        }

        #endregion

        #region ICloneable Members

        public object Clone()
        {
            // Writes the backing field through an object initializer rather than the property. As
            // a result the new copy raises no PropertyChanged, and SetModified is not called on
            // it.
            return new HardwareAutofocusStrategyOptions { isSupportedBySoftwareAutofocus = this.isSupportedBySoftwareAutofocus };
        }

        #endregion

        #region IXPersistable Members        

        void IXPersistable.LoadFromXml(IXStorage st)
        {
            // Goes through the property, so loading a value that differs from the current one
            // raises PropertyChanged and marks the object modified. False is passed as the second
            // argument to GetElementValue.
            this.IsSupportedBySoftwareAutofocus = st.GetElementValue("IsSupportedBySoftwareAutofocus", false);
        }

        void IXPersistable.SaveToXml(IXStorage st)
        {
            // Must use the same element name as LoadFromXml; renaming one without the other stops
            // saved values from being read back.
            st.SetElementValue("IsSupportedBySoftwareAutofocus", this.isSupportedBySoftwareAutofocus);
        }

        #endregion
    }
}
