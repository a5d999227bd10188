/*
 * A user control defined completely by its markup; the constructor only calls InitializeComponent
 * to build it.
 */
using System.Windows;
using Zenlelio.Micro.Controls;
using Zenlelio.Micro.Utilities;


namespace Zenlelio.Micro.AIM.Viewer
{
	/// <summary>
	/// Interaction logic for FcsCoincidenceView.xaml
	/// </summary>
	public partial class AimFcsCoincidenceViewControl : System.Windows.Controls.UserControl
	{
		public AimFcsCoincidenceViewControl()
		{						
			this.InitializeComponent();
		}
	}
}
