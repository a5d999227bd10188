/*
 * Code-behind for an ocular light source panel defined in XAML; the class adds nothing beyond
 * loading the markup on construction.
 */
using Zenlelio.Micro.Acquisition.ViewModels;
using Zenlelio.Micro.CoreControls;
using System.Windows;

namespace Zenlelio.Micro.Acquisition.Controls
{
  /// <summary>
  /// Interaction logic for OcularLightSourceControl.xaml
  /// </summary>
  public partial class OcularLightSourceControl : ExtendedUserControl
  {
    public OcularLightSourceControl()
    {
      this.InitializeComponent();
    }
  }
}
