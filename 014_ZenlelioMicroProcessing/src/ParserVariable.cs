/*
 * Pairs an upper-case name with an operand value in the environment's variable list. CreateCopy
 * makes a variable with the same name and a copied value; for an ImageOperand this runs a copy job
 * unless the operand is check-only.
 */
using System;
using Zenlelio.Micro.Processing;

namespace Zenlelio.Micro.Processing
{
    /// <summary>
    /// Class for saving a variable value.
    /// </summary>
    public class ParserVariable
    {
        #region Constructors

        /// <summary>
        /// Default Constructor.
        /// </summary>
        public ParserVariable()
        {
            name = String.Empty;
            value = null;
        }

        /// <summary>
        /// Constructor for preseted values.
        /// </summary>
        /// <param name="name">Name of the variable.</param>
        /// <param name="value">BaseOperand object containing the value, or a pointer to the value.</param>
        public ParserVariable(String name, Processing.BaseOperand value)
        {
            Name = name;
            Value = value;
        }

        #endregion

        #region Properties

        public String Name
        {
            get => this.name;
            set => this.name = value;
        }

        public BaseOperand Value
        {
            get => this.value;
            set => this.value = value;
        }

        public Type VarType
        {
            get => this.varType;
            set => this.varType = value;
        }

        /// <summary>
        /// The Copy method clones the whole variable, deep cloning the value.
        /// </summary>
        /// <returns>This class, cloned.</returns>
        public ParserVariable CreateCopy()
        {
            // Value must be set; the copy is made through the operand's own CreateCopy.
            return new ParserVariable(Name, Value.CreateCopy());
        }
        #endregion

        #region Fields

        private string name;
        private BaseOperand value;
        private Type varType;

        #endregion
    }
}
