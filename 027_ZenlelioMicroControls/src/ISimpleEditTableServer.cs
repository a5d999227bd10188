using System.Windows;

namespace Zenlelio.Micro.Controls
{
	/// <summary>
	/// The edit cell reads and writes text under line and length limits; selection is given as a
	/// start and a length.
	/// </summary>
	public interface ISimpleEditTableServer
	{
//	Cell text.
		string CellText{get;set;}
//	Maximum number of lines in a multi-line edit field.
		int MaxLines{get;}
//	Maximum number of characters allowed in the edit field.
		int MaxLength{get;}
//	Selection range.
		int SelectionStart{get;}
		int SelectionLength{get;}
//	Alignment of text.
		TextAlignment TextAlignment{get;}
	}
}
