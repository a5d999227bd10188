/*
 * Opens the device panel as a window. InitializeWindow sets the control and a fresh view model,
 * attaches a new hardware object, and only then lets the base finish setup. Attach forwards any
 * data to the typed helper for that hardware type.
 */
using Zenlelio.Micro.Devices;
using Zenlelio.Micro.Devices.VivaTome2.Controls;
using Zenlelio.Micro.Devices.VivaTome2.ViewModels;
using Zenlelio.Micro.Devices.Windows;
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.Devices.VivaTome2.Windows
{
    [Window("VivaTome2",false)]
    public class VivaTome2Popup : DeviceElementWindow
    {
        public override void InitializeWindow()
        {
            Control = new VivaTome2Control { Uid = "VivaTome2_VivaTome2Popup_WindowUid" };
            ViewModel = new VivaTome2ViewModel();

            Attach(new VivaTome2Hardware());

            base.InitializeWindow();
        }

        public override void Attach(object data)
        {
            Attach<VivaTome2Hardware>(data);
        }
    }
}
