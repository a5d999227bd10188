/*
 * Holds the text and line grids plus an opacity slider limited to 0 through 1. The code only loads
 * the XAML.
 */
using System.Windows;
using System.Windows.Controls;
using Zenlelio.Micro.CoreControls;

namespace CyriTix.Controls
{
  /// <summary>
  /// Interaction logic for ImageOverlayAppearanceOptionsControl.xaml
  /// </summary>
  public partial class ImageOverlayAppearanceOptionsControl : ExtendedUserControl
  {
    public ImageOverlayAppearanceOptionsControl()
    {
      this.InitializeComponent();
    }
  }
}
