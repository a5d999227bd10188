/*
 * Declares a single assembly-level attribute holding one string, fixed by its constructor.
 */
using System;

namespace Zenlelio.Micro
{
	[AttributeUsage(AttributeTargets.Assembly, AllowMultiple = false)]
	public class ApplicationUdiAttribute : Attribute
	{
		public ApplicationUdiAttribute(string val)
		{
			Value = val;
		}

		public string Value
		{
			get;
			private set;
		}
	}
}
