using Zenlelio.Micro.Algorithm;
using Zenlelio.Micro.Application;
using Zenlelio.Micro.Devices.ViewModels;
using Zenlelio.Micro.Reflection;
using Zenlelio.Micro.Devices;

namespace Zenlelio.Micro.Devices.Mtb.ViewModels
{
  /// <summary>
  ///The LaserLine5ViewModel serves as a view model of laser line 5
  /// </summary>
  [DeviceViewModel("MTBAOTF1LaserLine5")]
  public class AOTF1LaserLine5ViewModel : LaserLineViewModel
  {
    /// <summary>
    /// Initializes a new instance of the <see cref="AOTF1LaserLine5ViewModel"/> class.
    /// </summary>
    public AOTF1LaserLine5ViewModel()
    {
    }
  }
}
