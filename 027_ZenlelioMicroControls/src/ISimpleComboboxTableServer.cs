using System;
using System.Windows;

namespace Zenlelio.Micro.Controls
{
	/// <summary>
	/// The entry count bounds GetItemText; the selection is an index into the same entries.
	/// </summary>
	public interface ISimpleComboboxTableServer
	{
//		Number of items.
		int NumberComboboxEntries{get;}
//		Get an item.
		string GetItemText(int Index);
//		Current selection.
		int ComboboxSelection{get;set;}
	}
}
