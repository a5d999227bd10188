/*
 * Represents a condition that compares a key with a string value using one of six operators. The
 * constructor without arguments gives an IsEqual test with an empty key and value. All three
 * values can only be read after construction, and saving writes them as attributes.
 */
using Zenlelio.Micro.AcquisitionEngine;
using Zenlelio.Micro.Utilities;

namespace Zenlelio.Micro.LM.AcquisitionEngine
{
    /// <summary>
    /// provides a comparsion operator
    /// </summary>
    public class HighLevelProtocolOperator : HighLevelProtocolCondition
    {
        public HighLevelProtocolOperator()
            : this(OperatorType.IsEqual, string.Empty, string.Empty)
        {
        }


        public HighLevelProtocolOperator(OperatorType conditionOperator, string key, string value)
        {
            this.Operator = conditionOperator;
            this.Key = key;
            this.Value = value;
        }


        public OperatorType Operator
        {
            get; private set;
        }


        public string Key
        {
            get; private set;
        }


        public string Value
        {
            get; private set;
        }


        public override string GetName()
        {
            return "Operator";
        }


        /// <summary>
        /// This class overrides SaveToXml itself, while the step classes override SaveToXmlCore.
        /// </summary>
        public override void SaveToXml(IXStorage st)
        {
            st.RemoveNodes();

            // The operator goes through the invariant enum converter, while the other steps write
            // their enums with ToString.
            st.SetAttributeValue("Operator", PropertyConverter.GetInvariantStringFromEnum<OperatorType>(Operator));
            st.SetAttributeValue("Key", Key);
            st.SetAttributeValue("Value", Value);
        }


        public enum OperatorType
        {
            IsEqual = 0,
            IsGreater = 1,
            IsGreaterEqual = 2,
            IsLess = 3,
            IsLessEqual = 4,
            IsMultiple = 5
        }
    }
}
