using System.Windows;
using System.Windows.Controls;

namespace Zenlelio.Micro.Resources.Icons
{
	/// <summary>
	/// Interaction logic for MiscellaneousOuterZoom.xam
	/// </summary>
	public partial class MiscellaneousOuterZoom : ContentControl
	{
		/// <summary>
		/// ContentControl base; the icon exists only after InitializeComponent runs.
		/// </summary>
		public MiscellaneousOuterZoom()
		{
			this.InitializeComponent();
		}
	}
}
