/*
 * Holds the root node of a formula and the Environment that nodes use to find functions and
 * variables. The environment is static and replaced by every constructor, so the latest tree's
 * environment serves all nodes. ParseExpression swaps each variable's FullName for its Name and
 * strips spaces before parsing the root.
 */
using System;

namespace Zenlelio.Micro.Data.Controls
{
  public class ExpressionTree
  {
    private static Environment environment;
    private ExpressionNode root;

		public ExpressionTree()
		{
			environment = new Environment();
			Root = new ExpressionNode();
		}

		public ExpressionTree(string expression)
		{
			environment = new Environment();
			Root = new ExpressionNode(expression.Trim());
		}

		public static Environment Environment { get { return environment; } }

		public ExpressionNode Root { get { return root; } set { root = value; } }

		public BaseOperand Evaluate()
		{
			return Root.Evaluate();
		}

		public void SetExpression(string expression)
		{
			Root.Expression = expression;
		}

		public void ParseExpression()
		{
			string exp = Root.Expression;
			for (int i=0; i< Environment.Vars.Count; i++)
			{
				exp = exp.Replace(Environment.Vars[i].FullName, Environment.Vars[i].Name);
			}
			Root.Expression = exp.Replace(" ", "");
			Root.ParseExpression();
		}
	}
}
