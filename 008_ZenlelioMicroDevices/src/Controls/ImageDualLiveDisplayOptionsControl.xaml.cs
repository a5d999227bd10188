/*
 * Holds only the generated XAML initialization on top of ExtendedUserControl; its markup defines
 * no content of its own.
 */
using System.Windows.Controls;
using Zenlelio.Micro.CoreControls;
namespace Zenlelio.Micro.Devices.Controls
{
  /// <summary>
  /// Interaction logic for ImageDualLiveDisplayOptionsControl.xaml
  /// </summary>
  public partial class ImageDualLiveDisplayOptionsControl : Zenlelio.Micro.CoreControls.ExtendedUserControl
  {
    public ImageDualLiveDisplayOptionsControl()
      : base()
    {
      this.InitializeComponent();
    }
  }
}
