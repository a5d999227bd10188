using System.Windows;
using System.Windows.Controls;

namespace Zenlelio.Micro.Resources.Icons
{
	/// <summary>
	/// Interaction logic for OverlayHorizontalRange.xam
	/// </summary>
	public partial class OverlayHorizontalRange : UserControl
	{
		/// <summary>
		/// InitializeComponent loads the overlay icon drawing defined in XAML.
		/// </summary>
		public OverlayHorizontalRange()
		{
			this.InitializeComponent();
		}
	}
}
