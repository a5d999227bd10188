/*
 * Holds the state that the parser reads: named variables, the table of callable functions, and two
 * flags. CheckExpression turns image operations into type checks only, and AbsoluteValues chooses
 * the normalization used for image addition and subtraction. Variable names are stored and looked
 * up in upper case, and function names are matched by the longest key that the expression starts
 * with. Each match produces a new function object.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

namespace Zenlelio.Micro.Processing
{
    /// <summary>
    /// The current environment variables, function, etc for the table.
    /// </summary>
    public class ParserEnvironment
    {
        #region Constructors

        /// <summary>
        /// Every function key is upper case, and the SortedList keeps them in sorted order for
        /// GetAllFunctionNames.
        /// </summary>
        public ParserEnvironment()
        {
            CheckExpression = false;
            vars = new List<ParserVariable>();
            ParameterStack = new Stack<object>();
            funcList = new SortedList<string, Type>
            {
                {"MAX", typeof(MaxFunction)},
                {"SIN", typeof(SinFunction)},
                {"COS", typeof(CosFunction)},
                {"TAN", typeof(TanFunction)},
                {"ATAN", typeof(ATanFunction)},
                {"ACOS", typeof(ACosFunction)},
                {"ASIN", typeof(ASinFunction)},
                {"SQRT", typeof(SqrtFunction)},
                {"SQR", typeof(SqrFunction)},
                {"PI", typeof(PiFunction)},
                {"SINH", typeof(SinhFunction)},
                {"COSH", typeof(CoshFunction)},
                {"TANH", typeof(TanhFunction)},
                {"ROUND", typeof(RoundFunction)},
                {"LOG", typeof(LogFunction)},
                {"LOG10", typeof(Log10Function)},
                {"EXP", typeof(ExpFunction)},
                {"POW", typeof(PowFunction)},
                {"ABS", typeof(AbsFunction)},
                {"DEGREES", typeof(DegreesFunction)},
                {"RADIANS", typeof(RadiansFunction)},
                {"MUL", typeof(MultiplyFunction)},
                {"DIV", typeof(DivisionFunction)},
                {"NEG", typeof(NegationFunction)},
                {"INV", typeof(InversionFunction)}
            };
        }

        #endregion

        #region Properties

        /// <summary>
        /// Names in a list assigned here are not upper-cased, while GetVariableValue compares
        /// against upper-case text.
        /// </summary>
        public List<ParserVariable> Variables
        {
            get => vars;
            set => vars = value;
        }

        /// <summary>
        /// Contains a stack with several objects, that could be used by functions with temporary arguments.
        /// This stack is empty by default.
        /// </summary>
        public Stack<Object> ParameterStack { get; set; }

        public bool AbsoluteValues
        {
            get => this.absoluteValues;
            set => this.absoluteValues = value;
        }

        /// <summary>
        /// If set, all image operations are not called. Only the syntax is checked.
        /// </summary>
        public bool CheckExpression { get; set; }

        #endregion



        #region Variables

        private List<ParserVariable> vars;

        #endregion

        #region Fields

        /// <summary>
        /// List of all functions that could be called via an expression.
        /// </summary>
        private readonly SortedList<string, Type> funcList;
        /// <summary>
        /// Defaults to true, which selects ClipToType in ImageOperand addition and subtraction.
        /// </summary>
        private bool absoluteValues = true;

        #endregion

        #region Methods

        /// <summary>
        /// Simple method for adding a new variable.
        /// </summary>
        /// <param name="name">String for name of the variable.</param>
        /// <param name="value">The corresponding operand value.</param>
        public void AddVariable(String name, BaseOperand value)
        {
            // Spaces are removed and the name is upper-cased, so "Pixel Max Value" is stored as
            // "PIXELMAXVALUE". Duplicate names are appended rather than replaced.
            var pVar = new ParserVariable(name.Replace(" ", string.Empty).ToUpper(CultureInfo.InvariantCulture), value);
            vars.Add(pVar);
        }

        /// <summary>
        /// This method compares the expression against all defined functions.
        /// When match is called, the right class with the right parameters gets instanced and returned.
        /// It is a simple comparison, with no exact testing (Parameter, etc), so this will be done in the function instance itself.
        /// </summary>
        /// <param name="expression"></param>
        /// <returns></returns>
        public BaseFunction ExtractNextFunction(string expression)
        {
            Type matchType = null;
            var matchLength = 0;
            for (var i = 0; i < funcList.Count; i++)
            {
                var tmp = expression.ToUpperInvariant();
                var key = funcList.Keys[i].ToUpperInvariant();
                // Keeps the longest key that the text starts with. "SQRT(4)" matches both "SQR"
                // and "SQRT", and "SQRT" wins because of its length 4. "LOG10(x)" likewise gets
                // "LOG10" over "LOG".
                if (tmp.StartsWith(key) && key.Length > matchLength)
                {
                    matchType = funcList.Values[i];
                    matchLength = key.Length;
                }
            }

            if (matchType != null)
            {
                // A new instance is made for every match, so each call site gets its own
                // Parameters list.
                return Activator.CreateInstance(matchType) as BaseFunction;
            }
            return null;
        }

        /// <summary>
        /// Helper methods for the parser, to extract the value of the variable.
        /// </summary>
        /// <param name="varName">String containing the requested variable.</param>
        /// <returns>BaseOperand of the variable. Null, if variable name not found.</returns>
        public BaseOperand GetVariableValue(string varName)
        {
            // The query is upper-cased, so lookup ignores case. The first stored variable with
            // that name wins, and a missing name gives null.
            var i = vars.Find(o => o.Name == varName.ToUpperInvariant());
            if (i != null)
            {
                return i.Value;
            }
            return null;
        }

        /// <summary>
        /// Retuns a string array with all function names.
        /// </summary>
        /// <returns>String[]</returns>
        public String[] GetAllFunctionNames()
        {
            var retVal = new string[funcList.Count];

            for (var i = 0; i < funcList.Count; i++)
            {
                // Keys come out in the sorted order of the list.
                retVal[i] = funcList.Keys[i];
            }
            return retVal;
        }

        /// <summary>
        /// Method for getting the parameter count of a function.
        /// </summary>
        /// <param name="functionName">String containing the function name.</param>
        /// <returns>Number of parameters, defined in class.</returns>
        public int GetFunctionParameterCount(String functionName)
        {
            // The name must match a key exactly, with case respected. An unknown name gives an
            // index of -1, and reading Values at that index throws.
            var funcType = funcList.Values[funcList.IndexOfKey(functionName)];
            var atrib = (ExpressionCalculationFunctionAttribute)System.Attribute.GetCustomAttribute(funcType, typeof(ExpressionCalculationFunctionAttribute));

            if (atrib != null)
            {
                return atrib.ParameterCount;
            }
            
            // -2 is returned when the type has no ExpressionCalculationFunctionAttribute. -1 is
            // the attribute's value for a function that takes one or more parameters.
            return -2;
        }

        #endregion
    }
}
