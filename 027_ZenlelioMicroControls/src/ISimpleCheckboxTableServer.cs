using System.Windows;

namespace Zenlelio.Micro.Controls
{
	/// <summary>
	/// Holds a checkbox cell's caption and its two-way checked state.
	/// </summary>
	public interface ISimpleCheckboxTableServer
	{
//	Toggle for the server.
		bool Checked{get;set;}
//	Caption for the checkbox.
		string Caption{get;}
	}
}
