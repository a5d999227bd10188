/*
 * Describes a protocol step that waits for a named software event to be set or reset, or for a
 * timeout, and stores it as XML attributes. SaveToXmlCore writes these attributes after the base
 * ones, and LoadFromXmlCore reads them back, using a default for each one that is absent.
 */
using System;
using Zenlelio.Micro.Utilities;

namespace Zenlelio.Micro.LM.AcquisitionEngine.LowLevelProtocol
{
    public class LowLevelProtocolWaitSoftwareEventCommand : LowLevelProtocolCommand
    {
        /// <summary>
        /// Defaults to an unnamed event with no timeout. The chained constructor's remaining
        /// defaults make it wait for the set state and change the event state afterwards.
        /// </summary>
        public LowLevelProtocolWaitSoftwareEventCommand()
            : this(string.Empty, string.Empty, string.Empty, double.PositiveInfinity)
        { }

        public LowLevelProtocolWaitSoftwareEventCommand(string owner = "", string name = "", string softwareEventName = "", double timeOutInMs = double.PositiveInfinity, bool waitForSet = true, bool changeEventStateAfterExecution = true, long newTimeOutErrorCode = 2147500037L)
            : base(owner, name)
        {
            EventName = softwareEventName;
            WaitForSet = waitForSet;
            TimeOutInMs = timeOutInMs;
            ChangeEventStateAfterExecution = changeEventStateAfterExecution;
            TimeOutErrorCode = newTimeOutErrorCode;
        }

        public string EventName { get; set; }

        public bool WaitForSet { get; set; }

        public double TimeOutInMs { get; set; }

        public long TimeOutErrorCode
        {
            get;
            set;
        }

        public bool ChangeEventStateAfterExecution { get; set; }

        protected override void SaveToXmlCore(IXStorage st)
        {
            base.SaveToXmlCore(st);
            st.SetAttributeValue("EventName", EventName);
            st.SetAttributeValue("WaitForEventStatus", WaitForSet ? "Set" : "Reset");
            st.SetAttributeValue("ChangeManualEventStateAfterExecution", PropertyConverter.GetInvariantStringFromBoolean(ChangeEventStateAfterExecution));
            // Any infinity, including negative infinity, is written as the text INFINITE, so it
            // always loads back as positive infinity.
            st.SetAttributeValue("TimeOutMS", double.IsInfinity(TimeOutInMs) ? "INFINITE" : PropertyConverter.GetInvariantStringFromDouble(TimeOutInMs));
            st.SetAttributeValue("TimeOutErrorCode", TimeOutErrorCode);
        }

        protected override void LoadFromXmlCore(IXStorage st)
        {
            base.LoadFromXmlCore(st);
            EventName = st.GetAttributeValue("EventName", string.Empty);
            // Any stored status other than Set, compared ignoring case, loads as waiting for
            // reset.
            WaitForSet = string.Equals(st.GetAttributeValue("WaitForEventStatus", "Set"), "Set", StringComparison.OrdinalIgnoreCase);
            ChangeEventStateAfterExecution = st.GetAttributeValue("ChangeManualEventStateAfterExecution", true);
            // A missing timeout loads as 0 ms rather than infinite. The INFINITE match below is
            // case-sensitive, and 5000 ms is passed as the fallback for the conversion.
            string toi = st.GetAttributeValue("TimeOutMS", "0");
            TimeOutInMs = string.Compare(toi, "INFINITE") == 0 ? double.PositiveInfinity : PropertyConverter.GetDoubleFromInvariantString(toi, 5000d);
            // The current value, which is the constructor's default unless it was changed, is the
            // fallback when the attribute is absent.
            TimeOutErrorCode = st.GetAttributeValue("TimeOutErrorCode", TimeOutErrorCode);
        }
    }
}
