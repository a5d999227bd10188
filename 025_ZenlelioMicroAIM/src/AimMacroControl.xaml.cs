using System.Windows.Controls;

namespace Zenlelio.Micro.AIM
{
	/// <summary>
	/// Interaction logic for AimMacroControl.xaml
	/// </summary>
	public partial class AimMacroControl : UserControl
	{
		/// <summary>
		/// The markup declares no content, so the control starts empty.
		/// </summary>
		public AimMacroControl()
		{
			this.InitializeComponent();
		}
	}

}
