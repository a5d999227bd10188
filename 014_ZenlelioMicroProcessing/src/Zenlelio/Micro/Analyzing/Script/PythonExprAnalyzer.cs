/*
 * Collects Python assignments of a literal value from a parsed script, keeping one entry per
 * variable name with the text of its value and its source span. The caller builds the analyzer on
 * a PythonAst, calls Analyze, and then reads AssignmentLine. The list persists across Analyze
 * calls, so a name seen again updates its entry in place instead of adding another.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using IronPython.Compiler.Ast;
using Zenlelio.Micro.Analyzing.Regions;

namespace Zenlelio.Micro.Analyzing.Script
{
	/// <summary>
	/// Python コードを解釈するクラス。
	/// </summary>
	public class PythonExprAnalyzer : PythonWalker
	{
		#region fields ...
		// class members

		private PythonAst ast;

		// instance members

		private List<AssignmentNode> vars = new List<AssignmentNode>();

		#endregion

		#region public methods ...


		/// <summary>
		/// Python再定義用のデータ (ex. a=3)
		/// </summary>
		public List<AssignmentNode> AssignmentLine
		{
			get
			{
				return vars;
			}
		}

		// constructor
		public PythonExprAnalyzer(PythonAst ast)
		{
			this.ast = ast;
		}

		// 解析します
		public void Analyze()
		{
			// The cast assumes the parsed body is a SuiteStatement; any other body, or a null ast,
			// throws here.
			var suiteStatement = ast.Body as SuiteStatement;
			suiteStatement.Walk(this);
		}

		#endregion

		#region overloading ...

		#region override PythonWalker members

		public override bool Walk(AssignmentStatement node)
		{
			var names = node.Left;
			var assignNode = node.Right as ConstantExpression;
			// Only one plain name on the left is accepted. "a = b = 3" has two targets and "a, b =
			// 1, 2" has a tuple target, so both are skipped, as is any right side that is not a
			// literal. Returning false also stops the walker from entering the statement.
			if (names.Count != 1)
				return false;

			var nameNode = names[0] as NameExpression;
			if (nameNode == null)
				return false;

			if (assignNode == null)
				return false;

			string varName = nameNode.Name;

			Type type = null;
			string valueText = string.Empty;

			object val = assignNode.Value;
			if (val == null)
			{
				valueText = "null";
			}
			else
			{
				type = val.GetType();
				// Strings become verbatim C# literals, so a = "x" gives @"x". Numbers use
				// ToString, so a = 3 gives 3.
				if (type == typeof(string)) valueText += "@\"" + val.ToString().Replace("\"", "\"\"") + "\"";
				else valueText += Convert.ToString(val, CultureInfo.InvariantCulture);
			}

			// 解析したアサイメントのリストを作成する
			PythonScripter scripter1 = FeatureManager.Instance.Scripter as PythonScripter;
			if (scripter1 == null)
				return false;

			object obj;
			scripter1.PythonEngine.Runtime.Globals.TryGetVariable(varName, out obj);

			// find exist AssignmentNode and override.
			bool find = false;
			foreach (AssignmentNode n in vars)
			{
				if (n.VarName == varName)
				{
					find = true;
					n.ValueText = valueText;
					n.StartPos = node.Start.Index;
					n.EndPos = node.End.Index;
				}
			}


			// New entries are made only for int and double values. A string or None assignment
			// only updates an existing entry of the same name.
			if (!find)
			{
				if (type == typeof(int) || type == typeof(double))
				{
					// not found. add new node.
					AssignmentNode n = new AssignmentNode(varName, valueText, node.Start.Index, node.End.Index);
					vars.Add(n);
				}
			}

			return true;
		}

		#endregion

		#endregion
		public class AssignmentNode
		{
			internal AssignmentNode(string varName, string valueText, int startPos, int endPos)
			{
				VarName = varName;
				ValueText = valueText;
				StartPos = startPos;
				EndPos=endPos;
			}
			/// <summary>
			/// 変数名
			/// </summary>
			public string VarName { get; set; }
			/// <summary>
			/// 変数の値
			/// </summary>
			public string ValueText { get; set; }
			/// <summary>
			/// AST中の開始位置
			/// </summary>
			public int StartPos { get; set; }
			/// <summary>
			/// AST中の終了位置
			/// </summary>
			public int EndPos { get; set; }
		}
	}
}
