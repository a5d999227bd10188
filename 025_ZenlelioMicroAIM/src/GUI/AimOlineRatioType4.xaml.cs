namespace Zenlelio.Micro.AIM.GUI
{
  using System.Windows;
  using System.Windows.Controls;

  /// <summary>
  /// Interaction logic for AimOlineRatioType4.xaml
  /// </summary>
  public partial class AimOlineRatioType4 : UserControl
  {
    /// <summary>
    /// Initializes a new instance of the <see cref="AimOlineRatioType4"/> class.
    /// </summary>
    public AimOlineRatioType4()
    {
      // Builds the ratio panel from its XAML; all logic lives in the markup and its bindings, so
      // nothing else is set up here.
      this.InitializeComponent();     
    }
  }
}
