using System.Windows;
using System.Windows.Controls;
using Zenlelio.Micro.AIM.API.Presentation;
using Zenlelio.Micro.AIM.API.Service;
using Zenlelio.Micro.AIM.Service;

namespace Zenlelio.Micro.AIM.Viewer
{
  public partial class AimImageViewerBlockHistogram : UserControl
  {
    /// <summary>
    /// Builds the histogram panel from its XAML; the markup holds its layout.
    /// </summary>
    public AimImageViewerBlockHistogram()
    {
      this.InitializeComponent();
    }    
  }
}
