using Zenlelio.Micro.Algorithm;
using Zenlelio.Micro.Application;
using Zenlelio.Micro.Devices.ViewModels;
using Zenlelio.Micro.Reflection;
using Zenlelio.Micro.Devices;

namespace Zenlelio.Micro.Devices.Mtb.ViewModels
{
  /// <summary>
  ///The LaserLine3ViewModel serves as a view model of laser line 3
  /// </summary>
  [DeviceViewModel("MTBAOTF1LaserLine3")]
  public class AOTF1LaserLine3ViewModel : LaserLineViewModel
  {
    /// <summary>
    /// Initializes a new instance of the <see cref="AOTF1LaserLine3ViewModel"/> class.
    /// </summary>
    public AOTF1LaserLine3ViewModel()
    {
    }
  }
}
