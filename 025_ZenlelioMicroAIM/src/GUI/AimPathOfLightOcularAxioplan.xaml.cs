using System.Windows;
using System.Windows.Controls;

namespace Zenlelio.Micro.AIM.GUI
{
	/// <summary>
	/// Interaction logic for AimPathOfLightOcularAxioplan.xaml
	/// </summary>
	public partial class AimPathOfLightOcularAxioplan : UserControl
	{
		/// <summary>
		/// Loads the ocular beam path layout from XAML.
		/// </summary>
		public AimPathOfLightOcularAxioplan()
		{
			this.InitializeComponent();
		}
	}
}
