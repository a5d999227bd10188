/*
 * Code-behind for the slide scanner's fluorescence shading correction step. It loads its XAML
 * layout and always registers with the object observer, without checking the UI tracking switch.
 */
using System.Windows.Controls;
using Zenlelio.Micro.CoreControls;
using Zenlelio.Micro.Diagnostics;

namespace Zenlelio.Micro.Acquisition.Controls
{
  /// <summary>
  /// Code behind class for an UserControl to configure fluorescence shading correction in the slide scanner. 
  /// </summary>
  public partial class SlideScannerFlouShadingStepControl : ExtendedUserControl
  {
    /// <summary>
    /// Creates a new instance of the class.
    /// </summary>
    public SlideScannerFlouShadingStepControl()
    {
      this.InitializeComponent();

      ObjectObserver.Instance.Register(this); //Tracking because of a memory leak. 
    }
  }
}
