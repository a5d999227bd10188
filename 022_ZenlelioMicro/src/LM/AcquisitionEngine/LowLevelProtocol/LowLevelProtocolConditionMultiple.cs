/*
 * Composes several conditions under one logical operator and saves them as a nested XML tree.
 * Saving writes the operator as an attribute, then adds one child element per condition and lets
 * that condition fill it through its own SaveToXml. Loading reads the operator back, then rebuilds
 * every child element: it takes the child's Type attribute as a class name in this namespace,
 * creates the class by reflection and lets the new object load its own data, so conditions can
 * nest to any depth.
 */
using System;
using System.Collections.Generic;
using Zenlelio.Micro.Utilities;

namespace Zenlelio.Micro.LM.AcquisitionEngine.LowLevelProtocol
{
    public class LowLevelProtocolConditionMultiple : LowLevelProtocolConditionBase
    {
        /// <summary>
        /// In C# a field initializer runs before the base constructor, so this list already exists
        /// during construction, and Conditions always hands out this same live list.
        /// </summary>
        private List<LowLevelProtocolConditionBase> conditions = new List<LowLevelProtocolConditionBase>();

        public LowLevelProtocolConditionMultiple()
            : base()
        {
        }

        public LowLevelProtocolConditionBase.LogicalOperators LogicalOperator { get; set; }
        public List<LowLevelProtocolConditionBase> Conditions
        {
            get
            {
                return this.conditions;
            }
        }

        /// <summary>
        /// After a reset the condition is an AND over no conditions.
        /// </summary>
        public override void Reset()
        {
            base.Reset();
            LogicalOperator = LogicalOperators.LogicalAND;
            Conditions.Clear();
        }

        public override string GetSerializeName()
        {
            return "LowLevelProtocolConditionMultiple";
        }

        protected override void LoadFromXmlCore(IXStorage st)
        {
            // load parent data
            base.LoadFromXmlCore(st);

            LogicalOperator = PropertyConverter.GetEnumFromString<LogicalOperators>(st.GetAttributeValue("LogicalOperator", LogicalOperators.LogicalAND.ToString()), LogicalOperators.LogicalAND);

            // Loaded children are appended to whatever Conditions already holds; the list is not
            // cleared first.
            foreach (IXStorage conditionXml in st.GetElements(null))
            {
                LowLevelProtocolConditionBase condition = null;
                string typename = conditionXml.GetAttributeValue("Type", string.Empty);
                // With a null assembly name, Activator.CreateInstance searches the executing
                // assembly, so each condition class must live in this assembly and namespace and
                // have a public parameterless constructor.
                var serializableObject = Activator.CreateInstance(null, this.GetType().Namespace + "." + typename);
                if (serializableObject != null)
                {
                    condition = serializableObject.Unwrap() as LowLevelProtocolConditionBase;
                    conditionXml.LoadElementData(condition);
                    Conditions.Add(condition);
                }
            }
        }

        protected override void SaveToXmlCore(IXStorage st)
        {
            // save parent data
            base.SaveToXmlCore(st);

            st.SetAttributeValue("LogicalOperator", PropertyConverter.GetInvariantStringFromEnum<LogicalOperators>(LogicalOperator));

            foreach (LowLevelProtocolConditionBase condition in Conditions)
            {
                IXStorage conditionXml = st.AddElement(condition.GetType().Name);
                condition.SaveToXml(conditionXml);
            }
        }
    }
}
