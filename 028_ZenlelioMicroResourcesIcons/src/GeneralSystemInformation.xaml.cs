using System.Windows;
using System.Windows.Controls;

namespace Zenlelio.Micro.Resources.Icons
{
	/// <summary>
	/// Interaction logic for GeneralSystemInformation.xam
	/// </summary>
	public partial class GeneralSystemInformation : ContentControl
	{
		/// <summary>
		/// ContentControl base; InitializeComponent loads the icon content from XAML.
		/// </summary>
		public GeneralSystemInformation()
		{
			this.InitializeComponent();
		}
	}
}
