/*
 * Adds a floating-point Value to the shared variable base, stored as a "Value" attribute beside
 * the "VariableId" that the base class writes. ToStringEx shows it as "Id: Value".
 */
using Zenlelio.Micro;
using Zenlelio.Micro.Diagnostics;

namespace Zenlelio.Micro.LM.AcquisitionEngine.LowLevelProtocol
{
    #region LowLevelProtocolVariableDouble

    public class LowLevelProtocolVariableDouble : LowLevelProtocolVariableBase
    {
        #region meta

        public LowLevelProtocolVariableDouble()
        {}

        public double Value { get; set; }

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

            // Negative infinity stands for a missing attribute, so a stored negative infinity is
            // also logged as an error. The base Reset does not clear Value, so it is only replaced
            // when a load reaches this line.
            Value = st.GetAttributeValue("Value", double.NegativeInfinity);

            if(double.IsNegativeInfinity(Value))
            {
                Log.Error("LoadFromXmlCore(): missing or invalid \"Value\" attribute found!");
            }
        }

        #endregion Overrides of LowLevelProtocolVariableBase

        #endregion Overrides of LowLevelProtocolVariableBase

        #endregion meta

        private static readonly ILog2 Log = Log4NetWrapper.GetLogger(typeof(LowLevelProtocolVariableDouble));
    }

    #endregion LowLevelProtocolVariableDouble
}
