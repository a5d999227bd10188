/*
 * Builds the control from its markup through InitializeComponent; the markup holds only an empty
 * Grid.
 */
using System.Windows;

namespace Zenlelio.Micro.SmartSetup.Controls
{
	/// <summary>
	/// Interaction logic for CrosstalkRatingControl.xaml
	/// </summary>
	public partial class CrosstalkRatingControl
	{
		public CrosstalkRatingControl()
		{
			this.InitializeComponent();
		}
	}
}
