using System.Windows.Controls;
using Zenlelio.Micro.Controls;
using Zenlelio.Micro.AIM.ViewModel;
using Zenlelio.Micro.Context;
using Zenlelio.Micro.Interface;
using Zenlelio.Micro.Logging;

namespace Zenlelio.Micro.AIM
{
	/// <summary>
	/// Interaction logic for AimMicroscopeModeControl.xaml
	/// </summary>
	public partial class AimMicroscopeModeControl : UserControl
	{
		public AimMicroscopeModeControl()
		{
			// The markup declares no content, so the mode selector starts empty.
			this.InitializeComponent();
		}
	}

}
