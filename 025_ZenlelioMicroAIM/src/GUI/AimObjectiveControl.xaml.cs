using System.Windows.Controls;


namespace Zenlelio.Micro.AIM.GUI
{
  /// <summary>
  /// Interaction logic for AimObjectiveControl.xaml
  /// </summary>
  public partial class AimObjectiveControl : UserControl
  {
    public AimObjectiveControl()
    {
      // The markup declares no content, so the control starts empty.
      InitializeComponent();
    }
  }
}
