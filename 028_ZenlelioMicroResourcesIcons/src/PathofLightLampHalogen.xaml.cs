using System.Windows;
using System.Windows.Controls;

namespace Zenlelio.Micro.Resources.Icons
{
	//Interaction logic for PathofLightLampHalogen.xam
	public partial class PathofLightLampHalogen : UserControl
	{
		/// <summary>
		/// InitializeComponent loads the XAML drawing, so this control shows nothing without that
		/// call.
		/// </summary>
		public PathofLightLampHalogen()
		{
			this.InitializeComponent();
		}
	}
}
