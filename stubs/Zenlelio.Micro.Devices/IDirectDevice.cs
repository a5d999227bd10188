// Stand-in for the device host's direct device contract: a device (view model) that the acquisition can switch on directly, with the devices it forces on with it.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;

namespace Zenlelio.Micro.Devices
{
    public interface IDirectDevice : INotifyPropertyChanged
    {
        ComponentId DirectDeviceId { get; }

        string DirectDeviceDisplayName { get; }

        DataTemplate ControlTemplate { get; }

        bool ActivateDirectDevice(IDeviceManager deviceManager, Action<ComponentId> setSelectedDirectDevice);

        void FillForcedActivatedDevices(ComponentId selectedDirectDevice, IDeviceManager deviceManager, List<IDirectDevice> otherDirectDevices);

        void AdaptDeviceManager(ComponentId selectedDirectDevice, IDeviceManager deviceManager, List<IDirectDevice> otherDirectDevices);

        void AddToDirectDevices(MetadataListItemCollection directDevices);
    }
}
