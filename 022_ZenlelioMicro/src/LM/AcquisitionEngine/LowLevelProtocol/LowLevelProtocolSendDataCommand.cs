/*
 * A step that sends a data value under a data key to a named recipient, saved as three flat
 * attributes.
 */
using Zenlelio.Micro.Utilities;

namespace Zenlelio.Micro.LM.AcquisitionEngine.LowLevelProtocol
{
    public class LowLevelProtocolSendDataCommand : LowLevelProtocolCommand
    {
        /// <summary>
        /// Sequence loading creates commands by reflection, which needs a real parameterless
        /// constructor; one with only optional parameters does not qualify.
        /// </summary>
        public LowLevelProtocolSendDataCommand()
               : this(string.Empty, "", "", "", "")
        {
        }

        /// <summary>
        /// No argument is checked, so null values are stored as given.
        /// </summary>
        public LowLevelProtocolSendDataCommand(string owner = "", string name = "", string recipient = "", string dataKey = "", string data = "")
            : base(owner, name)
        {
            Recipient = recipient;
            DataKey = dataKey;
            Data = data;
        }

        #region Properties

        public string Recipient { get; set; }

        public string DataKey { get; set; }
        public string Data { get; set; }

        #endregion Properties

        protected override void SaveToXmlCore(IXStorage st)
        {
            base.SaveToXmlCore(st);

            // attributes
            st.SetAttributeValue("Recipient", Recipient);
            st.SetAttributeValue("DataKey", DataKey);
            st.SetAttributeValue("Data", Data);
        }

        /// <summary>
        /// Each missing attribute loads as an empty string and replaces any value set before the
        /// load.
        /// </summary>
        protected override void LoadFromXmlCore(IXStorage st)
        {
            base.LoadFromXmlCore(st);

            // load attributes
            Recipient = st.GetAttributeValue("Recipient", string.Empty);
            DataKey = st.GetAttributeValue("DataKey", string.Empty);
            Data = st.GetAttributeValue("Data", string.Empty);
        }
    }
}
