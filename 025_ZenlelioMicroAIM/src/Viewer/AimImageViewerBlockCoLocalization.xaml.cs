/*
 * Plain UserControl whose constructor only loads the XAML layout.
 */
namespace Zenlelio.Micro.AIM.Viewer;

using System.Windows.Controls;
using Zenlelio.Micro.AIM;

public partial class AimImageViewerBlockCoLocalization : UserControl
{
	public AimImageViewerBlockCoLocalization()
	{
		InitializeComponent();
	}
}
