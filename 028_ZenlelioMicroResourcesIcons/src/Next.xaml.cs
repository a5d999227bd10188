using System.Windows;
using System.Windows.Controls;


namespace Zenlelio.Micro.Resources.Icons {
	/// <summary>
	/// Interaction logic for Next.xaml
	/// </summary>
	public partial class Next : Viewbox
	{
		public Next()
		{
			// As a Viewbox, the loaded arrow drawing scales to the space it is given.
			this.InitializeComponent();
		}
	}
}
