/*
 * Base of every setup of an acquisition block (dimension setups such as z-stack, time series or
 * tiles, helper setups such as focus or bleaching, and the track and channel setups). A setup can
 * be switched on and off, routes the changes of its properties to its owners, loads and saves its
 * data as XML through LoadFromXmlCore and SaveToXmlCore, copies itself (Clone, with SetClone for
 * the common data) and validates itself against the experiment it belongs to.
 */
using System;
using Zenlelio.Micro.Utilities;

namespace Zenlelio.Micro.Acquisition
{
    public abstract class SetupBase : BindableObject, IXPersistable, ICloneable
    {
        /// <summary>
        /// The user state of the IsActivated change raised with raiseEventWithSpecialUserState.
        /// </summary>
        public const string ActivationUserState = "SetupActivation";

        private bool isActivated;

        public bool IsActivated
        {
            get { return this.isActivated; }
            set { this.SetIsActivatedInternal(value, false); }
        }

        /// <summary>
        /// A copy of this setup. The default copies the setup through its XML; setups with data
        /// that is not stored override it.
        /// </summary>
        public virtual object Clone()
        {
            SetupBase clone = (SetupBase)Activator.CreateInstance(this.GetType());
            XStorage st = new XStorage(AcquisitionBlockHelper.GetNameFromSetup(this));
            this.SaveToXml(st);
            clone.LoadFromXml(st);
            return clone;
        }

        /// <summary>
        /// Validates the setup within the given experiment and block; valid unless a setup says
        /// otherwise.
        /// </summary>
        public virtual ValidationResult Validate(HardwareExperiment parentExperiment, AcquisitionBlock acquisitionBlock)
        {
            return new ValidationResult();
        }

        public void LoadFromXml(IXStorage st)
        {
            this.LoadFromXmlCore(st);
        }

        public void SaveToXml(IXStorage st)
        {
            this.SaveToXmlCore(st);
        }

        public override string ToString()
        {
            return AcquisitionBlockHelper.GetNameFromSetup(this);
        }

        protected virtual void LoadFromXmlCore(IXStorage st)
        {
            this.SetIsActivatedInternal(st.GetAttributeValue("IsActivated", this.isActivated), false);
        }

        protected virtual void SaveToXmlCore(IXStorage st)
        {
            st.SetAttributeValue("IsActivated", this.isActivated);
        }

        /// <summary>
        /// Sets the activation and raises the change; with raiseEventWithSpecialUserState the
        /// change carries ActivationUserState, so listeners can tell it from other changes.
        /// </summary>
        protected virtual void SetIsActivatedInternal(bool newValue, bool raiseEventWithSpecialUserState)
        {
            if (this.isActivated == newValue)
            {
                return;
            }

            this.isActivated = newValue;
            this.OnRoutedPropertyChanged("IsActivated", this, raiseEventWithSpecialUserState ? ActivationUserState : null);
        }

        /// <summary>
        /// Copies the data that all setups share from source to clone (the activation, and for
        /// dimension setups copies of the sub setups).
        /// </summary>
        protected void SetClone(SetupBase clone, SetupBase source)
        {
            if ((clone == null) || (source == null))
            {
                return;
            }

            clone.SetIsActivatedInternal(source.IsActivated, false);
            source.CopyBaseDataTo(clone);
        }

        /// <summary>
        /// Copies further shared data of a setup kind in SetClone.
        /// </summary>
        protected virtual void CopyBaseDataTo(SetupBase clone)
        {
        }
    }
}
