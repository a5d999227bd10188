namespace Zenlelio.Micro.AIM.GUI
{
  using System.Windows;
  using System.Windows.Controls;
  using System.Windows.Controls.Primitives;
  using Zenlelio.Micro.Controls;
  using Zenlelio.Micro.Resources.Icons;

  /// <summary>
  /// Interaction logic for AimFocusControl.xaml
  /// </summary>
  [ZisSupportsAdvancedMode(true)]
  [ZisSupportsInfo(false)]
  [ZisIcon(typeof(ToolheaderPosition))]
  public partial class AimFocusControl : UserControl
  {
    /// <summary>
    /// Initializes a new instance of the <see cref="AimFocusControl"/> class.
    /// </summary>
    public AimFocusControl()
    {
      // Builds the focus panel. Its attributes turn on advanced mode, turn off info and set the
      // position toolheader icon; everything else comes from the XAML.
      this.InitializeComponent();
    }
  }
}
