namespace Zenlelio.Micro.AIM.GUI
{
  using System.Windows;
  using System.Windows.Controls;

  /// <summary>
  /// Interaction logic for AimOptionsControl.xaml
  /// </summary>
  public partial class AimOptionsControl : UserControl
  {
    /// <summary>
    /// Builds the options panel from its XAML.
    /// </summary>
    public AimOptionsControl()
    {
      this.InitializeComponent();
    }
  }
}
