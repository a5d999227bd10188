namespace Zenlelio.Micro.AIM.Viewer
{
  using System.Windows;
  using System.Windows.Controls;

  /// <summary>
  /// Interaction logic for AimFcsCorrelationDataOptionControl.xaml
  /// </summary>
  public partial class AimFcsCorrelationDataOptionControl : UserControl
  {
    /// <summary>
    /// Initializes a new instance of the <see cref="AimFcsCorrelationDataOptionControl"/> class.
    /// </summary>
    public AimFcsCorrelationDataOptionControl()
    {
      // Builds the correlation data options panel from its XAML. Its layout, bindings and color
      // palette use are all declared in the markup, not in this code.
      this.InitializeComponent();
    }
  }
}
