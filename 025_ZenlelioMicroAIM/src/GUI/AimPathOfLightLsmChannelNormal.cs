/*
 * A user control whose whole content and behaviour come from its markup through
 * InitializeComponent; the code adds nothing else.
 */
using System.Windows;
using System.Windows.Controls;

using Zenlelio.Micro.AIM;
using Zenlelio.Micro.UI;
using Zenlelio.Micro;
using Zenlelio.Micro.Controls;

namespace Zenlelio.Micro.AIM.GUI
{
	/// <summary>
	/// Interaction logic for PathOfLightLsmChannelNormal.xaml
	/// </summary>
	public partial class AimPathOfLightLsmChannelNormal : System.Windows.Controls.UserControl
	{
		public AimPathOfLightLsmChannelNormal()
		{
			this.InitializeComponent();
		}

    }

}
