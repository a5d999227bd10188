/*
 * A single comparison of a named variable against a literal value, saved as three XML attributes
 * on top of the base condition's data.
 */
using Zenlelio.Micro.Utilities;

namespace Zenlelio.Micro.LM.AcquisitionEngine.LowLevelProtocol
{
    public class LowLevelProtocolConditionSimple : LowLevelProtocolConditionBase
    {
        /// <summary>
        /// Reflection-based creation, as in LowLevelProtocolConditionMultiple, needs a true
        /// parameterless constructor; a constructor whose parameters are all optional does not
        /// count as one.
        /// </summary>
        public LowLevelProtocolConditionSimple()
        : this(string.Empty, Comparators.EqualTo, "")
        {
        }
            
        public LowLevelProtocolConditionSimple(string variableName = "", Comparators comparator = Comparators.EqualTo, string value = "")
            : base()
        {
            // Reset also clears the base state, and the three assignments that follow then
            // overwrite the defaults it sets.
            Reset();

            VariableName = variableName;
            Comparator = comparator;
            Value = value;
        }

        #region Properties

        public Comparators Comparator { get; set; }

        public string VariableName { get; set; }

        public string Value { get; set; }

        #endregion Properties

        public override void Reset()
        {
            base.Reset();
            Comparator = Comparators.EqualTo;
            VariableName = string.Empty;
            Value = string.Empty;
        }

        public override string GetSerializeName()
        {
            return "LowLevelProtocolConditionSimple";
        }

        protected override void LoadFromXmlCore(IXStorage st)
        {
            // load parent data
            base.LoadFromXmlCore(st);

            // A missing Comparator attribute reads as EqualTo, and EqualTo is also passed as the
            // fallback for text that does not parse; VariableName and Value keep their current
            // values when absent.
            Comparator = PropertyConverter.GetEnumFromString<Comparators>(st.GetAttributeValue("Comparator", Comparators.EqualTo.ToString()), Comparators.EqualTo);
            VariableName = st.GetAttributeValue("VariableName", VariableName);
            Value = st.GetAttributeValue("Value", Value);
        }

        protected override void SaveToXmlCore(IXStorage st)
        {
            // save parent data
            base.SaveToXmlCore(st);

            st.SetAttributeValue("VariableName", VariableName);
            st.SetAttributeValue("Comparator", PropertyConverter.GetInvariantStringFromEnum<Comparators>(Comparator));
            st.SetAttributeValue("Value", Value);
        }
    }
}
