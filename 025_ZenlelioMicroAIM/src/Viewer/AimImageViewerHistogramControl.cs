/*
 * A user control made entirely from its markup; the code only runs InitializeComponent in its
 * constructor.
 */
using System.Windows;
using System.Windows.Controls;
using Zenlelio.Micro.Controls;

namespace Zenlelio.Micro.AIM.Viewer
{
	/// <summary>
	/// Interaction logic for ImageViewerHistogramControl.xaml
	/// </summary>
	public partial class AimImageViewerHistogramControl : System.Windows.Controls.UserControl
	{
		public AimImageViewerHistogramControl()
		{			
			this.InitializeComponent();
		}		
	}
}
