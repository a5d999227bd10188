/*
 * An empty view with no logic of its own; the constructor only loads its markup, which declares no
 * content.
 */
using System.Windows;
using Zenlelio.Micro.CoreControls;

namespace Zenlelio.Micro.Acquisition.Controls
{
	/// <summary>
	/// Interaction logic for TrackDeviceControl.xaml
	/// </summary>
	public partial class TrackDeviceControl : ExtendedUserControl
	{
		public TrackDeviceControl()
		{
			InitializeComponent();
		}
	}
}
