namespace Zenlelio.Micro.Cameras
{
    /// <summary>
    /// Plug and play events of an imaging device that PlugNPlayDeviceLookout reports (WMI
    /// instance creation and deletion events of a Win32_PnPEntity).
    /// </summary>
    public enum PlugNPlayEventTypes
    {
        DevicePluggedIn,
        DevicePluggedOut,
    }
}
