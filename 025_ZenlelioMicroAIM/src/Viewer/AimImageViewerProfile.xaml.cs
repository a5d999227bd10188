/*
 * Viewer user control with no logic in code-behind; the constructor calls InitializeComponent,
 * which must run before named elements exist.
 */
using System.Windows.Controls;
using Zenlelio.Micro.Interface;
using Zenlelio.Micro.Controls;
using Zenlelio.Micro.Scripting;
using Zenlelio.Micro.Resources.Icons;

namespace Zenlelio.Micro.AIM.Viewer
{
	/// <summary>
	/// Interaction logic for AimImageViewerProfile.xaml
	/// </summary>
	public partial class AimImageViewerProfile : UserControl
	{
		public AimImageViewerProfile()
		{
			this.InitializeComponent();
		}
	}

}
