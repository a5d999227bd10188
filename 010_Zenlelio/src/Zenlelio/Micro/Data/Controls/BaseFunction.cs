/*
 * Defines the attribute that names an expression function and the abstract base that all functions
 * derive from. Name reads FunctionName from the attribute on the concrete class through
 * reflection, so a subclass without the attribute makes Name throw a NullReferenceException.
 * ExpressionNode fills Params with one node per argument while parsing a call, and Calculate
 * evaluates those nodes.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

namespace Zenlelio.Micro.Data.Controls
{
  public sealed class ExpressionCalulationFunctionAttribute : Attribute
  {
    private string functionName;
    private string paramTypes;
    private string paramNames;
    private string description;

    public ExpressionCalulationFunctionAttribute(string functionName)
    {
      this.functionName = functionName;
    }

    public string FunctionName { get { return functionName; } set { functionName = value; } }
    public string ParamTypes { get { return paramTypes; } set { paramTypes = value; } }
    public string ParamNames { get { return paramNames; } set { paramNames = value; } }
    public string Description { get { return description; } set { description = value; } }
  }

	/// <summary>
	/// Implementation of an expression function class. A concrete should derive from this class.
	/// </summary>
	public abstract class BaseFunction
	{
		protected BaseFunction()
		{
			parList = null;
		}

		abstract public BaseOperand Calculate();
		public string Name { get { return ((ExpressionCalulationFunctionAttribute)Attribute.GetCustomAttribute(GetType(), typeof(ExpressionCalulationFunctionAttribute))).FunctionName; } }
		public List<ExpressionNode> Params
		{
			get { return parList; }
			set { parList = value; }
		}

		private List<ExpressionNode> parList;
	}
}
