using System.Windows;
using System.Windows.Controls;

namespace Zenlelio.Micro.AIM.GUI
{
	/// <summary>
	/// Interaction logic for ProcessingShift.xaml
	/// </summary>

	public partial class AimProcessingShift : System.Windows.Controls.UserControl
	{
		/// <summary>
		/// Loads the XAML for the shift processing panel.
		/// </summary>
		public AimProcessingShift()
		{
			this.InitializeComponent();
		}
	}
}
