using System.Windows.Controls;
using System.Windows;
using Zenlelio.Micro.Interface;

namespace Zenlelio.Micro.Controls
{
	/// <summary>
	/// A table column.
	/// </summary>
	public class ObbevikTableColumn : GridViewColumn
	{
		/// <returns>Constructor.</returns>
		public ObbevikTableColumn()
		{
		}
	}
}
