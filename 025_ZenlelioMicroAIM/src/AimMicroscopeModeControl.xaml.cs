/*
 * WPF user control whose layout comes from its XAML; the code-behind only loads that markup.
 */
using System.Windows.Controls;
using Zenlelio.Micro.Controls;
using Zenlelio.Micro.Interface;

namespace Zenlelio.Micro.AIM
{
	/// <summary>
	/// Interaction logic for AimMicroscopeModeControl.xaml
	/// </summary>
	public partial class AimMicroscopeModeControl : UserControl
	{
		public AimMicroscopeModeControl()
		{
			this.InitializeComponent();
		}
	}

}
