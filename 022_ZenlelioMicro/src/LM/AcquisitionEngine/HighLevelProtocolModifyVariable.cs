/*
 * Represents a step that sets a named variable to a number or adds the number to it. The operator,
 * key and value are fixed when the step is built and can only be read after that. Saving clears
 * child nodes, runs the base save and then adds the three values as attributes.
 */
using Zenlelio.Micro.AcquisitionEngine;
using Zenlelio.Micro.Utilities;

namespace Zenlelio.Micro.LM.AcquisitionEngine
{
    public class HighLevelProtocolModifyVariable : HighLevelProtocolBase
    {
        public const string Name = "ModifyVariable";
        
        public HighLevelProtocolModifyVariable(ExperimentContext context, OperatorType operatorType, string key, double value)
            : base(context) 
        {
            Operator = operatorType;
            Key = key;
            Value = value;
        }


        public OperatorType Operator
        {
            get; private set;
        }


        public string Key
        {
            get; private set;
        }


        public double Value
        {
            get; private set;
        }


        public override string GetName()
        {
            return Name;
        }


        public enum OperatorType
        {
            Set = 0,
            Add = 1
        }

        public override string ToString()
        {
            return "HighLevelProtocolModifyVariable";
        }


        /// <summary>
        /// save the object into an xml storage
        /// </summary>
        /// <param name="st"></param>
        protected override void SaveToXmlCore(Micro.IXStorage st)
        {
            st.RemoveNodes();

            // The base save runs after the child nodes are cleared, so whatever it writes comes
            // before the attributes added here.
            base.SaveToXmlCore(st);

            // The operator is stored by its enum name, so the value 1 is stored as Add.
            st.SetAttributeValue("Operator", Operator.ToString());
            st.SetAttributeValue("Key", Key);
            st.SetAttributeValue("Value", PropertyConverter.GetInvariantStringFromDouble(Value));
        }
    }
}
