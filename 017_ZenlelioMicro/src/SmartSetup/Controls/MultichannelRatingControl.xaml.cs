/*
 * Builds the control from its markup through InitializeComponent; the markup holds only an empty
 * Grid.
 */
using System.Windows;

namespace Zenlelio.Micro.SmartSetup.Controls
{
	/// <summary>
	/// Interaction logic for MultichannelRatingControl.xaml
	/// </summary>
	public partial class MultichannelRatingControl
	{
		public MultichannelRatingControl()
		{
			this.InitializeComponent();
		}
	}
}
