using System.Windows;
using Zenlelio.Micro.Controls;


namespace Zenlelio.Micro.AIM
{
	/// <summary>
	/// Interaction logic for SimpleInputFrame.xaml
	/// </summary>
	public partial class AimSimpleInputFrame : System.Windows.Controls.UserControl
	{
		/// <summary>
		/// The input layout is defined in the XAML.
		/// </summary>
		public AimSimpleInputFrame()
		{
			this.InitializeComponent();
		}
	}
}
