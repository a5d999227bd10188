/*
 * Marks a class as a calculator expression function, giving the name it is called by and its
 * parameter count.
 */
using System;

using Zenlelio.Micro;

namespace Zenlelio.Micro.Processing
{
	[AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = false)]
	public sealed class ExpressionCalculationFunctionAttribute : Attribute
	{
		public ExpressionCalculationFunctionAttribute(string functionName)
		{
			this.FunctionName = functionName;
		}

		public string FunctionName { get; set; }

		public int ParameterCount { get; set; }
	}
}
