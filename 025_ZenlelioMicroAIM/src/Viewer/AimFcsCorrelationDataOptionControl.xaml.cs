namespace Zenlelio.Micro.AIM.Viewer
{
  using System.Windows;
  using System.Windows.Controls;
  using Zenlelio.Micro.AIM.API.Datamodel;
  using Zenlelio.Micro.AIM.API.Datamodel.BlockModule.Imaging.FCS;
  using Zenlelio.Micro.AIM.API.Datamodel.DocumentModule;
  using Zenlelio.Micro.AIM.API.Device.ConfocalModule;  
  using Zenlelio.Micro.AIM.API.File;
  using Zenlelio.Micro.AIM.API.Service;
  using Zenlelio.Micro.AIM.API.View;
  using Zenlelio.Micro.AIM.API.View.BlockModule.FCS;
  using Zenlelio.Micro.AIM.API.View.BlockModule.FCS.Confocor;
  using Zenlelio.Micro.AIM.API.View.BlockModule.FCS.Fit;
  using Zenlelio.Micro.AIM.Base.DataModel;
  using ColorPalette = Zenlelio.Micro.AIM.API.Datamodel.ColorPalette;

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
