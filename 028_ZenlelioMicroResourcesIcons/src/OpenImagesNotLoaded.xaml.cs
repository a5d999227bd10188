using System.Windows;
using System.Windows.Controls;

namespace Zenlelio.Micro.Resources.Icons
{
	/// <summary>
	/// Interaction logic for OpenImagesNotLoaded.xam
	/// </summary>
	public partial class OpenImagesNotLoaded
	{
		/// <summary>
		/// The base type comes from the XAML part; InitializeComponent loads the icon.
		/// </summary>
		public OpenImagesNotLoaded()
		{
			this.InitializeComponent();
		}
	}
}
