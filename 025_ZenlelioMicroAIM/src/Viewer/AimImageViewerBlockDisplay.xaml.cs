/*
 * Viewer control whose code-behind holds just a constructor; InitializeComponent builds the visual
 * tree from the XAML markup.
 */
using System.Windows.Controls;
using Zenlelio.Micro.Interface;
using Zenlelio.Micro.Controls;
using Zenlelio.Micro.Resources.Icons;


namespace Zenlelio.Micro.AIM.Viewer
{
	/// <summary>
	/// Interaction logic for AimImageViewerBlockDisplay.xaml
	/// </summary>
  public partial class AimImageViewerBlockDisplay : UserControl
	{
		public AimImageViewerBlockDisplay()
		{
			this.InitializeComponent();
		}

	}

}
