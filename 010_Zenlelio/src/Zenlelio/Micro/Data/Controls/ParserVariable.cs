/*
 * Pairs a name with an operand value for the parser; setting FullName also overwrites Name, so
 * both start equal and Name can then be changed on its own, as Environment.AddVariable does.
 */
using System;

namespace Zenlelio.Micro.Data.Controls
{
    public class ParserVariable
    {
        #region Fields
        private string name;
        private string fullName;
        private BaseOperand value;
        private Type varType;
        #endregion

        #region Constructors
        public ParserVariable()
        {
            name = string.Empty;
            fullName = string.Empty;
            value = null;
        }

        public ParserVariable(string fullName, BaseOperand value)
        {
            this.FullName = fullName;
            this.Value = value;
        }
        #endregion

        #region Properties

        public string Name
        {
            get { return name; }
            set { name = value; }
        }

        public string FullName
        {
            get { return fullName; }
            set
            {
                fullName = value;
                this.Name = value;
            }
        }

        public BaseOperand Value
        {
            get { return value; }
            set { this.value = value; }
        }

        public Type VarType
        {
            get { return varType; }
            set { varType = value; }
        }

        #endregion


        public ParserVariable CreateCopy()
        {
            // The copy is built through the constructor, so its Name equals FullName and any
            // separately assigned Name is not carried over; the operand is copied too rather than
            // shared.
            return new ParserVariable(this.FullName, this.Value.CreateCopy());
        }
    }
}
