/*
 * Describes a step that changes a named variable, either by adding to it or by setting it, using
 * an operand that is either a fixed number or the name of another variable. Clear sets the
 * defaults. Both constructors call it, and so does the start of every load, so an element absent
 * from the XML leaves its default instead of an earlier value. Each setting is written as its own
 * child element through DataContainerElement. The operator is stored as text, and the
 * operatorTypes table translates it in both directions.
 */
using System;
using System.Collections.Generic;
using Zenlelio.Micro.Utilities;

namespace Zenlelio.Micro.LM.AcquisitionEngine.LowLevelProtocol
{
    public class LowLevelProtocolModifyVariableCommand : LowLevelProtocolCommand
    {
        /// <summary>
        /// These are the only operators with a text form; an operator type missing here can neither
        /// be saved by name nor recognised on load.
        /// </summary>
        private static Dictionary<HighLevelProtocolModifyVariable.OperatorType, string> operatorTypes = new Dictionary<HighLevelProtocolModifyVariable.OperatorType, string>()
        {
            { HighLevelProtocolModifyVariable.OperatorType.Add, "Add" },
            { HighLevelProtocolModifyVariable.OperatorType.Set, "Set" },
        };
    
    
        public LowLevelProtocolModifyVariableCommand()
        {
            Clear();
        }

        /// <summary>
        /// OperandVariable is not a parameter, so a command built here starts with an empty
        /// OperandVariable and therefore a numeric operand.
        /// </summary>
        public LowLevelProtocolModifyVariableCommand(string owner,
                                                     string name = "",
                                                     string variable = "",
                                                     HighLevelProtocolModifyVariable.OperatorType operatorType = HighLevelProtocolModifyVariable.OperatorType.Add,
                                                     double operand = 0f)
            : base(owner, name)
        {
            Clear();

            VariableToModify = variable;
            OperatorType = operatorType;
            Operand = operand;
        }

        #region properties

        public string VariableToModify { get; set; }
        public HighLevelProtocolModifyVariable.OperatorType OperatorType { get; set; }
        public double Operand { get; set; }
        public string OperandVariable { get; set; }

        #endregion properties

        protected virtual void Clear()
        {
            VariableToModify = string.Empty;
            OperatorType = HighLevelProtocolModifyVariable.OperatorType.Add;
            Operand = 0;
            OperandVariable = string.Empty;
        }

        protected override void SaveToXmlCore(IXStorage st)
        {
            base.SaveToXmlCore(st);

            // Unlike the simpler commands, these settings go into child elements instead of
            // attributes, and the load below tells values apart by their deserialized type.
            IXStorage variableToModifyStorage = st.AddElement("VariableToModify");
            if (null != variableToModifyStorage)
            {
                Zenlelio.Micro.Components.RTServer.DataContainerElement.SerializeObject(variableToModifyStorage, VariableToModify);
            }

            // attributes
            variableToModifyStorage = st.AddElement("OperatorType");
            if (null != variableToModifyStorage)
            {
                Zenlelio.Micro.Components.RTServer.DataContainerElement.SerializeObject(variableToModifyStorage, ConvertOperatorTypeToString(OperatorType));
            }

            variableToModifyStorage = st.AddElement("Operand");
            if (null != variableToModifyStorage)
            {
                // A non-empty OperandVariable takes precedence and is written instead of the
                // number, so only one of the two reaches the XML; for example, OperandVariable
                // "Counter" with Operand 5 saves just the string "Counter".
                if (!string.IsNullOrEmpty(this.OperandVariable))
                {
                    Zenlelio.Micro.Components.RTServer.DataContainerElement.SerializeObject(variableToModifyStorage, OperandVariable);
                }
                else
                {
                    Zenlelio.Micro.Components.RTServer.DataContainerElement.SerializeObject(variableToModifyStorage, Operand);
                }
            }
        }

        protected override void LoadFromXmlCore(IXStorage st)
        {
            // Clear must run before reading, because each element below is optional and only
            // overwrites its default when it is present and of the expected type.
            Clear();

            base.LoadFromXmlCore(st);

            IXStorage variableToModifyStorage = st.GetElement("VariableToModify");
            object variableToModify;

            if (null != variableToModifyStorage &&
                Zenlelio.Micro.Components.RTServer.DataContainerElement.DeserializeObject(variableToModifyStorage, out variableToModify))
            {
                if (variableToModify is string)
                {
                    VariableToModify = variableToModify as string;
                }
            }


            variableToModifyStorage = st.GetElement("Operand");
            object operand;

            if (null != variableToModifyStorage &&
                Zenlelio.Micro.Components.RTServer.DataContainerElement.DeserializeObject(variableToModifyStorage, out operand))
            {
                // The stored type decides the meaning: a double restores Operand, while a string
                // restores OperandVariable and leaves Operand at the 0 set by Clear; any other
                // type is ignored.
                if (operand is double)
                {
                    Operand = (double)operand;
                }
                else if (operand is string)
                {
                    this.OperandVariable = operand as string;
                }
            }

            // attributes
            variableToModifyStorage = st.GetElement("OperatorType");
            object operatorTypeStr;

            if (null != variableToModifyStorage &&
                Zenlelio.Micro.Components.RTServer.DataContainerElement.DeserializeObject(variableToModifyStorage, out operatorTypeStr))
            {
                if (operatorTypeStr is string)
                {
                    OperatorType = ConvertStringToOperatorType(operatorTypeStr as string);
                }
            }
        }

        /// <summary>
        /// Searches operatorTypes line by line, ignoring case: "set" yields Set, while unknown text
        /// such as "Multiply", or null, yields Add.
        /// </summary>
        private static HighLevelProtocolModifyVariable.OperatorType ConvertStringToOperatorType(string operatorTypeKey)
        {
            var operatorType = HighLevelProtocolModifyVariable.OperatorType.Add;

            foreach (KeyValuePair<HighLevelProtocolModifyVariable.OperatorType, string> kvp in operatorTypes)
            {
                if (string.Equals(kvp.Value, operatorTypeKey, StringComparison.OrdinalIgnoreCase))
                {
                    operatorType = kvp.Key;
                    break;
                }
            }

            return operatorType;
        }


        /// <summary>
        /// Looks up the text for an operator; an operator with no entry in operatorTypes is
        /// reported through Log.Error.
        /// </summary>
        private string ConvertOperatorTypeToString(HighLevelProtocolModifyVariable.OperatorType operatorType)
        {
            string operatorTypeString = "Invalid";

            if (!operatorTypes.TryGetValue(operatorType, out operatorTypeString))
            {
                Log.Error("ConvertOperatorTypeToString(): unsupported OperatorType '" + operatorType + "'!");
            }

            return operatorTypeString;
        }
    }
}
