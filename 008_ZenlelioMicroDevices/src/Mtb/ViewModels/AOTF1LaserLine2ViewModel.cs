using Zenlelio.Micro.Algorithm;
using Zenlelio.Micro.Application;
using Zenlelio.Micro.Devices.ViewModels;
using Zenlelio.Micro.Reflection;
using Zenlelio.Micro.Devices;

namespace Zenlelio.Micro.Devices.Mtb.ViewModels
{
  /// <summary>
  ///The LaserLine2ViewModel serves as a view model of laser line 2
  /// </summary>
  [DeviceViewModel("MTBAOTF1LaserLine2")]
  public class AOTF1LaserLine2ViewModel : LaserLineViewModel
  {
    /// <summary>
    /// Initializes a new instance of the <see cref="AOTF1LaserLine2ViewModel"/> class.
    /// </summary>
    public AOTF1LaserLine2ViewModel()
    {
    }
  }
}
