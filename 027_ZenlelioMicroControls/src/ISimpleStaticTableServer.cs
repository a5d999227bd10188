/*
 * Read-only cell text, with no setter, for a static table cell.
 */
using System.Windows;

namespace Zenlelio.Micro.Controls
{
	public interface ISimpleStaticTableServer
	{
//	Cell text.
		string CellText{get;}
	}
}
