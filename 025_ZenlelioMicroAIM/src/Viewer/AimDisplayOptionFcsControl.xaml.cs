/*
 * User control with no members beyond its constructor, which loads the XAML markup that defines
 * its visual content.
 */
using System.Windows.Controls;
using Zenlelio.Micro.Interface;
using Zenlelio.Micro.Resources.Icons;
using Zenlelio.Micro.Controls;


namespace Zenlelio.Micro.AIM.Viewer
{
	/// <summary>
	/// Interaction logic for AimDisplayOptionFcsControl.xaml
	/// </summary>
	public partial class AimDisplayOptionFcsControl : UserControl
	{
		public AimDisplayOptionFcsControl()
		{
			this.InitializeComponent();
		}

	}

}
