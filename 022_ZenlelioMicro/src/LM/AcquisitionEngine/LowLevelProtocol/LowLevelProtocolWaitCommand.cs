/*
 * A timed wait step that holds a wait time in milliseconds and a WaitRelative flag, saved as two
 * attributes through the PropertyConverter string helpers.
 */
using Zenlelio.Micro.Utilities;

namespace Zenlelio.Micro.LM.AcquisitionEngine.LowLevelProtocol
{
    public class LowLevelProtocolWaitCommand : LowLevelProtocolCommand
    {
        /// <summary>
        /// A command built this way is a relative wait of 0.
        /// </summary>
        public LowLevelProtocolWaitCommand()
            : this(string.Empty, "", true, 0)
        {
        }
        public LowLevelProtocolWaitCommand(string owner = "", string name = "", bool waitRelativeTime = true, double newWaitTimeInMs = 0)
            : base(owner, name)
        {
            WaitTimeInMs = newWaitTimeInMs;
            WaitRelative = waitRelativeTime;
        }
        public double WaitTimeInMs { get; set; }
        public bool WaitRelative { get; set; }

        /// <summary>
        /// Values are turned into text by PropertyConverter before writing, unlike the typed
        /// SetAttributeValue calls in the simpler commands.
        /// </summary>
        protected override void SaveToXmlCore(IXStorage st)
        {
            base.SaveToXmlCore(st);

            // attributes
            st.SetAttributeValue("WaitTimeInMs", PropertyConverter.GetInvariantStringFromDouble(WaitTimeInMs));
            st.SetAttributeValue("WaitRelative", PropertyConverter.GetInvariantStringFromBoolean(WaitRelative));
        }

        /// <summary>
        /// Missing attributes load as 0.0 and true, which match the constructor defaults, and they
        /// replace any earlier values.
        /// </summary>
        protected override void LoadFromXmlCore(IXStorage st)
        {
            base.LoadFromXmlCore(st);

            // load attributes
            WaitTimeInMs = st.GetAttributeValue("WaitTimeInMs", 0.0);
            WaitRelative = st.GetAttributeValue("WaitRelative", true);
        }
    }
}
