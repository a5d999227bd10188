namespace Zenlelio.Micro.AIM.GUI
{
  using System.Diagnostics.CodeAnalysis;
  using System.Windows;
  using System.Windows.Controls;
  using System.Windows.Controls.Primitives;
  using Zenlelio.Micro.Controls;
  using Zenlelio.Micro.Resources.Icons;

  /// <summary>
  /// Interaction logic for AimFcsMeasureControl.xaml
  /// </summary>
  [ZisSupportsAdvancedMode(true)]
  [ZisSupportsInfo(false)]
  [ZisIcon(typeof(ToolheaderMeasure))]
  public partial class AimFcsMeasureControl : System.Windows.Controls.UserControl
  {
    /// <summary>
    /// Initializes a new instance of the <see cref="AimFcsMeasureControl"/> class.
    /// </summary>
    public AimFcsMeasureControl()
    {
      // Builds the correlation measurement panel. Its attributes turn on advanced mode, turn off
      // info and set the measure toolheader icon.
      this.InitializeComponent();
    }
  }
}
