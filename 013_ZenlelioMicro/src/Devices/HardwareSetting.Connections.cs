/*
 * The devices connected through a hardware setting: the light-path devices of the components the
 * setting holds parameters for whose device manager is this setting (Device.Connect(setting)).
 * The settings editor reconnects them to the device manager to read the actual hardware, then
 * back to the setting.
 */
using System.Collections.Generic;

namespace Zenlelio.Micro.Devices
{
    public partial class HardwareSetting
    {
        /// <summary>
        /// The light-path devices connected to this setting, one per component it sets.
        /// </summary>
        public IEnumerable<LightPathDevice> Connections
        {
            get
            {
                var connections = new List<LightPathDevice>();
                foreach (ParameterCollection parameters in this.ParameterCollections)
                {
                    var device = this.FindDevice(parameters.Id) as LightPathDevice;
                    if (device != null && device.DeviceManagerObject == this && !connections.Contains(device))
                    {
                        connections.Add(device);
                    }
                }

                return connections;
            }
        }
    }
}
