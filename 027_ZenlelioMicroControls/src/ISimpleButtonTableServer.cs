using System.Windows;

namespace Zenlelio.Micro.Controls
{
	/// <summary>
	/// Supplies the caption of a button cell and runs its command.
	/// </summary>
	public interface ISimpleButtonTableServer
	{
//	Fire the button.
		void ExecuteCommand();
//	Button caption.
		string ButtonCaption{get;}
	}
}
