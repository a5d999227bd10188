/*
 * Describes a protocol step that waits a given number of milliseconds on an identified timer. It
 * is stored as WaitTimeInMS and TimerId attributes after the base command's own attributes.
 */
namespace Zenlelio.Micro.LM.AcquisitionEngine.LowLevelProtocol
{
    public class LowLevelProtocolWaitTimerCommand : LowLevelProtocolCommand
    {
        /// <summary>
        /// Defaults to no owner, name or timer, and a zero wait.
        /// </summary>
        public LowLevelProtocolWaitTimerCommand()
            : this(string.Empty, string.Empty, string.Empty, 0d)
        { }

        public LowLevelProtocolWaitTimerCommand(string owner = "", string name = "", string timerId = "", double newWaitTimeInMs = 0d)
            : base(owner, name)
        {
            WaitTimeInMs = newWaitTimeInMs;
            TimerId = timerId;
        }

        public double WaitTimeInMs { get; set; }

        public string TimerId { get; set; }

        protected override void SaveToXmlCore(IXStorage st)
        {
            base.SaveToXmlCore(st);
            st.SetAttributeValue("WaitTimeInMS", WaitTimeInMs.ToString());
            st.SetAttributeValue("TimerId", TimerId);
        }

        protected override void LoadFromXmlCore(IXStorage st)
        {
            base.LoadFromXmlCore(st);
            // Missing attributes load as a zero wait and an empty timer id.
            WaitTimeInMs = st.GetAttributeValue("WaitTimeInMS", 0d);
            TimerId = st.GetAttributeValue("TimerId", string.Empty);
        }
    }
}
