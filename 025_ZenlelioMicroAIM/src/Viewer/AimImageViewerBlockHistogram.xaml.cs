/*
 * Code-behind that only builds this control from its XAML.
 */
using System.Windows;
using System.Windows.Controls;

namespace Zenlelio.Micro.AIM.Viewer
{
  public partial class AimImageViewerBlockHistogram : UserControl
  {
    public AimImageViewerBlockHistogram()
    {
      this.InitializeComponent();
    }    
  }
}
