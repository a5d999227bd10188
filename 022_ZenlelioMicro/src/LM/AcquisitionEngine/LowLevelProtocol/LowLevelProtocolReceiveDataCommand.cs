/*
 * A step that receives data from a named sender under a data key, with a timeout, saved as four
 * flat attributes.
 */
using Zenlelio.Micro.Utilities;

namespace Zenlelio.Micro.LM.AcquisitionEngine.LowLevelProtocol
{
    public class LowLevelProtocolReceiveDataCommand : LowLevelProtocolCommand
    {
        /// <summary>
        /// Gives a real parameterless constructor for reflection-based creation; a constructor with
        /// only optional parameters does not count as one.
        /// </summary>
        public LowLevelProtocolReceiveDataCommand()
                : this(string.Empty, "", "", "", "", 1000)
        {
        }

        /// <summary>
        /// Both the parameterless chain and the parameter defaults give a timeout of 1000.
        /// </summary>
        public LowLevelProtocolReceiveDataCommand(string owner = "", string name = "", string sender = "", string dataKey = "", string data = "", double timeOutMs = 1000)
            : base(owner, name)
        {
            Sender = sender;
            DataKey = dataKey;
            Data = data;
            TimeOutMs = timeOutMs;
        }

        #region Properties

        public string Sender { get; set; }

        public string DataKey { get; set; }
        public string Data { get; set; }

        public double TimeOutMs { get; set; }

        #endregion Properties

        protected override void SaveToXmlCore(IXStorage st)
        {
            base.SaveToXmlCore(st);

            // attributes
            st.SetAttributeValue("Sender", Sender);
            st.SetAttributeValue("DataKey", DataKey);
            st.SetAttributeValue("Data", Data);
            st.SetAttributeValue("TimeOutMs", TimeOutMs);
        }

        /// <summary>
        /// A missing TimeOutMs attribute loads as 0.0, not as the constructor's 1000, and missing
        /// strings load as empty instead of keeping earlier values.
        /// </summary>
        protected override void LoadFromXmlCore(IXStorage st)
        {
            base.LoadFromXmlCore(st);

            // load attributes
            Sender = st.GetAttributeValue("Sender", string.Empty);
            Data = st.GetAttributeValue("Data", string.Empty);
            DataKey = st.GetAttributeValue("DataKey", string.Empty);
            TimeOutMs = st.GetAttributeValue("TimeOutMs", 0.0);
        }
    }
}
