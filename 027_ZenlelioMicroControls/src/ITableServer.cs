using System;
using System.Windows;
using System.Windows.Media;

namespace Zenlelio.Micro.Controls
{
	/// <summary>
	/// Describes the table's size, the current cell with its span, layout, colors and kind, and the
	/// events that signal changes.
	/// </summary>
	public interface ITableServer
	{
//	The dimensions of the table.
		int NumberColumns{get;}
		int NumberRows{get;}
//	Current column and row.
		int CurrentColumn{get;set;}
		int CurrentRow{get;set;}
//	Column span and row span.
		int ColumnSpan{get;}
		int RowSpan{get;}
//	Layout for the row and the current column.
		GridLength CurrentColumnWidth{get;}
		GridLength CurrentRowHeight{get;}
//	Colors for the current row and column.
		Brush CurrentBackground{get;}
		Brush CurrentForeground{get;}
//	Type of the item.
		bool IsStatic{get;}
		bool IsComplex{get;}
		bool IsEdit{get;}
		bool IsCheckbox{get;}
		bool IsComboBox{get;}
		bool IsButton{get;}
		bool IsFocused{get;}

//	Notification events.
		event EventHandler CellChanged;
		event EventHandler TableChanged;
		event EventHandler SelectionChanged;
	}
}
