using System.Windows;
using System.Windows.Controls;

namespace Zenlelio.Micro.Resources.Icons {
	/// <summary>
	/// Interaction logic for ReflectedLightFieldstop.xaml
	/// </summary>
	public partial class ReflectedLightFieldstop : Viewbox
	{
		public ReflectedLightFieldstop()
		{
			// As a Viewbox, the loaded drawing scales uniformly to whatever size it is given.
			this.InitializeComponent();
		}
	}
}
