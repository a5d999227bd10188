/*
 * A step that starts the timer named by TimerId, saved as one attribute.
 */
namespace Zenlelio.Micro.LM.AcquisitionEngine.LowLevelProtocol
{
    public class LowLevelProtocolStartTimerCommand : LowLevelProtocolCommand
    {
        public LowLevelProtocolStartTimerCommand()
                : this(string.Empty, "", "")
        {
        }

        /// <summary>
        /// The id is stored as given, and nothing here checks that a timer with that id exists.
        /// </summary>
        public LowLevelProtocolStartTimerCommand(string owner = "", string name = "", string timerId = "")
            : base(owner, name)
        {
            TimerId = timerId;
        }

        #region Properties

        public string TimerId { get; set; }

        #endregion Properties


        protected override void SaveToXmlCore(IXStorage st)
        {
            base.SaveToXmlCore(st);

            // attributes
            st.SetAttributeValue("TimerId", TimerId);
        }

        /// <summary>
        /// A missing TimerId attribute loads as an empty string.
        /// </summary>
        protected override void LoadFromXmlCore(IXStorage st)
        {
            base.LoadFromXmlCore(st);

            // load attributes
            TimerId = st.GetAttributeValue("TimerId", string.Empty);  
        }
    }
}
