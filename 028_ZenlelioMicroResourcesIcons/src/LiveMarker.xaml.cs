using System.Windows;
using System.Windows.Controls;

namespace Zenlelio.Micro.Resources.Icons {
	/// <summary>
	/// Interaction logic for LiveMarker.xaml
	/// </summary>
	public partial class LiveMarker : Viewbox
	{
		public LiveMarker()
		{
			// As a Viewbox, the live marker drawing scales to the size it is given.
			this.InitializeComponent();
		}
	}
}
