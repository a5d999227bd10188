using Zenlelio.Micro.Algorithm;
using Zenlelio.Micro.Application;
using Zenlelio.Micro.Devices.ViewModels;
using Zenlelio.Micro.Reflection;
using Zenlelio.Micro.Devices;

namespace Zenlelio.Micro.Devices.Mtb.ViewModels
{
  /// <summary>
  /// The LaserLine1ViewModel serves as a view model of laser line 1
  /// </summary>
  [DeviceViewModel("MTBAOTF1LaserLine1")]
  public class AOTF1LaserLine1ViewModel : LaserLineViewModel
  {
    /// <summary>
    /// Initializes a new instance of the <see cref="AOTF1LaserLine1ViewModel"/> class.
    /// </summary>
    public AOTF1LaserLine1ViewModel()
    {
    }
  }
}
