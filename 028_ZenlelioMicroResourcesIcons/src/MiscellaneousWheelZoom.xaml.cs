using System.Windows;
using System.Windows.Controls;

namespace Zenlelio.Micro.Resources.Icons
{
	/// <summary>
	/// Interaction logic for MiscellaneousWheelZoom.xam
	/// </summary>
	public partial class MiscellaneousWheelZoom : ContentControl
	{
		/// <summary>
		/// ContentControl base; InitializeComponent loads the icon defined in XAML.
		/// </summary>
		public MiscellaneousWheelZoom()
		{
			this.InitializeComponent();
		}
	}
}
