/*
 * Adds a 64-bit whole-number Value to the shared variable base, stored as a "Value" attribute
 * after the base writes "VariableId". ToStringEx shows it as "Id: Value".
 */
using Zenlelio.Micro;
using Zenlelio.Micro.Diagnostics;

namespace Zenlelio.Micro.LM.AcquisitionEngine.LowLevelProtocol
{
    #region LowLevelProtocolVariableInt64

    public class LowLevelProtocolVariableInt64 : LowLevelProtocolVariableBase
    {
        #region meta

        public LowLevelProtocolVariableInt64()
        {}

        /// <summary>
        /// Keeps its last value across Reset, which clears only the Id.
        /// </summary>
        public long Value { get; set; }

        #region Overrides of LowLevelProtocolVariableBase

        public override string ToStringEx()
        {
            return Id + ": " + Value;
        }

        #region Overrides of LowLevelProtocolVariableBase

        protected override void SaveToXmlCore(IXStorage st)
        {
            base.SaveToXmlCore(st);

            st.SetAttributeValue("Value", Value);
        }

        protected override void LoadFromXmlCore(IXStorage st)
        {
            base.LoadFromXmlCore(st);

            // long.MaxValue is the default for an absent attribute, so a variable whose real value
            // is long.MaxValue is logged as missing, although the value is still kept.
            Value = st.GetAttributeValue("Value", long.MaxValue);

            if(Value == long.MaxValue)
            {
                Log.Error("LoadFromXmlCore(): missing or invalid \"Value\" attribute found!");
            }
        }

        #endregion Overrides of LowLevelProtocolVariableBase

        #endregion Overrides of LowLevelProtocolVariableBase

        #endregion meta

        private static readonly ILog2 Log = Log4NetWrapper.GetLogger(typeof(LowLevelProtocolVariableInt64));
    }

    #endregion LowLevelProtocolVariableInt64
}
