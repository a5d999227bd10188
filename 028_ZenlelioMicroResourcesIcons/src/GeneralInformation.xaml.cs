using System.Windows;
using System.Windows.Controls;

namespace Zenlelio.Micro.Resources.Icons {
	/// <summary>
	/// Interaction logic for GeneralInformation.xaml
	/// </summary>
	public partial class GeneralInformation : Viewbox
	{
		public GeneralInformation()
		{
			// As a Viewbox, the information drawing scales to the size the host assigns.
			this.InitializeComponent();
		}
	}
}
