using Zenlelio.Micro.Interface;
using System.Windows.Controls;
using Zenlelio.Micro.Resources.Icons;
using Zenlelio.Micro.Controls;
using Zenlelio.Micro.Scripting;

namespace Zenlelio.Micro.AIM.Viewer
{
  /// <summary>
  /// Interaction logic for AimImageViewerSideBySideControl.xaml
  /// </summary>
  public partial class AimImageViewerSideBySideControl : UserControl
  {
    /// <summary>
    /// Initializes a new instance of the <see cref="AimImageViewerSideBySideControl"/> class.
    /// </summary>
    public AimImageViewerSideBySideControl()
    {
      // The markup declares no content, so the side-by-side view starts empty.
      InitializeComponent();
    }
  }
}
