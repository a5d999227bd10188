/*
 * A step that waits for a digital input port, named by the inherited IO command, to reach a level,
 * with a timeout and a TimeOutErrorCode.
 */
using Zenlelio.Micro.Utilities;

namespace Zenlelio.Micro.LM.AcquisitionEngine.LowLevelProtocol
{
    public class LowLevelProtocolWaitDInCommand : LowLevelProtocolIOCommand
    {
        /// <summary>
        /// The chain sets a wait for true with an infinite timeout and the default error code.
        /// </summary>
        public LowLevelProtocolWaitDInCommand()
                : this(string.Empty, "", "")
        {
        }

        public LowLevelProtocolWaitDInCommand(string owner = "", string name = "", string portKey = "", bool newValue = true, double newTimeOut = double.PositiveInfinity, long newTimeOutErrorCode = 2147500037)
            : base(owner, name, portKey)
        {
            Value = newValue;
            TimeOutInMs = newTimeOut;
            TimeOutErrorCode = newTimeOutErrorCode;     
        }

        public bool Value { get; set; }
        public long TimeOutErrorCode { get; set; }
        public double TimeOutInMs { get; set; }

        protected override void SaveToXmlCore(IXStorage st)
        {
            base.SaveToXmlCore(st);

            // attributes
            st.SetAttributeValue("Value", Value);
            // An infinite timeout is written as the text INFINITE; IsInfinity is also true for
            // negative infinity, which therefore loads back as positive infinity.
            st.SetAttributeValue("TimeOutMS", double.IsInfinity(TimeOutInMs)?"INFINITE":PropertyConverter.GetInvariantStringFromDouble(TimeOutInMs));
            st.SetAttributeValue("TimeOutErrorCode", TimeOutErrorCode);
        }

        protected override void LoadFromXmlCore(IXStorage st)
        {
            base.LoadFromXmlCore(st);

            // A missing Value loads as false, unlike the constructor default of true.
            Value = st.GetAttributeValue("Value", false);
            string tmpS = st.GetAttributeValue("TimeOutMS", "0");
            // INFINITE is matched case-sensitively. Any other text goes to the parser with 5000.0
            // passed as the fallback, and a missing attribute becomes "0", which gives a zero
            // timeout.
            TimeOutInMs = 0 == string.Compare(tmpS, "INFINITE") ? double.PositiveInfinity : PropertyConverter.GetDoubleFromInvariantString(tmpS, 5000.0);
            TimeOutErrorCode = st.GetAttributeValue("TimeOutErrorCode", TimeOutErrorCode);
        }
    }
}
