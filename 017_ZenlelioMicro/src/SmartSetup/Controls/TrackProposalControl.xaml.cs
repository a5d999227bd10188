/*
 * Builds the control from its markup through InitializeComponent; the markup holds only an empty
 * Grid.
 */
using System.Windows;

namespace Zenlelio.Micro.SmartSetup.Controls
{
	/// <summary>
	/// Interaction logic for TrackProposalControl.xaml
	/// </summary>
	public partial class TrackProposalControl
	{
		public TrackProposalControl()
		{
			this.InitializeComponent();
		}
	}
}
