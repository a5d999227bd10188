/*
 * A user control whose content comes only from its markup, loaded by InitializeComponent when the
 * control is constructed.
 */
using System.Windows;
using System.Windows.Controls;
using Zenlelio.Micro.Controls;
using Zenlelio.Micro.Utilities;

namespace Zenlelio.Micro.AIM.Viewer
{
	/// <summary>
	/// Interaction logic for ImageViewerSplitTxControl.xaml
	/// </summary>
	public partial class AimImageViewerSplitTxControl : System.Windows.Controls.UserControl
	{
		public AimImageViewerSplitTxControl()
		{			
			this.InitializeComponent();
		}
	}
}
