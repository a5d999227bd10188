/*
 * A user control built solely from its markup; its constructor only loads that markup.
 */
using System.Windows;
using System.Windows.Controls;

namespace Zenlelio.Micro.AIM.GUI
{
	/// <summary>
	/// Interaction logic for PathOfLightOcularConfig.xaml
	/// </summary>
	public partial class AimPathOfLightOcularConfig : System.Windows.Controls.UserControl
	{
		public AimPathOfLightOcularConfig()
		{						
			this.InitializeComponent();
		}
	}
}
