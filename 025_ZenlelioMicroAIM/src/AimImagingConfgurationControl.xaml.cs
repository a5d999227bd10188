using System.Windows;
using System.Windows.Controls;

namespace Zenlelio.Micro.AIM
{
	/// <summary>
	/// Interaction logic for AimImagingConfgurationControl.xaml
	/// </summary>
	public partial class AimImagingConfgurationControl : UserControl
	{
		/// <summary>
		/// Loads the imaging configuration layout from XAML.
		/// </summary>
		public AimImagingConfgurationControl()
		{
			this.InitializeComponent();
		}
	}
}
