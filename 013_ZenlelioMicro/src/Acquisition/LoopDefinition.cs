/*
 * A loop of the experiment designer: the blocks StartIndex to EndIndex (1-based block positions)
 * run LoopCount times. IsValid is set by the designer (range inside the block list, no overlap with
 * another loop); only an activated and valid loop is run.
 */
using System.ComponentModel;

namespace Zenlelio.Micro.Acquisition
{
    /// <summary>
    /// Each setter raises PropertyChanged only when the value really differs;
    /// LoopDefinitionCollection forwards these events to its own listeners.
    /// </summary>
    public class LoopDefinition : INotifyPropertyChanged, IXPersistable
    {
        private bool isActivated;
        /// <summary>
        /// Starts false in both constructors and when the element is missing on load, so a loop
        /// counts as invalid until IsValid is set to true.
        /// </summary>
        private bool isValid;
        private int loopCount;
        private int startIndex;
        private int endIndex;

        /// <summary>
        /// A new loop is activated and covers block 1 alone, once: count 1, start 1, end 1.
        /// </summary>
        public LoopDefinition()
            : this(true, 1, 1, 1)
        {
        }

        public LoopDefinition(bool isActivated, int loopCount, int startIndex, int endIndex)
        {
            // Fields are assigned directly, so constructing a loop raises no PropertyChanged.
            this.isActivated = isActivated;
            this.loopCount = loopCount;
            this.startIndex = startIndex;
            this.endIndex = endIndex;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public bool IsActivated
        {
            get { return isActivated; }
            set { if (isActivated != value) { isActivated = value; OnPropertyChanged("IsActivated"); } }
        }

        public bool IsValid
        {
            get { return isValid; }
            set { if (isValid != value) { isValid = value; OnPropertyChanged("IsValid"); } }
        }

        public int LoopCount
        {
            get { return loopCount; }
            set { if (loopCount != value) { loopCount = value; OnPropertyChanged("LoopCount"); } }
        }

        public int StartIndex
        {
            get { return startIndex; }
            set { if (startIndex != value) { startIndex = value; OnPropertyChanged("StartIndex"); } }
        }

        public int EndIndex
        {
            get { return endIndex; }
            set { if (endIndex != value) { endIndex = value; OnPropertyChanged("EndIndex"); } }
        }

        public void LoadFromXml(IXStorage st)
        {
            // Missing elements get the same defaults as the parameterless constructor, with
            // IsValid false; the setters raise PropertyChanged for each value that differs from
            // the current one.
            IsActivated = st.GetElementValue("IsActivated", true);
            IsValid = st.GetElementValue("IsValid", false);
            LoopCount = st.GetElementValue("LoopCount", 1);
            StartIndex = st.GetElementValue("StartIndex", 1);
            EndIndex = st.GetElementValue("EndIndex", 1);
        }

        public void SaveToXml(IXStorage st)
        {
            // These element names must match the ones read by LoadFromXml, or the value falls back
            // to its default on the next load.
            st.SetElementValue("IsActivated", IsActivated);
            st.SetElementValue("IsValid", IsValid);
            st.SetElementValue("LoopCount", LoopCount);
            st.SetElementValue("StartIndex", StartIndex);
            st.SetElementValue("EndIndex", EndIndex);
        }

        private void OnPropertyChanged(string propertyName)
        {
            // The handler is copied to a local first, so an unsubscription between the null check
            // and the call cannot leave a null delegate to invoke.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
