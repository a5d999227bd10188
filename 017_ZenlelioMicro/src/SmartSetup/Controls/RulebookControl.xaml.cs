/*
 * Builds the control from its markup through InitializeComponent; the markup holds only an empty
 * Grid.
 */
using System.Windows;

namespace Zenlelio.Micro.SmartSetup.Controls
{
	/// <summary>
	/// Interaction logic for RulebookControl.xaml
	/// </summary>
	public partial class RulebookControl
	{
		public RulebookControl()
		{
			this.InitializeComponent();
		}
	}
}
