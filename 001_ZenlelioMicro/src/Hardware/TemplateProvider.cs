/*
 * Loads named templates from an XML file and renders them on request. LoadFromXml reads each
 * Template element's declared arguments and Content, cuts the content into expressions found
 * between a begin and an end delimiter character, parses each expression, and checks that every
 * name it uses is declared. Any problem is logged and sets a flag that makes Initialize and every
 * later GetTemplate fail. GetTemplate can remove XML elements whose TemplateCondition is not met,
 * evaluates each expression from caller values or declared defaults, and replaces the delimited
 * text with the results.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Zenlelio.Micro.Diagnostics;
using Zenlelio.Micro.Utilities;


namespace Zenlelio.Micro.Hardware
{
    /// <summary>
    /// Base of the declared arguments. Name is compared by exact, case-sensitive equality with the
    /// names used in expressions.
    /// </summary>
    internal abstract class TemplateArgument
    {
        protected TemplateArgument(string name)
        {
            this.Name = name;
        }
        internal string Name { get; private set; }
    }

    /// <summary>
    /// EvaluateExpressions uses DefaultValue when the caller supplies no value. A missing
    /// DefaultValue attribute gives an empty default.
    /// </summary>
    internal class OptionalArgument : TemplateArgument
    {
        internal OptionalArgument(string name, string defaultValue)
            : base(name)
        {
            this.DefaultValue = defaultValue;
        }

        internal string DefaultValue { get; private set; }
    }

    /// <summary>
    /// Has no default, so if the caller supplies no value for it, every expression that uses it
    /// fails to evaluate.
    /// </summary>
    internal class RequiredArgument : TemplateArgument
    {
        internal RequiredArgument(string name)
            : base(name)
        {
        }
    }

    public class TemplateProvider : IXPersistable
    {
        #region Constants and private members
        private const string TemplateNode = "Template";
        private const string ArgumentsNode = "Arguments";
        private const string NameAttribute = "Name";
        private const string RequiredArgumentNode = "RequiredArgument";
        private const string OptionalArgumentNode = "OptionalArgument";
        private const string DefaultValueAttribute = "DefaultValue";
        private const string ContentNode = "Content";
        private const string BeginExpressionDelimiter = "BeginExpressionDelimiter";
        private const string EndExpressionDelimiter = "EndExpressionDelimiter";
        private const string TemplateConditionAttribute = "TemplateCondition";

        private static readonly ILog2 Log = Log4NetWrapper.GetLogger(typeof(TemplateProvider));


        /// <summary>
        /// All three maps are keyed by the Name attribute of a Template element.
        /// </summary>
        private Dictionary<string, string> templates = new Dictionary<string, string>();
        private Dictionary<string, List<TemplateArgument>> arguments = new Dictionary<string, List<TemplateArgument>>();
        /// <summary>
        /// Holds the expressions in their order of appearance. Each keeps the Result of its last
        /// evaluation, so every GetTemplate call overwrites the values left by the previous one.
        /// </summary>
        private Dictionary<string, List<TemplateExpression>> expressions = new Dictionary<string, List<TemplateExpression>>();

        /// <summary>
        /// Used when a Content element has no delimiter attribute.
        /// </summary>
        private char defaultBeginExpressionDelimiter = '[';
        private char defaultEndExpressionDelimiter = ']';
        /// <summary>
        /// Set from each Content element while it is tokenized, and kept for each template in
        /// delimiters; GetTemplate sets them back to the rendered template's pair before
        /// ReplaceExpressions reads them.
        /// </summary>
        private char beginExpressionDelimiter;
        private char endExpressionDelimiter;
        private Dictionary<string, Tuple<char, char>> delimiters = new Dictionary<string, Tuple<char, char>>();
        /// <summary>
        /// Nothing in this class resets this flag, so after one bad template every GetTemplate
        /// returns false.
        /// </summary>
        private bool syntaxErrorFound = false;

        #endregion

        #region Constructors

        public TemplateProvider()
        {
        }

        /// <summary>
        /// Only stores the path; nothing is read until Initialize runs.
        /// </summary>
        public TemplateProvider(string fileName)
        {
            this.FileName = fileName;
        }
        #endregion

        #region Public methods
        /// <summary>
        /// Fails when FileName is empty, the file is missing, loading throws, or loading flagged a
        /// syntax error. The message is logged and returned in error; on success error stays empty.
        /// </summary>
        public bool Initialize(out string error)
        {
            error = string.Empty;

            if (string.IsNullOrEmpty(this.FileName))
            {
                error = "TemplateProvider initialization failed: No file name specified.";
                Log.Error(error);
                return false;
            }

            if (File.Exists(this.FileName))
            {
                try
                {
                    this.LoadFromXmlFile(this.FileName);
                }
                catch (Exception e)
                {
                    error = string.Format("TemplateProvider initialization failed while loading file '{0}'. Exception:'{1}'", this.FileName, e.Message);
                    Log.Error(error);                    
                    return false;
                }
            }
            else
            {
                error = string.Format("TemplateProvider initialization failed. File '{0}' does not exist.", this.FileName);
                Log.Error(error);                
                return false;
            }

            // Loading can finish without an exception and still have flagged bad syntax, so the
            // flag is checked separately.
            if (this.syntaxErrorFound)
            {
                error = string.Format("TemplateProvider initialization failed. Found bad syntax in file '{0}'.", this.FileName);
                Log.Error(error);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Same as the other overload, but the error text is discarded.
        /// </summary>
        public bool Initialize()
        {
            string error;
            return this.Initialize(out error);
        }

        /// <summary>
        /// Renders without conditions, so no element is removed.
        /// </summary>
        public bool GetTemplate(string templateName, List<Tuple<string, string>> providedValues, out string result)
        {
            return this.GetTemplate(templateName, providedValues, null, out result);
        }

        /// <summary>
        /// result is empty on every failure. Success needs a known name, no load-time syntax error,
        /// and successful condition handling, evaluation and replacement.
        /// </summary>
        public bool GetTemplate(string templateName, List<Tuple<string, string>> providedValues, List<string> templateConditions, out string result)
        {
            result = string.Empty;

            if (this.syntaxErrorFound)
            {
                return false;
            }

            if (this.templates.ContainsKey(templateName))
            {
                var template = this.templates[templateName];

                // With a non-empty condition list the content is parsed as XML, so it has to be
                // parseable then. A null or empty list leaves the stored text untouched.
                if (templateConditions != null && templateConditions.Count > 0)
                {
                    var templateXStorage = XStorage.Parse(template);
                    // Caller conditions are lowercased here and the attribute values are
                    // lowercased in ApplyConditions, so matching ignores case.
                    var templateConditionsLower = new List<string>();
                    for (int i = 0; i < templateConditions.Count; i++)
                    {
                        templateConditionsLower.Add(templateConditions[i].ToLowerInvariant());
                    }

                    if (!this.ApplyConditions(templateXStorage, templateConditionsLower))
                    {
                        return false;
                    }

                    // After removals the serialized XML becomes the text in which expressions are
                    // replaced.
                    template = templateXStorage.Xml;
                }

                // Every template loaded with a Content element has an expressions list, possibly
                // empty. An empty list renders the template unchanged.
                if (this.expressions.ContainsKey(templateName))
                {
                    if (this.arguments.ContainsKey(templateName))
                    {
                        if (this.EvaluateExpressions(this.expressions[templateName], this.arguments[templateName], providedValues))
                        {
                            this.beginExpressionDelimiter = this.delimiters[templateName].Item1;
                            this.endExpressionDelimiter = this.delimiters[templateName].Item2;
                            if (this.ReplaceExpressions(this.expressions[templateName], template, out result))
                            {
                                return true;
                            }
                            else
                            {
                                Log.ErrorFormat("File:{0}, TemplateName:{1} -> Expression replacement failed", this.FileName, templateName);
                                return false;
                            }
                        }
                        else
                        {
                            Log.ErrorFormat("File:{0}, TemplateName:{1} -> Expression evaluation failed", this.FileName, templateName);
                            return false;
                        }
                    }
                    else
                    {
                        Log.ErrorFormat("File:{0}, TemplateName:{1} -> Found no declared arguments", this.FileName, templateName);
                        return false;
                    }
                }

                // Reached when no Content element was loaded under this name, so result stays
                // empty.
                return true;
            }
            else
            {
                Log.ErrorFormat("File:{0} -> No template with name '{1}' found", this.FileName, templateName);
                return false;
            }
        }

        /// <summary>
        /// Throws on null storage. Arguments, templates and expressions are cleared first; a
        /// template reusing an earlier name replaces it.
        /// </summary>
        public void LoadFromXml(IXStorage st)
        {
            if (st == null)
            {
                throw new NullReferenceException();
            }

            this.arguments.Clear();
            this.templates.Clear();
            this.expressions.Clear();

            //iterate through all templates
            foreach (var templateNode in st.GetElements(TemplateProvider.TemplateNode))
            {
                //HandleTemplateArguments
                var argumentsContainer = templateNode.GetElement(TemplateProvider.ArgumentsNode);
                // A template without a Name attribute is stored under the empty string.
                string templateName = templateNode.GetAttributeValue(TemplateProvider.NameAttribute, string.Empty);

                // A duplicate name replaces the earlier argument list, even before the duplicate
                // warning below.
                this.arguments[templateName] = new List<TemplateArgument>();
                if (argumentsContainer != null)
                {
                    foreach (var argument in argumentsContainer.GetElements())
                    {
                        switch (argument.Name)
                        {
                            case TemplateProvider.RequiredArgumentNode:
                                var argName = argument.GetAttributeValue(TemplateProvider.NameAttribute, string.Empty);
                                this.arguments[templateName].Add(new RequiredArgument(argName));
                                break;
                            case TemplateProvider.OptionalArgumentNode:
                                var argName2 = argument.GetAttributeValue(TemplateProvider.NameAttribute, string.Empty);
                                var defaultValue = argument.GetAttributeValue(TemplateProvider.DefaultValueAttribute, string.Empty);
                                this.arguments[templateName].Add(new OptionalArgument(argName2, defaultValue));
                                break;
                            // Elements other than RequiredArgument and OptionalArgument are
                            // ignored.
                            default:
                                break;
                        }
                    }
                }

                //Handle templates
                var contentContainer = templateNode.GetElement(TemplateProvider.ContentNode);
                var templateContent = string.Empty;

                // A template without Content renders as empty text and gets no expressions list.
                if (contentContainer == null)
                {
                    this.templates[templateName] = string.Empty;
                    this.expressions.Remove(templateName);
                }
                else
                {
                    // Only the first character of the attribute counts. An empty attribute value
                    // leaves the field as it was.
                    if (contentContainer.HasAttribute(TemplateProvider.BeginExpressionDelimiter))
                    {
                        var tmp = contentContainer.GetAttributeValue(TemplateProvider.BeginExpressionDelimiter, new string(this.defaultBeginExpressionDelimiter, 1));
                        if (tmp.Length >= 1)
                        {
                            this.beginExpressionDelimiter = tmp[0];
                        }
                    }
                    else
                    {
                        this.beginExpressionDelimiter = this.defaultBeginExpressionDelimiter;
                    }
                    if (contentContainer.HasAttribute(TemplateProvider.EndExpressionDelimiter))
                    {
                        var tmp = contentContainer.GetAttributeValue(TemplateProvider.EndExpressionDelimiter, new string(this.defaultEndExpressionDelimiter, 1));
                        if (tmp.Length >= 1)
                        {
                            this.endExpressionDelimiter = tmp[0];
                        }
                    }
                    else
                    {
                        this.endExpressionDelimiter = this.defaultEndExpressionDelimiter;
                    }

                    // When Content has child elements, only those are kept, each serialized and
                    // followed by a newline, and text between them is dropped. Otherwise the plain
                    // text value is the content.
                    if (contentContainer.GetElements().Length > 0)
                    {
                        foreach (var xElement in contentContainer.GetElements())
                        {
                            var currentElement = (XStorage)xElement;
                            templateContent += currentElement.Xml + "\n";
                        }
                    }
                    else
                    {
                        templateContent = contentContainer.Value;
                    }

                    // Only a warning: the later template with the same name wins.
                    if (this.templates.ContainsKey(templateName))
                    {
                        Log.WarnFormat("Template name '{0}' in file '{1}' is not unique!", templateName, this.FileName);
                    }

                    this.templates[templateName] = templateContent;
                    this.expressions[templateName] = new List<TemplateExpression>();
                    this.delimiters[templateName] = new Tuple<char, char>(this.beginExpressionDelimiter, this.endExpressionDelimiter);

                    #region tokenize the template for expressions
                    // Single pass over the characters. The begin delimiter opens an expression and
                    // the end delimiter closes it; an end delimiter outside an expression stays
                    // literal text. Example with the default delimiters: "Speed=[v * 2]" yields
                    // one expression, "v * 2".
                    var beginIndex = 0;
                    var isExpression = false;
                    var beginExpressionIndex = 0;
                    var endExpressionIndex = 0;

                    for (int i = 0; i < templateContent.Length; i++)
                    {
                        if (templateContent[i] == this.beginExpressionDelimiter)
                        {
                            // Nesting is not supported. The scan of this template stops, but the
                            // other templates are still loaded.
                            if (isExpression)
                            {
                                Log.ErrorFormat("File:{0}, TemplateName:{1} -> Found '{2}' within an expression", this.FileName, templateName, this.beginExpressionDelimiter);
                                this.syntaxErrorFound = true;
                                break;
                            }

                            // A begin delimiter as the last character could never be closed.
                            if (i < templateContent.Length - 1)
                            {
                                isExpression = true;
                                beginExpressionIndex = i + 1;
                            }
                            else
                            {
                                Log.ErrorFormat("File:{0}, TemplateName:{1} -> Found '{2}' as last character of template", this.FileName, templateName, this.beginExpressionDelimiter);
                                this.syntaxErrorFound = true;
                                break;
                            }
                        }
                        else if (templateContent[i] == this.endExpressionDelimiter)
                        {
                            if (isExpression)
                            {
                                // The stored text lies strictly between the two delimiters.
                                endExpressionIndex = i - 1;
                                isExpression = false;
                                this.expressions[templateName].Add(new TemplateExpression(templateContent.Substring(beginExpressionIndex, endExpressionIndex - beginExpressionIndex + 1)));
                            }
                        }
                    }

                    // The content ended inside an expression.
                    if (isExpression)
                    {
                        Log.ErrorFormat("File:{0}, TemplateName:{1} -> Found expression not finalized with '{2}'", this.FileName, templateName, this.endExpressionDelimiter);
                        this.syntaxErrorFound = true;
                    }

                    //check the found expressions
                    foreach (var item in this.expressions[templateName])
                    {
                        // Every expression is parsed even after a failure, so each bad one gets
                        // logged.
                        if (!item.Parse())
                        {
                            Log.ErrorFormat("File:{0}, TemplateName:{1} -> Failure while parsing expression '{2}'", this.FileName, templateName, item.Expression);
                            this.syntaxErrorFound = true;
                        }
                    }

                    //check if found expessions got an declared argument in Arguments container
                    foreach (var item in this.expressions[templateName])
                    {
                        // Every name used in an expression must be declared as required or
                        // optional in the same template.
                        foreach (var argument in item.Arguments)
                        {
                            if (!this.arguments[templateName].Exists(k => k.Name == argument))
                            {
                                Log.ErrorFormat("File:{0}, TemplateName:{1} -> Argument '{2}' not declared in <Arguments> node", this.FileName, templateName, argument);
                                this.syntaxErrorFound = true;
                            }
                        }
                    }
                    #endregion
                }
            }
        }

        /// <summary>
        /// Templates are read-only here; saving always throws.
        /// </summary>
        public void SaveToXml(IXStorage st)
        {
            throw new NotSupportedException();
        }
        #endregion

        #region Private methods
        /// <summary>
        /// Returns the stored list itself, not a copy, or null for an unknown name.
        /// </summary>
        internal List<TemplateArgument> GetArguments(string templateName)
        {
            if (this.arguments.ContainsKey(templateName))
            {
                return this.arguments[templateName];
            }
            return null;
        }   
 
        /// <summary>
        /// Walks the tree depth first. A child whose TemplateCondition is not met is removed with
        /// its subtree, and that subtree is not visited; every kept child is searched in turn.
        /// Example: with conditions ["a"], TemplateCondition="A &amp;&amp; b" removes the element
        /// because "b" is missing, while "A" alone keeps it.
        /// </summary>
        private bool ApplyConditions(IXStorage element, List<string> templateConditions)
        {
            var result = true;

            //HACK: Copied the IXStorage array, 
            //otherwise the removal of the element will break the enumerator and no elements are iterated when using GetElements()
            var children = element.GetElements();

            foreach (var child in children)
            {
                var remove = false;
                if (child != null)
                {
                    if (child.HasAttribute(TemplateProvider.TemplateConditionAttribute))
                    {
                        var conditionString = child.GetAttributeValue(TemplateProvider.TemplateConditionAttribute, string.Empty);
                        // An empty attribute value counts as met and keeps the element.
                        if (!string.IsNullOrEmpty(conditionString))
                        {
                            // no delimiter means ||:
                            // a && b && c is interpreted as (!a || !b || !c)
                            // as soon as one of the conditions does not match, the element should be removed, logic or follows in parsing xml template
                            var removeElement = false;
                            conditionString = conditionString.ToLowerInvariant();
                            // Each non-empty, trimmed part must be in the caller's list.
                            if (conditionString.Contains("&&"))
                            {
                                var conditions = conditionString.Split(new string[] { "&&" }, StringSplitOptions.RemoveEmptyEntries);
                                removeElement = false;
                                foreach (var condition in conditions)
                                {
                                    var trimmedCon = condition.Trim();
                                    if (!string.IsNullOrEmpty(trimmedCon))
                                    {
                                        if (!templateConditions.Contains(trimmedCon))
                                        {
                                            removeElement = true;
                                            break;
                                        }
                                    }
                                }
                            }
                            else
                            {
                                // The whole lowercased value, untrimmed, must equal one caller
                                // condition.
                                removeElement = !templateConditions.Contains(conditionString);
                            }


                            if (removeElement)
                            {
                                // Only storage backed by an XElement can be removed; any other is
                                // kept and searched.
                                var node = child.StorageElement as XElement;
                                if (node != null)
                                {
                                    node.Remove();
                                    remove = true;
                                }
                            }
                        }
                    }
                }

                if (!remove)
                {
                    if (!this.ApplyConditions(child, templateConditions))
                    {
                        result = false;
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Collects a value for each argument name of each expression and evaluates it. It stops at
        /// the first failure, which leaves later expressions holding the Result of an earlier call.
        /// </summary>
        private bool EvaluateExpressions(List<TemplateExpression> expressions, List<TemplateArgument> declaredArguments, List<Tuple<string, string>> providedValues)
        {
            foreach (var expression in expressions)
            {
                List<Tuple<string, string>> argValues = new List<Tuple<string, string>>();
                foreach (var argument in expression.Arguments)
                {
                    Tuple<string, string> givenArgument = null;
                    if (providedValues != null)
                    {
                        // The first tuple whose Item1 equals the name exactly is used; later
                        // duplicates are ignored.
                        givenArgument = providedValues.Find(k => k.Item1 == argument);
                    }

                    // A missing tuple, or one with both items empty, falls back to an optional
                    // argument's default. A required or undeclared argument makes the render fail.
                    if (givenArgument == null || (string.IsNullOrEmpty(givenArgument.Item1) && string.IsNullOrEmpty(givenArgument.Item2)))
                    {
                        //no provided value for argument, try to get default value
                        var declaredArgument = declaredArguments.Find(k => k.Name == argument && k is OptionalArgument);
                        var optionalArgument = declaredArgument as OptionalArgument;

                        if (optionalArgument != null && !string.IsNullOrEmpty(declaredArgument.Name))
                        {
                            // The default may be empty. A lone argument then renders as empty
                            // text, but as an operand it fails to parse as a number.
                            argValues.Add(new Tuple<string, string>(argument, optionalArgument.DefaultValue));
                        }
                        else
                        {
                            Log.ErrorFormat("File:{0} -> Can't get a default value for argument '{1}' in expression '{2}'", this.FileName, argument, expression.Expression);
                            return false;
                        }
                    }
                    else
                    {
                        // The provided text passes through unchanged, so single-name expressions
                        // need not be numeric.
                        argValues.Add(givenArgument);
                    }
                }

                if (!expression.Evaluate(argValues))
                {
                    Log.ErrorFormat("File:{0} -> Evaluation of expression '{1}' failed", this.FileName, expression.Expression);
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Replaces every occurrence of each delimited expression text with its Result, in list
        /// order. An expression written twice is replaced at both places by the first matching
        /// pass.
        /// </summary>
        private bool ReplaceExpressions(List<TemplateExpression> expressions, string template, out string result)
        {
            result = template.Clone() as string;

            foreach (var expression in expressions)
            {
                result = result.Replace(this.beginExpressionDelimiter + expression.OriginalExpression + this.endExpressionDelimiter, expression.Result);
            }
            return true;
        }
        #endregion

        #region Private classes for expression and operator

        /// <summary>
        /// A single token is either a number literal or an argument name. Otherwise the first token
        /// is the left operand, the second is the operator and the rest is a nested expression on
        /// the right. There is no precedence, so "a * b + 1" means a * (b + 1): with a = 2 and b =
        /// 3 it gives 8.
        /// </summary>
        private class TemplateExpression
        {
            private TemplateOperator templateOperator;

            internal TemplateExpression(string expression)
            {
                this.Expression = expression;
                this.OriginalExpression = expression;
                this.Arguments = new List<string>();
            }

            internal string Expression { get; private set; }

            internal string OriginalExpression { get; private set; }

            internal List<string> Arguments { get; private set; }

            internal string Result { get; private set; }

            public override string ToString()
            {
                var result = string.Empty;

                result = "Expression: '" + this.Expression + "'";
                if (this.templateOperator != null)
                {
                    result += "\n" + this.templateOperator.ToString();
                }
                return result;
            }

            internal bool Parse()
            {
                // The names are cleared so that parsing again does not duplicate them.
                this.Arguments.Clear();
                this.Expression = this.Expression.Trim();

                // Tokens are split on single spaces, so operands and operators must be separated
                // by spaces; "a*2" is one token and is taken as an argument name.
                var result = this.Expression.Split(' ');
                // A token that parses as an invariant-culture number adds no argument.
                if (result.Length == 1)
                {
                    var tmp = 0D;
                    if (!double.TryParse(result[0], NumberStyles.Float, CultureInfo.InvariantCulture, out tmp))
                    {
                        this.Arguments.Add(result[0].Trim());
                    }
                    return true;
                }
                else if (result.Length >= 3)
                {
                    var leftExpression = result[0].Trim();
                    var op = result[1].Trim();
                    var rightExpression = result[2].Trim();

                    for (int i = 3; i < result.Length; i++)
                    {
                        rightExpression += " " + result[i];
                    }

                    this.templateOperator = new TemplateOperator(leftExpression, rightExpression, op);
                    if (!this.templateOperator.Parse())
                    {
                        return false;
                    }
                    else
                    {
                        // Argument names from both operands, each listed once.
                        foreach (var item in this.templateOperator.LeftExpression.Arguments)
                        {
                            var arg = item;
                            if (!this.Arguments.Contains(arg))
                            {
                                this.Arguments.Add(arg);
                            }
                        }
                        foreach (var item in this.templateOperator.RightExpression.Arguments)
                        {
                            var arg = item;
                            if (!this.Arguments.Contains(arg))
                            {
                                this.Arguments.Add(arg);
                            }
                        }

                        return true;
                    }
                }
                // Two tokens, such as "a +", are invalid.
                return false;
            }

            /// <summary>
            /// Parse must have run first. Values are matched to argument names exactly.
            /// </summary>
            internal bool Evaluate(List<Tuple<string, string>> arguments)
            {
                if (this.templateOperator != null)
                {
                    if (!this.templateOperator.Evaluate(arguments))
                    {
                        return false;
                    }
                    this.Result = this.templateOperator.Result;
                }
                else
                {
                    var value = 0D;
                    if (!double.TryParse(this.Expression, NumberStyles.Float, CultureInfo.InvariantCulture, out value))
                    {
                        var argument = arguments.Find(k => k.Item1 == this.Expression);

                        if (argument == null || (string.IsNullOrEmpty(argument.Item1) && string.IsNullOrEmpty(argument.Item2)))
                        {
                            return false;
                        }
                        else
                        {
                            this.Result = argument.Item2;
                        }
                    }
                    else
                    {
                        // A literal keeps its original text; it is not reformatted as a number.
                        this.Result = this.Expression;
                    }
                }

                return true;
            }
        }

        /// <summary>
        /// One binary operation on two TemplateExpression operands, so the right operand may hold a
        /// further operator.
        /// </summary>
        private class TemplateOperator
        {
            private string templateOperator = string.Empty;
            private OperatorType templateOperatorType = OperatorType.Unknown;

            internal TemplateOperator(string leftExpression, string rightExpression, string templateOperator)
            {
                this.LeftExpression = new TemplateExpression(leftExpression);
                this.RightExpression = new TemplateExpression(rightExpression);
                this.templateOperator = templateOperator;
            }

            private enum OperatorType
            {
                Unknown,
                Plus,
                Minus,
                Mulitply,
                Divide
            }

            internal string Result { get; private set; }

            internal TemplateExpression LeftExpression { get; private set; }

            internal TemplateExpression RightExpression { get; private set; }

            public override string ToString()
            {
                var result = string.Empty;
                result = "Operator: '" + this.templateOperator + "'";
                if (this.LeftExpression != null)
                {
                    result += "\n" + this.LeftExpression.ToString();
                }
                if (this.RightExpression != null)
                {
                    result += "\n" + this.RightExpression.ToString();
                }
                return result;
            }

            /// <summary>
            /// Both operands are parsed before the symbol is checked. Only "+", "-", "*" and "/"
            /// are accepted.
            /// </summary>
            internal bool Parse()
            {
                if (!this.LeftExpression.Parse())
                {
                    return false;
                }
                if (!this.RightExpression.Parse())
                {
                    return false;
                }

                switch (this.templateOperator)
                {
                    case "+":
                        this.templateOperatorType = OperatorType.Plus;
                        break;
                    case "-":
                        this.templateOperatorType = OperatorType.Minus;
                        break;
                    case "*":
                        this.templateOperatorType = OperatorType.Mulitply;
                        break;
                    case "/":
                        this.templateOperatorType = OperatorType.Divide;
                        break;
                    default:
                        return false;
                }

                return true;
            }

            /// <summary>
            /// Both operand results must parse as invariant-culture numbers, so a non-numeric
            /// argument value fails here. Example: "a / 2" with a = "5" gives 2.5. A zero divisor
            /// gives infinity or NaN under double arithmetic instead of an exception.
            /// </summary>
            internal bool Evaluate(List<Tuple<string, string>> arguments)
            {
                if (!this.LeftExpression.Evaluate(arguments))
                {
                    return false;
                }
                if (!this.RightExpression.Evaluate(arguments))
                {
                    return false;
                }

                double left, right;
                if (double.TryParse(this.LeftExpression.Result, NumberStyles.Float, CultureInfo.InvariantCulture, out left) &&
                    double.TryParse(this.RightExpression.Result, NumberStyles.Float, CultureInfo.InvariantCulture, out right))
                {
                    double result;

                    switch (this.templateOperatorType)
                    {
                        case OperatorType.Plus:
                            result = left + right;
                            break;
                        case OperatorType.Minus:
                            result = left - right;
                            break;
                        case OperatorType.Mulitply:
                            result = left * right;
                            break;
                        case OperatorType.Divide:
                            result = left / right;
                            break;
                        default:
                            return false;
                    }
                    // Kept as text so it can be substituted into the template, or parsed again by
                    // an enclosing operator.
                    this.Result = Utilities.PropertyConverter.GetInvariantStringFromDouble(result);
                }
                else
                {
                    return false;
                }
                return true;
            }
        }
        #endregion

        #region Public properties
        /// <summary>
        /// Anyone can set it, but it is read only inside the assembly.
        /// </summary>
        public string FileName { internal get; set; }

        /// <summary>
        /// Returns a copy of the names, including templates that have no Content.
        /// </summary>
        public List<string> TemplateNames { get { return new List<string>(this.templates.Keys); } }
        #endregion
    }
}
