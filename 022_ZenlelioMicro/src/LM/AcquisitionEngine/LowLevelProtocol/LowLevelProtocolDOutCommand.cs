/*
 * A single digital-output step: the inherited IO command names the port, and this class adds the
 * boolean level to drive it to, saved as a Value attribute.
 */
using Zenlelio.Micro.Utilities;

namespace Zenlelio.Micro.LM.AcquisitionEngine.LowLevelProtocol
{
    public class LowLevelProtocolDOutCommand : LowLevelProtocolIOCommand
    {
        /// <summary>
        /// The chain passes no level argument, so a command built this way has Value false.
        /// </summary>
        public LowLevelProtocolDOutCommand()
            : this(string.Empty, "", "")
        {
        }

        public LowLevelProtocolDOutCommand(string owner = "", string name = "", string portKey = "", bool newValue = false)
                : base(owner, name, portKey)
        {
            Value = newValue;
        }

        public bool Value { get; set; }

        protected override void SaveToXmlCore(IXStorage st)
        {
            base.SaveToXmlCore(st);

            // attributes
            st.SetAttributeValue("Value", Value);
        }

        /// <summary>
        /// A missing Value attribute also loads as false and replaces any earlier value.
        /// </summary>
        protected override void LoadFromXmlCore(IXStorage st)
        {
            base.LoadFromXmlCore(st);

            // load attributes
            Value = st.GetAttributeValue("Value", false);
        }
    }
}
