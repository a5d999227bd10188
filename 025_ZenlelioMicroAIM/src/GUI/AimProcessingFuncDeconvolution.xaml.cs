/*
 * Code-behind that does nothing except build this user control's XAML content when it is
 * constructed.
 */
using System.Windows;
using System.Windows.Controls;

namespace Zenlelio.Micro.AIM.GUI
{
  /// <summary>
  /// Interaction logic for AimProcessingFuncDeconvolution.xaml
  /// </summary>
  public partial class AimProcessingFuncDeconvolution : UserControl
  {
    public AimProcessingFuncDeconvolution()
    {
      this.InitializeComponent();
    }
  }
}
