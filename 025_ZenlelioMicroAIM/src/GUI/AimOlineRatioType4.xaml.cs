namespace Zenlelio.Micro.AIM.GUI
{
  using System.Windows;
  using System.Windows.Controls;
  using Zenlelio.Micro.AIM.API.Datamodel;
  using Zenlelio.Micro.AIM.API.Device;
  using Zenlelio.Micro.AIM.API.View;
  using Zenlelio.Micro.AIM.Resources;
  using Zenlelio.Micro.AIM.Resources.Language;
  using Zenlelio.Micro.AIM.Service;
  using Zenlelio.Micro.AIM.Service.Base;
  using Zenlelio.Micro.CLR;
  using Zenlelio.Micro.UI.Extensibility.Base;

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
