using System.Windows;
using System.Windows.Controls;
using Zenlelio.Micro.AIM.API.Datamodel;
using Zenlelio.Micro.AIM.API.Datamodel.BlockModule.Imaging.FCS;
using Zenlelio.Micro.AIM.API.Datamodel.DocumentModule;
using Zenlelio.Micro.AIM.API.File;
using Zenlelio.Micro.AIM.API.Service;
using Zenlelio.Micro.AIM.API.View;
using Zenlelio.Micro.AIM.API.View.BlockModule.FCS;
using Zenlelio.Micro.AIM.API.View.BlockModule.FCS.Confocor;
using Zenlelio.Micro.AIM.API.View.BlockModule.FCS.Fit;
using Zenlelio.Micro.AIM.Base.DataModel;
using ColorPalette = Zenlelio.Micro.AIM.API.Datamodel.ColorPalette;

namespace Zenlelio.Micro.AIM.Viewer
{
  /// <summary>
  /// Interaction logic for AimFcsCorrelationDataOptionInfoControl.xaml
  /// </summary>
  public partial class AimFcsCorrelationDataOptionInfoControl : UserControl
  {
    /// <summary>
    /// Builds the correlation data option info panel from its XAML. Its content and bindings are
    /// declared in the markup; this constructor adds nothing.
    /// </summary>
    public AimFcsCorrelationDataOptionInfoControl()
    {
      this.InitializeComponent();
    }
  }
}
