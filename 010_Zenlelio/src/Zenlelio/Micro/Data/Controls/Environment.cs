/*
 * Keeps a parser's function table and variable list. The constructor fills a sorted name-to-type
 * table of built-in functions, and ExtractNextFunction matches the text before an expression's
 * first parenthesis against it and creates the matching type. AddVariable stores operands under
 * generated names, which GetVariableValue later looks up and returns as copies.
 */
using System;
using System.Collections.Generic;

namespace Zenlelio.Micro.Data.Controls
{
    public class Environment
    {
        /// <summary>
        /// Stores available built-in functions
        /// </summary>
        private SortedList<string, Type> funcList;

        /// <summary>
        /// Parser variables (unsorted)
        /// </summary>
        private List<ParserVariable> vars;

        private Stack<object> paramStack;

        public Stack<object> ParamStack
        {
            get { return paramStack; }
            set { paramStack = value; }
        }


        public List<ParserVariable> Vars
        {
            get { return vars; }
            set { vars = value; }
        }

        public Environment()
        {
            vars = new List<ParserVariable>();
            this.ParamStack = new Stack<Object>();

            // SortedList.Add throws on a duplicate key, so every name registered here must be
            // distinct; the keys stay sorted, which fixes the order GetAllFunctionNames returns.
            funcList = new SortedList<string, Type>();
            funcList.Add("MAX", typeof(MaxFunction));
            funcList.Add("SIN", typeof(SinFunction));
            funcList.Add("COS", typeof(CosFunction));
            funcList.Add("TAN", typeof(TanFunction));
            funcList.Add("ATAN", typeof(ATanFunction));
            funcList.Add("ACOS", typeof(ACosFunction));
            funcList.Add("ASIN", typeof(ASinFunction));
            funcList.Add("SQRT", typeof(SqrtFunction));
            funcList.Add("PI", typeof(PiFunction));
            funcList.Add("SINH", typeof(SinhFunction));
            funcList.Add("COSH", typeof(CoshFunction));
            funcList.Add("TANH", typeof(TanhFunction));
            funcList.Add("ROUND", typeof(RoundFunction));

            funcList.Add("LOG", typeof(LogFunction));
            funcList.Add("LOG10", typeof(Log10Function));

            // more precisely: e^x
            funcList.Add("EXP", typeof(ExpFunction));
            funcList.Add("POW", typeof(PowFunction));
            funcList.Add("ABS", typeof(AbsFunction));

            


            // degrees
            funcList.Add("DEGREES", typeof(DegreesFunction));
            // radians
            funcList.Add("RADIANS", typeof(RadiansFunction));
        }


        /// <summary>
        /// Add a variable
        /// </summary>
        public void AddVariable(string name, BaseOperand value)
        {
            ParserVariable variable = new ParserVariable(name, value);
            // The passed name ends up only in FullName: the constructor copies it into Name, which
            // is then replaced by F plus the current count, so the first variable is F0 and the
            // second F1, and lookups must use that generated name.
            variable.Name = "F" + vars.Count.ToString();
            vars.Add(variable);
        }

        /// <summary>
        /// Extract next built-in function name
        /// </summary>
        public BaseFunction ExtractNextFunction(string expression)
        {
            int iPos = expression.IndexOf("(");
            // Requiring iPos > 0 rejects text with no parenthesis and text that starts with one,
            // since neither has a name before it.
            if (iPos > 0)
            {
                // Both sides are upper-cased, so sin(x) gives SIN and creates a SinFunction, while
                // a space before the parenthesis keeps the prefix from matching.
                string sTemp = expression.Substring(0, iPos).ToUpper();
                for (int i = 0; i < funcList.Count; i++)
                {
                    if (sTemp.Equals(funcList.Keys[i].ToUpper()))
                    {
                        // Activator.CreateInstance needs a public parameterless constructor, and
                        // the as cast yields null if the registered type is not a BaseFunction.
                        return Activator.CreateInstance(funcList.Values[i])
                                    as BaseFunction;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Extract the operand that belong to the variable name passed in
        /// </summary>
        public BaseOperand GetVariableValue(string varName)
        {
            ParserVariable tempVar = vars.Find(
                delegate(ParserVariable o) { return o.Name == varName; });

            // A copy is returned so callers can change it without altering the stored variable;
            // null means no variable has that Name.
            return ((tempVar != null) ? tempVar.Value.CreateCopy() : null);
        }

        /// <summary>
        /// Return all the names of functions that available to this parser
        /// </summary>
        public string[] GetAllFunctionNames()
        {
            string[] temp = new string[funcList.Count];
            for (int i = 0; i < funcList.Count; i++)
            {
                temp[i] = funcList.Keys[i];
            }
            return temp;
        }
    }
}
