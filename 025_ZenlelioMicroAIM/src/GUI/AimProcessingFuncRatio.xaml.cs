using System.Windows.Controls;
using c = Zenlelio.Micro.AIM.ViewModel;

namespace Zenlelio.Micro.AIM.GUI
{
  /// <summary>
  /// Interaction logic for AimProcessingFuncRatio.xaml
  /// </summary>
  public partial class AimProcessingFuncRatio : UserControl
  {
    /// <summary>
    /// Initializes a new instance of the <see cref="AimProcessingFuncRatio"/> class.
    /// </summary>
    public AimProcessingFuncRatio()
    {
      // The markup holds only a converter resource, so the control starts with no visible content.
      InitializeComponent();
    }
  }
}
