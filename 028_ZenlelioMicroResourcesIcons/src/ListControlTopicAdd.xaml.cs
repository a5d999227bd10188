using System.Windows;
using System.Windows.Controls;

namespace Zenlelio.Micro.Resources.Icons
{
	/// <summary>
	/// Interaction logic for ListControlTopicAdd.xam
	/// </summary>
	public partial class ListControlTopicAdd
	{
		/// <summary>
		/// Base type is set in XAML; InitializeComponent loads the icon drawing.
		/// </summary>
		public ListControlTopicAdd()
		{
			this.InitializeComponent();
		}
	}
}
