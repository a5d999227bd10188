using System.Collections.ObjectModel;

namespace Zenlelio.Micro.Devices
{
    /// <summary>
    /// The imaging devices (cameras and other image-taking devices) of the microscope, as the
    /// acquisition device manager keeps them.
    /// </summary>
    public class ImagingDeviceCollection : ObservableCollection<ImagingDevice>
    {
    }
}
