/*
 * Code-behind whose constructor only initializes the user control from its XAML definition.
 */
namespace Zenlelio.Micro.AIM.GUI
{
  using System.Windows;
  using System.Windows.Controls;

  /// <summary>
  /// Interaction logic for AimProcessingFuncUnmixing.xaml
  /// </summary>
  public partial class AimProcessingFuncUnmixing : UserControl
  {
    public AimProcessingFuncUnmixing()
    {
      this.InitializeComponent();
    }    
  }
}
