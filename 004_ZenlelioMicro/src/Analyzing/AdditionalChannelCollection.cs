/*
 * Describes extra image channels to analyse: each AdditionalChannel pairs a name with a channel
 * name, two execution flags and a lazily created AnalysisParameters set, and the collection keys
 * channels by Name. Setters count each real change and raise PropertyChanged, and the two flags
 * are kept paired so that, through the setters, an interactive channel also executes. Both types
 * save to and load from XML, and a channel keeps any child elements it does not handle in a
 * private store and writes them back on save. The collection adds its own count of inserts,
 * removals, replacements and clears to the sum of its channels' counts, and its Copy and Clone
 * build new channel instances.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using Zenlelio.Micro.Analyzing.Parameters;

namespace Zenlelio.Micro.Analyzing
{
    [DebuggerDisplay("AdditionalChannel: Name={Name}, ChannelName={ChannelName}")]
    public class AdditionalChannel : IXPersistable, INotifyPropertyChanged, ICloneable
    {
        #region Private members

        /// <summary>
        /// The modification counter. Monitor changes of all properties and its values.
        /// It is sum of all modification inside all members and it does not contain any information about
        /// added, removed or changed elements or their order.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private int modificationCount;

        /// <summary>
        /// Name of the Additional channel.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string name;
        /// <summary>
        // Name of the channel.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string channelName;
        /// <summary>
        /// A value indicating whether channel must be executed.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private bool mustExecute;
        /// <summary>
        /// A value indicating wheter channel exetuon is interactive.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private bool isInteractive;

        /// <summary>
        /// Created on first access through Parameters, so reading Parameters never yields null.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        AnalysisParameters parameters;

        /// <summary>
        /// Holds child elements read by LoadFromXml that it does not handle itself, so that
        /// SaveToXml can write them out again.
        /// </summary>
        private IXStorage storage = new XStorage("tmp");
        #endregion

        #region Constructors

        /// <summary>
        /// Leaves both flags false and the name fields null, and counts no change.
        /// </summary>
        public AdditionalChannel()
        {
        }

        /// <summary>
        /// Both flags start true.
        /// </summary>
        public AdditionalChannel(string name, string channelName)
            : this(name, channelName, true, true)
        {

        }

        /// <summary>
        /// Goes through the setters in this order, so the flag pairing applies. Example: (false,
        /// true) first sets MustExecute false, then IsInteractive true forces MustExecute back to
        /// true, leaving both true.
        /// </summary>
        public AdditionalChannel(string name, string channelName, bool mustExecute, bool isInteractive)
        {
            this.Name = name;
            this.ChannelName = channelName;
            this.MustExecute = mustExecute;
            this.IsInteractive = isInteractive;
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
                int nSum = this.Parameters.ModificationCount;
                return this.modificationCount + nSum;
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
            // Nothing is raised when there are no subscribers.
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
        public string Name
        {
            get
            {
                return this.name;
            }
            set
            {
                // Only a real change is counted and announced; assigning the same name does
                // nothing.
                if (this.name != value)
                {
                    this.name = value;
                    this.Touch();
                    this.OnPropertyChanged("Name");
                }
            }
        }

        /// <summary>
        /// Name of the channel.
        /// </summary>
        /// <value>
        /// The name of the channel.
        /// </value>
        public string ChannelName
        {
            get
            {
                return this.channelName;
            }
            set
            {
                if (this.channelName != value)
                {
                    this.channelName = value;
                    this.Touch();
                    this.OnPropertyChanged("ChannelName");
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether channel must be executed.
        /// </summary>
        /// <value>
        ///   <c>true</c> if channel must be executed; otherwise, <c>false</c>.
        /// </value>
        public bool MustExecute
        {
            get
            {
                return this.mustExecute;
            }
            set
            {
                // The change is counted and announced before the pairing rule below runs.
                if (this.mustExecute != value)
                {
                    this.mustExecute = value;
                    this.Touch();
                    this.OnPropertyChanged("MustExecute");
                }
                // Keeps the rule that an interactive channel must execute: turning execution off
                // also turns interactivity off, which counts and announces a second change. This
                // check runs even when the value did not change.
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
                // Mirror rule: turning interactivity on forces execution on.
                if (this.isInteractive && this.MustExecute == false)
                    this.MustExecute = true;
            }
        }

        /// <summary>
        /// Gets the analysis parameters.
        /// </summary>
        /// <value>
        /// The analysis parameters.
        /// </value>
        public AnalysisParameters Parameters
        {
            get
            {
                // Lazy creation, which lets Copy and SaveToXml use Parameters without a null
                // check.
                if (parameters == null)
                    this.parameters = new AnalysisParameters();
                return this.parameters;
            }
        }

        #endregion

        #region Copy, Clone etc.


        public void Copy(AdditionalChannel src)
        {
            // The flags are copied field by field without the pairing, so the copy matches the
            // source; each differing value is counted and announced like any other change.
            this.Name = src.Name;
            this.ChannelName = src.ChannelName;
            if (this.mustExecute != src.mustExecute) { this.mustExecute = src.mustExecute; this.Touch(); this.OnPropertyChanged("MustExecute"); }
            if (this.isInteractive != src.isInteractive) { this.isInteractive = src.isInteractive; this.Touch(); this.OnPropertyChanged("IsInteractive"); }
            // The source parameters are copied into this channel's own set, which is created on
            // demand.
            this.Parameters.Copy(src.Parameters);
        }

        public virtual object Clone()
        {
            // Starts from an empty channel and fills it through Copy.
            AdditionalChannel item = new AdditionalChannel();
            item.Copy(this);
            foreach (IXStorage xel in this.storage.GetElements())
                item.storage.SetElement(xel);
            return item;
        }

        #endregion

        #region IXPersistable Members

        void IXPersistable.LoadFromXml(IXStorage st)
        {
            // Name is an attribute and ChannelName a child element, and a missing one becomes an
            // empty string. Both go through the setters and so count as changes.
            this.Name = st.GetAttributeValue("Name", string.Empty);
            this.ChannelName = st.GetElementValue("ChannelName", string.Empty);
            // The flags are written straight to the fields, bypassing the setters, so no pairing,
            // counting or events happen; true is the value used when the XML has no flag element.
            this.mustExecute = true;
            this.isInteractive = true;
            st.LoadElementData("Parameters", this.Parameters);
            
            // Every child except the two flags, ChannelName and Parameters is passed to
            // the private store.
            foreach (IXStorage xel in st.GetElements())
            {
                switch( xel.Name)
                {
                    case "MustExecute":
                        this.mustExecute = xel.GetValue<bool>(true);
                        break;
                    case "IsInteractive":
                        this.isInteractive = xel.GetValue<bool>(true);
                        break;
                    case "ChannelName":
                    case "Parameters":
                        break;
                    default:
                        this.storage.SetElement(xel); 
                        break;
                }
            }
        }

        void IXPersistable.SaveToXml(IXStorage st)
        {            
            // Known values are written first, then the stored extra elements.
            st.SetAttributeValue("Name", this.Name);
            st.SetElementValue("ChannelName", this.ChannelName);
            st.SetElementValue("MustExecute", this.mustExecute);
            st.SetElementValue("IsInteractive", this.isInteractive);

            // An empty parameter set produces no Parameters element.
            if (this.Parameters.Count != 0)
                st.SaveAddElementData("Parameters", this.Parameters);
            foreach (IXStorage xel in this.storage.GetElements())
                st.SetElement(xel);
        }

        #endregion
    }

    /// <summary>
    /// Represents a collection of AdditionalChannel elements.
    /// </summary>
    public class AdditionalChannelCollection : ObservableKeyedCollection<string,AdditionalChannel>, IXPersistable, ICloneable
    {
        /// <summary>
        /// The modification count.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private int modificationCount;

        public AdditionalChannelCollection()
        {
        }

        #region IModification implementation

        /// <summary>
        /// Gets the modification counter.
        /// </summary>
        /// <value>
        /// The modification count.
        /// </value>
        public int ModificationCount
        {
            get 
            {
                // Returns the collection's own count of structural changes plus each channel's
                // count. Example: two inserts (count 2) and channels reporting 3 and 0 give 5.
                int nCount = this.modificationCount;
                foreach (var item in this)
                    nCount += item.ModificationCount;
                return nCount; 
            }
        }
        #endregion

        protected override string GetKeyForItem(AdditionalChannel item)
        {
            // Channels are keyed by Name, so string lookups use the channel name.
            return item.Name;
        }

        public void Copy(AdditionalChannelCollection src)
        {
            // Clears first, which itself counts as a change, then adds a clone of every source
            // channel so the two collections share no instances.
            this.Clear();
            foreach (AdditionalChannel item in src)
            {
                AdditionalChannel itemnew = item.Clone() as AdditionalChannel;
                this.Add(itemnew);
            }
        }

        public virtual object Clone()
        {
            AdditionalChannelCollection xlist = new AdditionalChannelCollection();
            xlist.Copy(this);
            return xlist;
        }    

        public void LoadFromXml( IXStorage st)
        {
            // Replaces the whole content; only child elements named AdditionalChannel are read, in
            // document order.
            this.Clear();
            IXStorage[] xels = st.GetElements("AdditionalChannel");
            for (int i = 0; i < xels.Length; i++)
            {
                AdditionalChannel item = new AdditionalChannel();
                item.LoadFromXml(xels[i]);
                this.Add(item);
            }
        }

        public void SaveToXml(IXStorage st)
        {
            st.RemoveNodes();   // Completely remove all children elements of the current XML element represented by st parameter.
            // Each channel is written under AdditionalChannel, the element name LoadFromXml reads
            // back.
            foreach (AdditionalChannel item in this)
            {
                st.SaveAddElementData("AdditionalChannel", item);
            }
        }

        protected override void InsertItem(int index, AdditionalChannel item)
        {
            // The counter is raised after the base change; removal, clear and replacement below
            // follow the same pattern.
            base.InsertItem(index, item);
            this.Touch();
        }

        protected override void RemoveItem(int index)
        {
            base.RemoveItem(index);
            this.Touch();
        }

        protected override void ClearItems()
        {
            base.ClearItems();
            this.Touch();
        }

        protected override void SetItem(int index, AdditionalChannel item)
        {
            base.SetItem(index, item);
            this.Touch();
        }

        /// <summary>
        /// Touches the specified element (the instance) and updates its modification count.
        /// </summary>
        private void Touch()
        {
            this.modificationCount++;
        }

    }
}
