using System;
using Zenlelio.Micro.Utilities;

namespace Zenlelio.Micro.Interfaces
{
    /// <summary>
    /// Service that controls the device manager and reports whether the microscope is initialized.
    /// </summary>
    public interface IDeviceManagerService : IService
    {
        /// <summary>
        /// Event occurs, when IsDeviceManagerAvailable has changed.
        /// </summary>
        event EventHandler DeviceManagerAvailabilityChanged;

        /// <summary>
        /// Event occurs, when IsMicroscopeInitialized has changed.
        /// </summary>
        event EventHandler<EventArgs<bool>> MicroscopeInitializationStateChanged;

        /// <summary>
        /// Specifies if the DevM is activated or not
        /// </summary>
        bool IsDeviceManagerAvailable { get; }

        /// <summary>
        /// Specifies if the microscope is initialized or not
        /// </summary>
        bool IsMicroscopeInitialized { get; }

        /// <summary>
        /// [De]Activates the DevM in Protection Mode 
        /// </summary>
        /// <param name="useDevices">true to activate, otherwise false.</param>
        /// <param name="deviceManagerInitializationProfile">Id of the profile</param>
        bool UseDevices(bool useDevices, DeviceManagerInitializationProfile deviceManagerInitializationProfile);
    }
}
