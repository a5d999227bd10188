/*
 * WPF content control whose appearance comes wholly from its XAML, which InitializeComponent loads
 * on construction.
 */
using System.Windows;
using System.Windows.Controls;

namespace Zenlelio.Micro.Resources.Icons {
	/// <summary>
	/// Interaction logic for PathofLightSelectorSwitch0_100.xaml
	/// </summary>
	public partial class PathofLightSelectorSwitch0_100 : ContentControl
	{
		public PathofLightSelectorSwitch0_100()
		{
			this.InitializeComponent();
		}
	}
}
