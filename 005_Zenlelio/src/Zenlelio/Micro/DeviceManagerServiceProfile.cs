using Zenlelio.Micro;
using System.Xml.Serialization;

namespace Zenlelio.Micro
{
    /// <summary>
    /// Configuration options / strings for the device manager service
    /// </summary>
    public class DeviceManagerServiceProfile
    {
        /// <summary>
        /// Gets or sets the string representation of the
        /// sub hardware manager list.
        /// This list contains the class names 
        /// of the different hardware managers to load.
        /// Each single class name is separated with a space.
        /// </summary>
        /// <value>A string with one or more class names separated by space character </value>
        public string SubHardwareManagers { get; set; }
        /// <summary>
        /// Gets or sets the string representation of the experiment controller list.
        /// This list contains the class names of the different
        /// experiment controllers to load.
        /// Each single class name is separated with a space.
        /// </summary>
        /// <value>A string with one or more class names separated by space character </value>
        public string ExperimentControllers { get; set; }
    }
}
