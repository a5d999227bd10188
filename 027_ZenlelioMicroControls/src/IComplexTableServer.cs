using System;
using System.Windows;

namespace Zenlelio.Micro.Controls
{
	/// <summary>
	/// GetItem names the assembly and type to build; GetProperty is indexed up to NumberProperties.
	/// </summary>
	public interface IComplexTableServer
	{
//	Determine which object to build.
		bool GetItem(ref string Assembly, ref string Type);
//	Object properties.
		int NumberProperties{get;}
		Object GetProperty(int index, ref string Property);
	}
}
