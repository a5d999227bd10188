using System.Windows;
using System.Windows.Controls;

namespace Zenlelio.Micro.AIM.GUI
{
	/// <summary>
	/// Interaction logic for AimFcsOptionsControl.xaml
	/// </summary>
	public partial class AimFcsOptionsControl : UserControl
	{
		/// <summary>
		/// Loads the options layout from XAML.
		/// </summary>
		public AimFcsOptionsControl()
		{
			this.InitializeComponent();
		}
	}
}
