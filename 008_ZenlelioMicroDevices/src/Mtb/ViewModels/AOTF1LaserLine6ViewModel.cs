using Zenlelio.Micro.Algorithm;
using Zenlelio.Micro.Application;
using Zenlelio.Micro.Devices.ViewModels;
using Zenlelio.Micro.Reflection;
using Zenlelio.Micro.Devices;

namespace Zenlelio.Micro.Devices.Mtb.ViewModels
{
  /// <summary>
  ///The LaserLine6ViewModel serves as a view model of laser line 6
  /// </summary>
  [DeviceViewModel("MTBAOTF1LaserLine6")]
  public class AOTF1LaserLine6ViewModel : LaserLineViewModel
  {
    /// <summary>
    /// Initializes a new instance of the <see cref="AOTF1LaserLine6ViewModel"/> class.
    /// </summary>
    public AOTF1LaserLine6ViewModel()
    {
    }
  }
}
