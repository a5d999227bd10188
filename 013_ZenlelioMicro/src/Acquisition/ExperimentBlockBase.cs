/*
 * Base of the blocks an experiment is made of (acquisition, delay, wait and execute blocks). A
 * block can be switched on and off, has a name and run-mode flags, routes its property changes to
 * the experiment, and loads and saves its data as XML through LoadFromXmlCore and SaveToXmlCore.
 */
using System;
using Zenlelio.Micro.Utilities;

namespace Zenlelio.Micro.Acquisition
{
    public abstract class ExperimentBlockBase : BindableObject, IXPersistable, ICloneable
    {
        private bool isActivated = true;
        private string name = string.Empty;
        private AcquisitionBlockRunMode runMode = AcquisitionBlockRunMode.None;

        /// <summary>
        /// The 0-based place of the block among its experiment's blocks; the experiment keeps it
        /// up to date as blocks are added, removed or moved.
        /// </summary>
        public int BlockId { get; internal set; }

        public bool IsActivated
        {
            get
            {
                return this.isActivated;
            }

            set
            {
                if (this.isActivated != value)
                {
                    this.isActivated = value;
                    this.OnRoutedPropertyChanged("IsActivated", this);
                }
            }
        }

        public string Name
        {
            get
            {
                return this.name;
            }

            set
            {
                if (this.name != value)
                {
                    this.name = value ?? string.Empty;
                    this.OnRoutedPropertyChanged("Name", this);
                }
            }
        }

        public AcquisitionBlockRunMode RunMode
        {
            get
            {
                return this.runMode;
            }

            set
            {
                if (this.runMode != value)
                {
                    this.runMode = value;
                    this.OnRoutedPropertyChanged("RunMode", this);
                }
            }
        }

        /// <summary>
        /// A copy of this block, made through its XML.
        /// </summary>
        public virtual object Clone()
        {
            ExperimentBlockBase clone = (ExperimentBlockBase)Activator.CreateInstance(this.GetType());
            XStorage st = new XStorage(AcquisitionBlockHelper.GetNameFromBlock(this));
            this.SaveToXml(st);
            clone.LoadFromXml(st);
            return clone;
        }

        /// <summary>
        /// Validates the block within the given experiment; valid unless a block says otherwise.
        /// </summary>
        public virtual ValidationResult Validate(HardwareExperiment parentExperiment)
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
            return string.IsNullOrEmpty(this.name) ? AcquisitionBlockHelper.GetNameFromBlock(this) : this.name;
        }

        protected virtual void LoadFromXmlCore(IXStorage st)
        {
            this.IsActivated = st.GetAttributeValue("IsActivated", true);
            this.Name = st.GetAttributeValue("Name", string.Empty);
            AcquisitionBlockRunMode mode;
            this.RunMode = Enum.TryParse(st.GetElementValue("RunMode", string.Empty), out mode) ? mode : AcquisitionBlockRunMode.None;
        }

        protected virtual void SaveToXmlCore(IXStorage st)
        {
            st.SetAttributeValue("IsActivated", this.isActivated);
            st.SetAttributeValue("Name", this.name);
            st.SetElementValue("RunMode", this.runMode.ToString());
        }
    }
}
