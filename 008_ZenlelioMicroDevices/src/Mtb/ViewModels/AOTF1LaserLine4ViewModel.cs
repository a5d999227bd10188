using Zenlelio.Micro.Algorithm;
using Zenlelio.Micro.Application;
using Zenlelio.Micro.Devices.ViewModels;
using Zenlelio.Micro.Reflection;
using Zenlelio.Micro.Devices;

namespace Zenlelio.Micro.Devices.Mtb.ViewModels
{
  /// <summary>
  ///The LaserLine4ViewModel serves as a view model of laser line 4
  /// </summary>
  [DeviceViewModel("MTBAOTF1LaserLine4")]
  public class AOTF1LaserLine4ViewModel : LaserLineViewModel
  {
    /// <summary>
    /// Initializes a new instance of the <see cref="AOTF1LaserLine4ViewModel"/> class.
    /// </summary>
    public AOTF1LaserLine4ViewModel()
    {
    }
  }
}
