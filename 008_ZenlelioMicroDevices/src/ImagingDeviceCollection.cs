using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace Zenlelio.Micro.Devices
{
    /// <summary>
    /// The imaging devices (cameras and other image-taking devices) of the microscope, as the
    /// acquisition device manager keeps them.
    /// </summary>
    public class ImagingDeviceCollection : ObservableCollection<ImagingDevice>
    {
        /// <summary>
        /// The devices whose component id is <paramref name="id"/> (none when there is no such device).
        /// </summary>
        public IList<ImagingDevice> GetImagingDeviceById(string id)
        {
            return this.Where(device => device.ComponentId != null && device.ComponentId.Id == id).ToList();
        }
    }
}
