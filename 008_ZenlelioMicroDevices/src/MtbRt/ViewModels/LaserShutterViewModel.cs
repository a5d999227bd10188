using System.Windows;

using Zenlelio.Micro.Devices.Mtb.ViewModels;
using Zenlelio.Micro.Devices.ViewModels;
using Zenlelio.Micro.Reflection;
using Zenlelio.Micro.Resources.Icons;

namespace Zenlelio.Micro.Devices.MtbRt.ViewModels
{
    /// <summary>
    /// Display and control view model for LaserShutter.
    /// </summary>
    public class LaserShutterViewModel : LightShutterViewModel
    {
    }

    /// <summary>
    /// Display and control view model for LaserShutter1.
    /// </summary>
    [DeviceViewModel("MTBLaserShutter1")]
    public class LaserShutter1ViewModel : LaserShutterViewModel
    {
    }

    /// <summary>
    /// Display and control view model for LaserShutter2.
    /// </summary>
    [DeviceViewModel("MTBLaserShutter2")]
    public class LaserShutter2ViewModel : LaserShutterViewModel
    {
    }

    /// <summary>
    /// Display and control view model for LaserShutter3.
    /// </summary>
    [DeviceViewModel("MTBLaserShutter3")]
    public class LaserShutter3ViewModel : LaserShutterViewModel
    {
    }

    /// <summary>
    /// Display and control view model for LaserShutter4.
    /// </summary>
    [DeviceViewModel("MTBLaserShutter4")]
    public class LaserShutter4ViewModel : LaserShutterViewModel
    {
    }

    /// <summary>
    /// Display and control view model for LaserShutter5.
    /// </summary>
    [DeviceViewModel("MTBLaserShutter5")]
    public class LaserShutter5ViewModel : LaserShutterViewModel
    {
    }

    /// <summary>
    /// Display and control view model for LaserShutter6.
    /// </summary>
    [DeviceViewModel("MTBLaserShutter6")]
    public class LaserShutter6ViewModel : LaserShutterViewModel
    {
    }
}
