using System.Windows;
using System.Windows.Controls;

namespace Zenlelio.Micro.Resources.Icons
{
	/// <summary>
	/// Interaction logic for MiscellaneousPlayerStart.xam
	/// </summary>
	public partial class MiscellaneousPlayerStart : ContentControl
	{
		/// <summary>
		/// InitializeComponent loads the vector icon from XAML; without it the control stays empty.
		/// </summary>
		public MiscellaneousPlayerStart()
		{
			this.InitializeComponent();
		}
	}
}
