/*
 * Turns an expression string into a binary tree of ExpressionNode objects and evaluates that tree
 * recursively into a BaseOperand. Parsing happens in the constructors: each node finds the
 * loosest-binding operator outside brackets, splits there and builds its children. Function calls
 * and comma-separated arguments collect their argument nodes into a list that is shared with the
 * function object taken from the environment. Evaluation walks the tree depth first, passes the
 * root's cancel handle down to every node, and composes each node's progress from its children,
 * weighted by subtree size. ExpressionTree owns the root and a static ParserEnvironment that both
 * parsing and evaluation read, so that environment must exist before any node is parsed.
 */
using System;

using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;

using CyriTix;

namespace Zenlelio.Micro.Processing
{
    /// <summary>
    /// One node of the parsed tree. A node with a null operation is a leaf (a variable or a
    /// constant). A node with an operator has a LeftChild and, for binary operators, a RightChild.
    /// A function call keeps its argument nodes in Parameters.
    /// </summary>
    public class ExpressionNode
    {
        #region Constructors

        /// <summary>
        /// Leaves the expression empty and does not parse it, so SubtreeSize stays 0 until
        /// ParseExpression is called.
        /// </summary>
        public ExpressionNode()
        {
            this.Init(string.Empty);
        }

        /// <summary>
        /// Creates a node and parses the given expression right at the start. This parses the whole tree recursively.
        /// If an error occurs, a ParserException is thrown.
        /// </summary>
        /// <param name="newExpression">String the ParseExpression method should be executed for.</param>
        public ExpressionNode(string newExpression)
        {
            // Only the space character is removed, so "a + b" and "a+b" parse the same way, while
            // tabs stay in the text.
            newExpression = newExpression.Replace(" ", string.Empty);

            this.Init(newExpression);
            this.ParseExpression();
        }

        /// <summary>
        /// Used for the nodes inside a function's brackets. The list passed in is the argument list
        /// of the enclosing call, and leaves or nested calls found under this node add themselves
        /// to it.
        /// </summary>
        public ExpressionNode(string newExpression, ref List<ExpressionNode> parList)
        {
            newExpression = newExpression.Replace(" ", string.Empty);

            this.Init(newExpression);
            // This must come after Init, which clears parentParameters, and before
            // ParseExpression, which may add this node to the list.
            this.parentParameters = parList;
            this.ParseExpression();
        }

        #endregion

        #region Methods

        public override string ToString()
        {
            return Expression;
        }

        /// <summary>
        /// Polls the handle with a zero timeout, so it never blocks. A signalled handle ends
        /// evaluation with OperationCanceledException.
        /// </summary>
        protected void CheckCancel()
        {
            var handle = this.CancelHandle;
            if (handle != null && handle.WaitOne(0))
            {
                throw new OperationCanceledException();
            }
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Resets the node to an unparsed leaf. The operation and SubtreeSize are left unchanged.
        /// </summary>
        private void Init(string expression)
        {
            this.expression = expression;
            this.leftChild = null;
            this.rightChild = null;
            this.parameters = null;
            this.parentParameters = null;
        }

        #endregion

        #region Properties

        public string Expression
        {
            get => expression;

            private set => expression = value;
        }

        public ExpressionNode LeftChild
        {
            get => leftChild;

            private set
            {
                // A new child takes the parent's current handle. A handle set later still reaches
                // the child, because the CancelHandle setter walks down the tree.
                value.CancelHandle = CancelHandle;
                leftChild = value;
            }
        }

        /// <summary>
        /// Number of nodes in this subtree, this node included. It is filled in at the end of
        /// ParseExpression and used as the progress weight of the subtree. For example, "a+b" gives
        /// 3.
        /// </summary>
        public int SubtreeSize { get; private set; }

        public ExpressionNode RightChild
        {
            get => rightChild;

            private set
            {
                value.CancelHandle = CancelHandle;
                rightChild = value;
            }
        }

        /// <summary>
        ///  Indicated operation. If operation is not set to a value, the node is a leaf in the tree.
        /// </summary>
        public virtual string Operation
        {
            get => operation;

            private set => operation = value;
        }

        public List<ExpressionNode> Parameters
        {
            get => parameters;
            set => parameters = value;
        }

        public List<ExpressionNode> ParentParameters
        {
            get => parentParameters;
            set => parentParameters = value;
        }

        public BaseFunction CalcFunction
        {
            get => calcFunction;
            set => calcFunction = value;
        }

        /// <summary>
        /// Display text: the operator or function name for inner nodes, and the raw expression for
        /// leaves.
        /// </summary>
        public string Text
        {
            get
            {
                if (operation == null)
                {
                    return expression;
                }

                return operation;
            }
        }

        /// <summary>
        /// A lower value binds more loosely, and the parser splits at the lowest value it finds.
        /// None (the largest value) means no splitting operator was seen. "*" and "/" share Times.
        /// </summary>
        private enum Precedence
        {
            None = 12,
            Unary = 10,
            Power = 9,
            Times = 8,
            Div = 7,
            IntDiv = 6,
            Modulus = 5,
            Plus = 4,
            ParamDelimiter = 3
        }

        #endregion

        #region Fields

        private string expression;
        private ExpressionNode leftChild;
        private ExpressionNode rightChild;
        private string operation;
        private BaseFunction calcFunction;
        private List<ExpressionNode> parameters;
        private List<ExpressionNode> parentParameters;

        #endregion

        #region Evaluation Progress

        public IGetProgressInfo EvaluationProgress => this.evaluationProgress;

        private EventWaitHandle cancelHandle;

        /// <summary>
        /// Setting the handle pushes it recursively to both children, so setting it on the root
        /// covers the whole tree. Function objects get it only while they run.
        /// </summary>
        internal EventWaitHandle CancelHandle
        {
            get => this.cancelHandle;

            set
            {
                this.cancelHandle = value;
                if (LeftChild != null)
                {
                    LeftChild.CancelHandle = value;
                }
                if (RightChild != null)
                {
                    RightChild.CancelHandle = value;
                }
            }
        }

        /// <summary>
        /// Progress of this node. It is made up of this node's own base percentage plus the
        /// progress of whichever child or job is currently running.
        /// </summary>
        private readonly DelegatingProgress evaluationProgress = new DelegatingProgress();
        #endregion

        #region Parse Methods

        /// <summary>
        /// Sub method for parsing a string in the tree.
        /// </summary>
        public void ParseExpression()
        {
            // An empty expression, for example the body of "()", becomes the constant "0" without
            // further parsing. SubtreeSize stays 0, so the node adds no progress weight.
            if (Expression.Length == 0)
            {
                Expression = "0";
                return;
            }

            // Starts as true so that a leading "+" or "-" counts as a sign and not as a binary
            // operator.
            var lastWasOp = true;
            var prec = Precedence.None;
            // Current bracket depth. Only characters at depth 0 can become the split point.
            var level = 0;
            var opPoint = -1;

            for (int i = 0; i < Expression.Length; i++)
            {
                var isOp = false;
                var ch = Expression.Substring(i, 1);

                if (ch == "(")
                {
                    // Counts as an operator for lastWasOp. At this point the depth is at least 1,
                    // so signs after it are ignored here anyway.
                    level++;
                    isOp = true;
                }
                else if (ch == ")")
                {
                    level--;
                    // After a closing bracket the next "+" or "-" is binary, so in "(a)-b" the
                    // node splits at the minus sign.
                    isOp = false;
                    if (level < 0)
                    {
                        // Raised as soon as the depth goes negative, for example in "a)+b".
                        throw new ParserException("Parse error. Too many )s in expression '" + Expression + "'");
                    }
                }
                else if (level == 0 && (ch == "^" || ch == "*" || ch == "/" || ch == "\\" || ch == "%" || ch == "+" || ch == "-" || ch == ","))
                {
                    isOp = true;
                    switch (ch)
                    {
                        case ",":
                            // The ">=" test keeps replacing opPoint at equal precedence, so the
                            // rightmost operator wins. For "a-b-c" the split is "a-b" and "c",
                            // which evaluates left to right. For "a,b,c" the split is "a,b" and
                            // "c", which keeps the argument order.
                            if (prec >= Precedence.ParamDelimiter)
                            {
                                prec = Precedence.ParamDelimiter;
                                opPoint = i;
                            }
                            break;
                        case "^":
                            if (prec >= Precedence.Power)
                            {
                                prec = Precedence.Power;
                                opPoint = i;
                            }
                            break;
                        case "*":
                        case "/":
                            if (prec >= Precedence.Times)
                            {
                                prec = Precedence.Times;
                                opPoint = i;
                            }
                            break;
                        case "\\":
                            if (prec >= Precedence.IntDiv)
                            {
                                prec = Precedence.IntDiv;
                                opPoint = i;
                            }
                            break;
                        case "%":
                            if (prec >= Precedence.Modulus)
                            {
                                prec = Precedence.Modulus;
                                opPoint = i;
                            }
                            break;
                        case "+":
                        case "-":
                            // A sign that directly follows an operator, or that starts the text,
                            // is never a split point. For "2*-3" the node splits at "*" and the
                            // right part "-3" later becomes a unary minus.
                            if (!lastWasOp && prec >= Precedence.Plus)
                            {
                                prec = Precedence.Plus;
                                opPoint = i;
                            }
                            break;
                    }
                }

                lastWasOp = isOp;
            }

            // Raised when brackets are still open at the end, for example in "(a+b".
            if (level != 0)
            {
                throw new ParserException("Parse error. Missing ) in expression '" + Expression + "'");
            }

            // No top-level operator was found, so the text is a bracketed group, a signed term, a
            // function call or a leaf.
            if (prec >= Precedence.None)
            {
                // No Operation or function call found

                if (Expression.StartsWith("(") && Expression.EndsWith(")"))
                {
                    // String in braces
                    operation = "( )";
                    // The whole text is one bracket group, such as "(a+b)". The inner text is
                    // parsed without the argument list, so the brackets isolate their contents.
                    LeftChild = new ExpressionNode(Expression.Substring(1, Expression.Length - 2));
                    if (parentParameters != null)
                    {
                        parentParameters.Add(this);
                    }
                }
                else if (Expression.StartsWith("-"))
                {
                    // Unary minus
                    operation = "-";
                    // "-3" gives an operation of "-" with the single child "3". Evaluate tells
                    // this apart from subtraction because RightChild is null.
                    LeftChild = new ExpressionNode(Expression.Substring(1, Expression.Length - 1));
                    if (parentParameters != null)
                    {
                        parentParameters.Add(this);
                    }
                }
                else if (Expression.StartsWith("+"))
                {
                    // Unary plus
                    operation = "+";
                    LeftChild = new ExpressionNode(Expression.Substring(1, Expression.Length - 1));
                    if (parentParameters != null)
                    {
                        parentParameters.Add(this);
                    }
                }
                else
                {
                    // Find function

                    var func = ExpressionTree.Environment.ExtractNextFunction(Expression);

                    // Function names are matched by prefix, so any leaf whose text starts with a
                    // function key, such as "SQRT(4)", is taken as a call and must contain both
                    // brackets.
                    if (func != null)
                    {
                        // Find brackets and parameters
                        var firstIndex = Expression.IndexOf("(");
                        // The arguments run from the first "(" to the last ")", so in
                        // "MAX(SIN(x),y)" the inner text is "SIN(x),y".
                        var lastIndex = Expression.LastIndexOf(")");
                        if (firstIndex < 0 || lastIndex < 0)
                        {
                            throw new ParserException("Missing " + ((firstIndex == -1) ? "'('" : "')'") + " for " + func.Name + " function.");
                        }

                        operation = func.Name;

                        // The same list object is stored in the node and in the function, so
                        // argument nodes that add themselves to it while the inner text is parsed
                        // become the function's parameters.
                        this.parameters = new List<ExpressionNode>();
                        func.Parameters = this.parameters;
                        CalcFunction = func;

                        // Find parameter list (txt)
                        var innerString = Expression.Substring(firstIndex + 1, lastIndex - firstIndex - 1);
                        // The child receives this call's list as its parentParameters, so its
                        // leaves and comma-separated parts add themselves to this call.
                        LeftChild = new ExpressionNode(innerString, ref this.parameters);

                        // When this call is itself an argument of an outer call, it registers in
                        // the outer list. This happens after its own arguments are parsed, so the
                        // outer order stays left to right.
                        if (parentParameters != null)
                        {
                            parentParameters.Add(this);
                        }

                        // Should no argument have added itself, the whole inner node becomes the
                        // single parameter.
                        if (this.parameters.Count == 0 && innerString.Length > 0)
                        {
                            this.parameters.Add(LeftChild);
                        }
                    }
                    else if (this.parameters != null)
                    {
                        this.parameters.Add(this);
                    }
                    else if (parentParameters != null)
                    {
                        // A plain variable or constant used as an argument adds itself to the
                        // enclosing call's list.
                        parentParameters.Add(this);
                    }
                }
            }
            else
            {
                // Split into left and right node

                var leftChild = Expression.Substring(0, opPoint);
                // The operator character itself is excluded from both halves. For "a+b*c" the
                // split is at "+", giving "a" and "b*c".
                var rightChild = Expression.Substring(opPoint + 1);

                operation = Expression.Substring(opPoint, 1);

                if (prec == Precedence.ParamDelimiter)
                {
                    // A comma outside any function's brackets, as in "a,b", has no list to fill
                    // and is rejected.
                    if (this.parentParameters == null)
                    {
                        throw new ParserException("Wrong expression '" + Expression + "'. Found parameter delimiter without function.");
                    }

                    // Both sides of a comma keep the enclosing call's list, so each argument of
                    // "MAX(a,b,c)" registers itself. The comma node never registers.
                    LeftChild = new ExpressionNode(leftChild, ref this.parentParameters);
                    RightChild = new ExpressionNode(rightChild, ref this.parentParameters);
                }
                else
                {
                    // Operands of an operator are parsed without an argument list; the operator
                    // node itself is the argument of an enclosing call.
                    LeftChild = new ExpressionNode(leftChild);
                    RightChild = new ExpressionNode(rightChild);
                    if (parentParameters != null)
                    {
                        parentParameters.Add(this);
                    }
                }
            }

            // Runs after the children are built; their sizes were already set by their own
            // constructors.
            SubtreeSize = this.CalculateSubtreeSize();
        }

        #endregion

        #region Evaluate Methods

        /// <summary>
        /// Method to calculate an already parsed expression.
        /// </summary>
        public BaseOperand Evaluate()
        {
            // Resets this node's progress before work starts, because a node can be evaluated more
            // than once.
            SetProgress(0, null, 0);

            CheckCancel();
            BaseOperand result;
            try
            {
                if (this.operation == null)
                {
                    result = EvaluateNoOp();
                }
                else if (new string[] { "*", "+", "/", "-", "( )" }.Contains(this.operation))
                {
                    // The listed operators and bracket groups are computed here from the child
                    // values. Every other operation name goes to EvaluateFunction, which relies on
                    // the CalcFunction set during parsing.
                    result = Evaluate(this.operation);
                }
                else
                {
                    result = EvaluateFunction();
                }
            }
            finally
            {
                // Progress is set to 100 even when evaluation throws, so an observer does not stay
                // at a partial value.
                SetProgress(100, null, 0);
            }

            // A cancellation signalled while this node was running discards its result.
            CheckCancel();

            return result;
        }

        public void ResetEvaluationProgress()
        {
            SetProgress(0, null, 0);
        }

        private BaseOperand EvaluateFunction()
        {
            var func = this.CalcFunction;

            if (func == null)
            {
                throw new ParserException("Evaluate error. Unknown function '" + this.operation + "'");
            }

            // The whole progress of this node is handed to the function, with weight 1.0.
            SetProgress(0, func.CalculationProgress, 1.0);

            // The handle is lent to the function only while it runs and is removed in finally,
            // even when Calculate throws.
            func.CancelHandle = CancelHandle;
            BaseOperand retVal;
            try
            {
                retVal = func.Calculate();
            }
            finally
            {
                func.CancelHandle = null;
            }

            SetProgress(100, null, 0);

            return retVal;
        }

        private BaseOperand Evaluate(string operation)
        {
            var accumulatedProgress = 0.0;

            // Each child gets a share equal to its subtree size over this node's size. For "a+b"
            // (size 3) each side gets 1/3, so after both sides about 66.7% is reached, and the
            // remaining 1/3 goes to the operation below.
            var leftVal = Evaluate(LeftChild, 1.0 * LeftChild.SubtreeSize / SubtreeSize, ref accumulatedProgress);

            // RightChild is null for a unary sign and for a bracket group, and rightVal is then
            // null.
            var rightVal = RightChild == null ? null : Evaluate(RightChild, 1.0 * RightChild.SubtreeSize / SubtreeSize, ref accumulatedProgress);

            // The left operand carries out the operation, so its OperationProgress fills this
            // node's own 1/SubtreeSize share.
            SetProgress(accumulatedProgress, leftVal.OperationProgress, 1.0 / SubtreeSize);

            // The operation is run by the left value, which therefore receives the cancel handle
            // before the call.
            leftVal.CancelHandle = CancelHandle;
            BaseOperand retVal;
            var isBinaryOp = rightVal != null;
            switch (operation)
            {
                case "*":
                    retVal = leftVal.MultiOperation(rightVal);
                    break;
                case "/":
                    retVal = leftVal.DivOperation(rightVal);
                    break;
                case "+":
                    // The same "+" or "-" text means a unary or a binary operation depending on
                    // whether a right child was parsed.
                    retVal = isBinaryOp
                        ? leftVal.AddOperation(rightVal)
                        : leftVal.UnaryPlusOperation();
                    break;
                case "-":
                    retVal = isBinaryOp
                        ? leftVal.SubOperation(rightVal)
                        : leftVal.UnaryMinusOperation();
                    break;
                case "( )":
                    // A bracket group returns its inner value unchanged.
                    retVal = leftVal;
                    break;
                default:
                    throw new ArgumentException("Unknown operation " + operation, "operation");
            }

            SetProgress(100, null, 0);

            return retVal;
        }

        /// <summary>
        /// Evaluates one child with weight stepWeight (a fraction of 1). After it finishes, 100
        /// times the weight is added to accumulatedProgress; for example, 0.25 adds 25 points.
        /// </summary>
        private BaseOperand Evaluate(ExpressionNode expressionNode, double stepWeight, ref double accumulatedProgress)
        {
            CheckCancel();
            SetProgress(accumulatedProgress, expressionNode.EvaluationProgress, stepWeight);
            var result = expressionNode.Evaluate();
            accumulatedProgress += 100 * stepWeight;
            SetProgress(accumulatedProgress, null, 0);
            // Puts the child's own progress back to 0 after its share has been added to this node.
            expressionNode.ResetEvaluationProgress();
            CheckCancel();

            return result;
        }

        private BaseOperand EvaluateNoOp()
        {
            // At first, check for variables and add them to the temp value list

            SetProgress(50, null, 0);
            // Variables are looked up first, by upper-case name, so a variable takes precedence
            // over a literal with the same text.
            var retVal = ExpressionTree.Environment.GetVariableValue(Expression);
            if (retVal != null)
            {
                SetProgress(100, null, 0);
            }
            else
            {
                // Constant values

                SetProgress(66, null, 0);
                // A text that is not a variable is turned into an operand by
                // BaseOperand.CreateInstance. A null result means the text is neither a variable
                // nor a constant.
                retVal = BaseOperand.CreateInstance(Expression);

                if (retVal is DoubleOperand)
                {
                    // Replace with variable value if necessary

                    var maxValueOp = (DoubleOperand)ExpressionTree.Environment.GetVariableValue("PixelMaxValue");
                    SetProgress(75, null, 0);
                    // Numeric literals are fractions of the PixelMaxValue variable when it is
                    // defined. For example, "0.5" with a PixelMaxValue of 255 becomes 127.5.
                    // Variables and function results are not scaled.
                    if (maxValueOp != null)
                    {
                        var newVal = (double)retVal.GetValue() * maxValueOp.GetDoubleValue();
                        retVal.SetValue(newVal);
                    }
                }

                if (retVal != null)
                {
                    // With CheckExpression set, the operand is marked as check-only, so later
                    // image operations on it skip their jobs.
                    retVal.JustCheckValidity = ExpressionTree.Environment.CheckExpression;
                }
                else
                {
                    throw new ParserException("Unknown variable or function '" + Expression + "'");
                }
                SetProgress(100, null, 0);
            }

            return retVal;
        }

        /// <summary>
        /// Replaces the progress state with a base percentage, an optional child progress source,
        /// and the share of the total that the child covers.
        /// </summary>
        private void SetProgress(double baseProgress, IGetProgressInfo childProgress, double childProgressWeight)
        {
            this.evaluationProgress.State = new DelegatingProgressState(baseProgress, childProgress, childProgressWeight);
        }

        /// <summary>
        /// Counts this node plus both child subtrees. The children must already be parsed, because
        /// only their stored sizes are read.
        /// </summary>
        private int CalculateSubtreeSize()
        {
            var subtreeSize = 1;
            if (RightChild != null)
            {
                subtreeSize += RightChild.SubtreeSize;
            }

            if (LeftChild != null)
            {
                subtreeSize += LeftChild.SubtreeSize;
            }
            return subtreeSize;
        }
        #endregion
    }

    /// <summary>
    /// Tree object, containing the expression string, a root element of class Node, and some calculation methods.
    /// </summary>
    public class ExpressionTree
    {
        #region Constructors

        public ExpressionTree()
        {
            // Replaces the static environment shared by all trees, so variables added before this
            // tree was created are no longer visible.
            environment = new ParserEnvironment();

            root = new ExpressionNode();
        }

        /// <summary>
        ///  The expression is parsed right at the start. This parses the whole tree recursively.
        ///  If an error occurs, a ParserException is thrown.
        /// </summary>
        public ExpressionTree(string expression)
        {
            // The environment must be created before the root is parsed, because parsing looks up
            // functions through it.
            environment = new ParserEnvironment();

            root = new ExpressionNode(expression.Trim());
        }

        #endregion

        #region Properties

        /// <summary>
        /// Static, so every ExpressionNode reads the environment of the most recently created
        /// ExpressionTree.
        /// </summary>
        public static ParserEnvironment Environment => environment;

        public IGetProgressInfo EvaluationProgress => this.root.EvaluationProgress;

        /// <summary>
        /// Stored on the root node and pushed from there to every node.
        /// </summary>
        public EventWaitHandle CancelHandle
        {
            get => this.root.CancelHandle;

            set => this.root.CancelHandle = value;
        }

        #endregion

        #region Fields

        private static ParserEnvironment environment;
        private ExpressionNode root;

        #endregion

        #region Methods

        /// <summary>
        /// Method to calculate an already parsed expression.
        /// </summary>
        public BaseOperand Evaluate()
        {
            return root.Evaluate();
        }

        /// <summary>
        /// Newly parses the string.
        /// </summary>
        /// <param name="expression">The new expression to parse.</param>
        public void SetExpression(string expression)
        {
            // The initializer still reads CancelHandle from the old root, so the handle carries
            // over to the new tree before it replaces the old one.
            var newRoot = new ExpressionNode(expression.Trim())
            {
                CancelHandle = CancelHandle
            };
            root = newRoot;
        }

        /// <summary>
        /// Parses the Expression.
        /// </summary>
        public void ParseExpression()
        {
            root.ParseExpression();
        }

        #endregion
    }
}
