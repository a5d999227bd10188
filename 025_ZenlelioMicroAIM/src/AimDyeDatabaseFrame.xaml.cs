using System.Windows;
using System.Windows.Controls;

namespace Zenlelio.Micro.AIM
{
	/// <summary>
	/// Interaction logic for AimDyeDatabaseFrame.xaml
	/// </summary>
	public partial class AimDyeDatabaseFrame : UserControl
	{
		/// <summary>
		/// Loads the dye database layout from XAML.
		/// </summary>
		public AimDyeDatabaseFrame()
		{
			this.InitializeComponent();
		}
	}
}
