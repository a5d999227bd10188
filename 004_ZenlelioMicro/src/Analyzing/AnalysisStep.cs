/*
 * Describes one named analysis step with two flags, whether it must execute and whether it is
 * interactive, and counts how often those flags change. The flag setters keep the rule that an
 * interactive step also executes, and they count and announce each change they make. Loading from
 * XML fills the fields directly, and any child element it does not handle is kept in a private
 * store and written back on save.
 */
using System;
using System.ComponentModel;
using System.Linq;
using Zenlelio.Micro.Analyzing.Parameters;

namespace Zenlelio.Micro.Analyzing
{
    /// <summary>
    /// Describes Analysis instruction. All objects are serializable into XML.
    /// </summary>
    public class AnalysisStep : IXPersistable, INotifyPropertyChanged, ICloneable
    {
        /// <summary>
        /// The modification count.
        /// </summary>
        private int modificationCount;
        /// <summary>
        /// The must execute.
        /// </summary>
        private bool mustExecute;
        /// <summary>
        /// The is interactive.
        /// </summary>
        private bool isInteractive;

        /// <summary>
        /// Each step has its own store for the XML children it does not handle.
        /// </summary>
        private IXStorage storage = new XStorage("tmp");
        #region Constructors

        /// <summary>
        /// Both flags are false and Name is null.
        /// </summary>
        public AnalysisStep()
        {
        }

        public AnalysisStep(string name)
        {
            // The fields are set directly, so construction counts no change and raises no event;
            // both flags start true.
            this.Name = name;
            this.mustExecute = true;
            this.isInteractive = true;
        }

        public AnalysisStep(string name, bool mustExecute, bool isInteractive)
        {
            // The fields are stored as given, so no change is counted and no event is raised.
            this.Name = name;
            this.mustExecute = mustExecute;
            this.isInteractive = isInteractive;
        }
        #endregion




        #region Public properties

        /// <summary>
        /// Gets the modification sum from all items.
        /// </summary>
        /// <value>
        /// The modification count.
        /// </value>
        public int ModificationCount
        {
            get
            {
                // Only flag changes made through the setters add to this; Name is a plain
                // property, so changing it is not counted.
                return this.modificationCount;
            }
        }
        #endregion

        #region Private methods


        /// <summary>
        /// Touches the specified element (the instance) and updates its modification count.
        /// </summary>
        private void Touch()
        {
            this.modificationCount++;
        }
        #endregion

        #region INotification implementation

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string name)
        {
            if (this.PropertyChanged != null)
                this.PropertyChanged(this, new PropertyChangedEventArgs(name));
        }

        #endregion

        #region IAnalysisInstruction Members

        /// <summary>
        /// Gets or sets the name of the instruction.
        /// </summary>
        /// <value>
        /// The name.
        /// </value>
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether instruction must execute.
        /// </summary>
        /// <value>
        ///   <c>true</c> if instruction must executable; otherwise, <c>false</c>.
        /// </value>
        public bool MustExecute
        {
            get
            {
                return this.mustExecute;
            }
            set
            {
                // Example: setting true on a step with (false, false) counts one change and raises
                // one event.
                if (this.mustExecute != value)
                {
                    this.mustExecute = value;
                    this.Touch();
                    this.OnPropertyChanged("MustExecute");
                }
                // Turning execution off also turns interactivity off, which counts a second
                // change.
                if (!this.MustExecute && this.IsInteractive)
                    this.IsInteractive = false;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether instruction is interactive.
        /// </summary>
        /// <value>
        ///   <c>true</c> if instruction is interactive; otherwise, <c>false</c>.
        /// </value>
        public bool IsInteractive
        {
            get
            {
                return this.isInteractive;
            }
            set
            {
                if (this.isInteractive != value)
                {
                    this.isInteractive = value;
                    this.Touch();
                    this.OnPropertyChanged("IsInteractive");
                }
                // Turning interactivity on forces execution on. Example: from (false, false),
                // setting IsInteractive true gives (true, true) with two changes counted.
                if (this.isInteractive && this.MustExecute == false)
                    this.MustExecute = true;
            }
        }

        #endregion

        #region Copy, Clone etc.


        public void Copy(AnalysisStep src)
        {
            // The flags are copied field by field without the pairing, so the copy matches the
            // source; each change is counted and announced like any other change.
            this.Name = src.Name;
            if (this.mustExecute != src.mustExecute) { this.mustExecute = src.mustExecute; this.Touch(); this.OnPropertyChanged("MustExecute"); }
            if (this.isInteractive != src.isInteractive) { this.isInteractive = src.isInteractive; this.Touch(); this.OnPropertyChanged("IsInteractive"); }
        }

        public virtual object Clone()
        {
            // A new empty step is filled through Copy.
            AnalysisStep item = new AnalysisStep();
            item.Copy(this);
            foreach (IXStorage xel in this.storage.GetElements())
                item.storage.SetElement(xel);
            return item;
        }

        #endregion

        #region IXPersistable Members

        void IXPersistable.LoadFromXml(IXStorage st)
        {
            // A missing Name attribute gives an empty string.
            this.Name = st.GetAttributeValue("Name", string.Empty);
            // These are the defaults when a flag element is absent; the fields are set directly,
            // so loading counts nothing and skips the pairing.
            this.mustExecute = true;
            this.isInteractive = true;
            foreach (IXStorage xel in st.GetElements())
            {
                switch (xel.Name)
                {
                    case "MustExecute":
                        this.mustExecute = xel.GetValue<bool>(true);
                        break;
                    case "IsInteractive":
                        this.isInteractive = xel.GetValue<bool>(true);
                        break;
                    default:
                        // Any other child is kept so that SaveToXml can write it back.
                        this.storage.SetElement(xel);
                        break;
                }
            }
        }

        void IXPersistable.SaveToXml(IXStorage st)
        {
            // Name is written as an attribute and the flags as child elements, followed by the
            // stored extra elements.
            st.SetAttributeValue("Name", this.Name);
            st.SetElementValue("MustExecute", this.mustExecute);
            st.SetElementValue("IsInteractive", this.isInteractive);
            foreach (IXStorage xel in this.storage.GetElements())
                st.SetElement(xel);

        }

        #endregion
    }
}
