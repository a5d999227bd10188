/*
 * Parses a formula string into a tree of nodes and evaluates it. ParseExpression looks for the
 * loosest operator outside parentheses and splits the text there into LeftChild and RightChild.
 * When there is none, it removes enclosing parentheses, a leading sign or a function call and
 * parses the rest. A function node shares its Params list with its BaseFunction and passes that
 * list down as ParentParams, so argument nodes add themselves to it during parsing. Evaluate then
 * resolves variables, constants, operators and function calls recursively.
 */
using System;
using System.Collections.Generic;

namespace Zenlelio.Micro.Data.Controls
{
	public class ExpressionNode
	{
		/// <summary>
		/// Holds an empty expression that is not parsed until ParseExpression is called, which
		/// turns the empty text into 0.
		/// </summary>
		public ExpressionNode() { Init("");}

		public ExpressionNode(string new_expression)
		{
			Init(new_expression);
			ParseExpression();
		}

		/// <summary>
		/// parList is the enclosing function's argument list; plain values and nested calls parsed
		/// here add themselves to it.
		/// </summary>
		public ExpressionNode(string new_expression, ref List<ExpressionNode> parList)
		{
			Init(new_expression);
			ParentParams = parList;
			ParseExpression();
		}

		public int NumberOfParams { get { return numberOfParams; } set { numberOfParams = value; } }
		public List<ExpressionNode> Params { get { return parameters; } set { parameters = value; } }
		public List<ExpressionNode> ParentParams { get { return parentParams; } set { parentParams = value; } }
		public string Expression { get { return expression; } set { expression = value; } }
		public ExpressionNode LeftChild { get { return leftChild; } set { leftChild = value; } }
		public ExpressionNode RightChild { get { return rightChild; } set { rightChild = value; } }
		public string Op { get { return op; } set { op = value; } }

		public BaseFunction CalcFunction { get { return calcFunction; } set { calcFunction = value; } }

		public string Text
		{
			get
			{
				if (Op == null)
					return Expression;
				else
					return Op;
				}
		}

		public int NumberOfParamsNeeded { get { return numberOfParams; } }

		private void Init(string expression)
		{
			this.expression = expression;
			leftChild = null;
			rightChild = null;
			parameters = null;
			parentParams = null;
			numberOfParams = 0;
		}

		/// <summary>
		/// A lower value binds more loosely, and the parser splits at the lowest one found; None
		/// means no operator was found.
		/// </summary>
		private enum Precedence
		{
			None = 12,
			Unary = 10, Power = 9, Times = 8, Div = 7, IntDiv = 6,
			Modulus = 5, Plus = 4, ParamDelimiter = 3
		}

		public void ParseExpression()
		{
			if (Expression.Length == 0)
			{
				Expression = "0";
				return;
			}

			// is_start is true at the start and after an operator or '(', so a + or - there is a
			// sign and "2*-3" splits only at the '*'. A space resets it, which is why
			// ExpressionTree removes spaces first.
			bool is_start = true;
			Precedence lowest_precedence = Precedence.None;
			int paren_depth = 0;
			int lowest_pos = -1;
			for (int pos = 0; pos < Expression.Length; pos++)
			{
				bool is_operator = false;
				string ch = Expression.Substring(pos, 1);
				if (ch == " ")
				{
				}
				else if (ch == "(")
				{
					paren_depth++;
					is_operator = true;
				}
				else if (ch == ")")
				{
					paren_depth--;
					is_operator = false;
					if (paren_depth < 0)
					{
						throw new Exception(
							"Parse error. Too many )s " +
							"in expression '" + Expression + "'");
					}
				}
				else if (paren_depth == 0)
				{
					// Look for operators.
					if (ch == "^" || ch == "*" || ch == "/" ||
						ch == "\\" || ch == "%" ||
						ch == "+" || ch == "-" || ch == ";")
					{
						is_operator = true;

						// Look for a match.
						switch (ch)
						{
						    case ";":
							// Using >= lets a later operator of equal level replace an earlier
							// one, so the split falls at the rightmost one: "8-3-2" becomes "8-3"
							// and "2", giving (8-3)-2 = 3.
							if (lowest_precedence >= Precedence.ParamDelimiter)
							{
								lowest_precedence = Precedence.ParamDelimiter;
								lowest_pos = pos;
							}
							break;
						    case "^":
							if (lowest_precedence >= Precedence.Power)
							{
								lowest_precedence = Precedence.Power;
								lowest_pos = pos;
							}
							break;
						    case "*":
						    case "/":
							if (lowest_precedence >= Precedence.Times)
							{
								lowest_precedence = Precedence.Times;
								lowest_pos = pos;
							}
							break;
						    case "\\":
							if (lowest_precedence >= Precedence.IntDiv)
							{
								lowest_precedence = Precedence.IntDiv;
								lowest_pos = pos;
							}
							break;
						    case "%":
							if (lowest_precedence >= Precedence.Modulus)
							{
								lowest_precedence = Precedence.Modulus;
								lowest_pos = pos;
							}
							break;
						    case "+":
						    case "-":
							// If this is at the beginning,
							// it's a unary operator.
							if (!is_start && lowest_precedence >= Precedence.Plus)
							{
								lowest_precedence = Precedence.Plus;
								lowest_pos = pos;
							}
							break;
						}
					}
				}

				// It's no longer the beginning of an expression.
				is_start = is_operator;
			}

			// Make sure parens match.
			if (paren_depth != 0)
			{
				throw new Exception(
					"Parse error. Missing ) in expression '" +
					Expression + "'");
			}

			// Handle binary operators.
			if (lowest_precedence < Precedence.None)
			{
				string left = Expression.Substring(0, lowest_pos);
				string right = Expression.Substring(lowest_pos + 1);
				Op = Expression.Substring(lowest_pos, 1);

				// Both halves of a ';' split keep the function's list; for "a;b;c" the split at
				// the last ';' parses "a;b" first, so a, b and c join the list in that order.
				if (lowest_precedence == Precedence.ParamDelimiter)
				{
					if (ParentParams == null)
					{
						throw new Exception("Wrong expression '" + Expression + "'. Found parameter delimiter without function.");
					}
					LeftChild = new ExpressionNode(left, ref parentParams);
					RightChild = new ExpressionNode(right, ref parentParams);
					return;
				}

				LeftChild = new ExpressionNode(left);
				RightChild = new ExpressionNode(right);
				if (ParentParams != null)
					ParentParams.Add(this);

				return;
			}

			// Handle unary operators.
			if (Expression.StartsWith("(") && Expression.EndsWith(")"))
			{
				Op = "( )";
				LeftChild = new ExpressionNode(Expression.Substring(1, Expression.Length - 2));
				if (ParentParams != null)
					ParentParams.Add(this);
				return;
			}
			// A leading sign leaves RightChild null, which Evaluate uses to tell a sign from a
			// binary operator.
			if (Expression.StartsWith("-"))
			{
				Op = "-";
				LeftChild = new ExpressionNode(Expression.Substring(1, Expression.Length - 1));
				if (ParentParams != null)
					ParentParams.Add(this);
				return;
			}
			else if (Expression.StartsWith("+"))
			{
				Op = "+";
				LeftChild = new ExpressionNode(Expression.Substring(1, Expression.Length - 1));
				if (ParentParams != null)
					ParentParams.Add(this);
				return;
			}
			BaseFunction extractedFunction = ExpressionTree.Environment.ExtractNextFunction(Expression);
			if (extractedFunction != null)
			{
				// The arguments are the text between the first '(' and the last ')', so
				// "MAX(a;SIN(b))" yields "a;SIN(b)".
				int posOpeningBrace = Expression.IndexOf("(");
				int posClosingBrace = Expression.LastIndexOf(")");
				if (posOpeningBrace < 0 || posClosingBrace < 0)
				{
					throw new Exception( "Missing " + (posOpeningBrace == -1 ? "'('" : "')'") + " for " + extractedFunction.Name + " function.");
				}
				Op = extractedFunction.Name;
				Params = new List<ExpressionNode>();
				// The function and this node hold the same list object, so Calculate sees the
				// arguments gathered while the text below is parsed.
				extractedFunction.Params = Params;
				CalcFunction = extractedFunction;
				string parString = Expression.Substring(posOpeningBrace + 1, posClosingBrace - posOpeningBrace - 1);
				LeftChild = new ExpressionNode(parString, ref parameters);
				if (ParentParams != null)
				{
					ParentParams.Add(this);
				}

				// An argument that did not add itself, such as the "0" that an empty list gives,
				// is added here as the whole argument subtree.
				if (Params.Count == 0)
					Params.Add(LeftChild);

				return;
			}
			if (Params != null)
			{
				Params.Add(this);
				return;
			}
			else if (ParentParams != null)
			{   // for single params
				ParentParams.Add(this);
			}
		}

		public BaseOperand Evaluate()
		{
			// Variable lookup by the node's full text comes before everything else.
			BaseOperand operand = ExpressionTree.Environment.GetVariableValue(Expression);
			if (operand != null)
			{
				return operand;
			}
			// Handle constants.
			if (Op == null)
			{
				// A leaf is turned into an operand from its own text.
				return BaseOperand.CreateInstance(Expression);
			}
			// Handle operations.
			switch (Op)
			{
			    case "*":
				return (LeftChild.Evaluate() * RightChild.Evaluate());
			    case "/":
				return (LeftChild.Evaluate() / RightChild.Evaluate());
			    case "+":
				return (RightChild == null) ? +(LeftChild.Evaluate()) : (LeftChild.Evaluate() + RightChild.Evaluate());
			    case "-":
				return (RightChild == null) ? -(LeftChild.Evaluate()) : (LeftChild.Evaluate() - RightChild.Evaluate());
			    case "( )":
				return LeftChild.Evaluate();
			}

			// Function nodes reach this point because their Op is the function name; any other Op
			// without a case ends in the exception.
			if(CalcFunction != null)
			{
				return CalcFunction.Calculate();
			}
			// Not found.
			throw new Exception("Evaluate error. Unknown function '" + Op + "'");
		}

		private string expression;
		private ExpressionNode leftChild;
		private ExpressionNode rightChild;
		private string op;
		private BaseFunction calcFunction;
		private List<ExpressionNode> parameters;
		private List<ExpressionNode> parentParams;
		private int numberOfParams;
	}
}
