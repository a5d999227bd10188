using System.Windows;

namespace Zenlelio.Micro.Controls
{
	/// <summary>
	/// Reports whether a cell is enabled and whether it may be edited.
	/// </summary>
	public interface IItemStateServer
	{
//	Explicity enable or disable the item.
		bool IsEnabled{get;}
//	Make the item read - only.
		bool IsReadOnly{get;}
	}
}
