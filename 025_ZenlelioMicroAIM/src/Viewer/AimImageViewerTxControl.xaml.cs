/*
 * Code-behind whose constructor only loads this control's XAML content.
 */
using System.Windows;
using System.Windows.Controls;

namespace Zenlelio.Micro.AIM.Viewer
{
  public partial class AimImageViewerTxControl : UserControl
  {
    public AimImageViewerTxControl()
    {
      InitializeComponent();
    }
  }
}
