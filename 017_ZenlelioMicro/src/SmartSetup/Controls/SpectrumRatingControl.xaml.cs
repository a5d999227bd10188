/*
 * Builds the control from its markup through InitializeComponent; that markup is an
 * ExtendedUserControl holding only an empty Grid.
 */
using System.Windows;
using System.Windows.Controls;

namespace Zenlelio.Micro.SmartSetup.Controls
{
	/// <summary>
	/// Interaction logic for SpectrumRatingControl.xaml
	/// </summary>
	public partial class SpectrumRatingControl
	{
		public SpectrumRatingControl()
		{
			this.InitializeComponent();
		}
	}
}
