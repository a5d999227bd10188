/*
 * Joins conditions with And or Or to form a condition tree, and operands may themselves be boolean
 * operators. Only saving is overridden, so loading still throws from the base class.
 */
namespace Zenlelio.Micro.LM.AcquisitionEngine
{
    using System.Collections.Generic;
    using Zenlelio.Micro.Utilities;

    /// <summary>
    /// Boolean operators for condition trees
    /// </summary>
    public class HighLevelProtocolBooleanOperator : HighLevelProtocolCondition
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="HighLevelProtocolBooleanOperator"/> class.
        /// </summary>
        /// <param name="booleanOoperator">The boolean ooperator.</param>
        public HighLevelProtocolBooleanOperator(Operator booleanOoperator)
        {
            // Starts with an empty operand list, so SaveToXml can iterate without a null check.
            // The public setter can still replace the list, including with null.
            this.Operands = new List<HighLevelProtocolCondition>();
            this.BooleanOoperator = booleanOoperator;
        }

        /// <summary>
        /// Boolean operators
        /// </summary>
        public enum Operator
        {
            /// <summary>
            /// The and operator
            /// </summary>
            And = 0,

            /// <summary>
            /// The or operator
            /// </summary>
            Or = 1,
        }

        /// <summary>
        /// Gets or sets the operands.
        /// </summary>
        /// <value>The operands.</value>
        public List<HighLevelProtocolCondition> Operands { get; set; }

        /// <summary>
        /// Gets or sets the boolean ooperator.
        /// </summary>
        /// <value>The boolean ooperator.</value>
        public Operator BooleanOoperator { get; set; }

        /// <summary>
        /// Retrieve the name of the concrete <code>IAcquisitionModeActionCondition</code>
        /// </summary>
        /// <returns>Name of the condition</returns>
        public override string GetName()
        {
            return "BooleanOperator";
        }

        /// <summary>
        /// Write this object out as Xml
        /// </summary>
        /// <param name="st">The IXStorage instance.</param>
        public override void SaveToXml(IXStorage st)
        {
            st.RemoveNodes();

            // The operator goes on the element itself. Operands become child elements in list
            // order, each named by its own GetName, e.g. "BooleanOperator" for a nested operator.
            st.SetAttributeValue("Operator", PropertyConverter.GetInvariantStringFromEnum(this.BooleanOoperator));

            // write operands
            foreach (var operand in this.Operands)
            {
                st.SaveAddElementData(operand.GetName(), operand);
            }
        }
    }
}
