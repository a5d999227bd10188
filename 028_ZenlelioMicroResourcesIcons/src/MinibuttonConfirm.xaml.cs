using System.Windows;
using System.Windows.Controls;

namespace Zenlelio.Micro.Resources.Icons {
	/// <summary>
	/// Interaction logic for MinibuttonConfirm.xaml
	/// </summary>
	public partial class MinibuttonConfirm : Button {

		public MinibuttonConfirm()
		{
			// Derives from Button, so clicks and commands still work while the layout supplies the
			// drawing.
			this.InitializeComponent();
		}

	}
}
