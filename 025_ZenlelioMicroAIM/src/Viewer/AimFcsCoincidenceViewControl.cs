using System.Windows;
using Zenlelio.Micro.CLA.Data;
using Zenlelio.Micro.CLA.Data.Physics;
using Zenlelio.Micro.CLA.Data.Physics.FcsMeasurement;
using Zenlelio.Micro.Controls;
using Zenlelio.Micro.FcsData;
using Zenlelio.Micro.ImageUI;
using Zenlelio.Micro.ImageUI.Service;
using Zenlelio.Micro.Usa.DataFormats;
using Zenlelio.Micro.Utilities;


namespace Zenlelio.Micro.AIM.Viewer
{
	/// <summary>
	/// Interaction logic for FcsCoincidenceView.xaml
	/// </summary>
	public partial class AimFcsCoincidenceViewControl : System.Windows.Controls.UserControl
	{
		/// <summary>
		/// Holds no logic of its own; the coincidence view is defined entirely in its XAML.
		/// </summary>
		public AimFcsCoincidenceViewControl()
		{						
			this.InitializeComponent();
		}
	}
}
