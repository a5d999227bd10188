/*
 * Opens the image-processing panel as a window, following the same steps as the device popup. It
 * sets the control and a new processing view model, attaches a fresh processing object, then runs
 * the base setup. Attach forwards data to the helper typed for processing objects.
 */
using Zenlelio.Micro.Devices;
using Zenlelio.Micro.Devices.VivaTome2.Controls;
using Zenlelio.Micro.Devices.VivaTome2.ViewModels;
using Zenlelio.Micro.Devices.Windows;
using Zenlelio.Micro.Processing;
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.Devices.VivaTome2.Windows
{
    [Window("VivaTome2Processing", false)]
    public class VivaTome2ProcessingPopup : DeviceElementWindow
    {
        public override void InitializeWindow()
        {
            Control = new VivaTome2ProcessingControl { Uid = "VivaTome2Processing_VivaTome2ProcessingPopup_WindowUid" };
            ViewModel = new VivaTome2ProcessingViewModel();

            Attach(new VivaTome2Processing());

            base.InitializeWindow();
        }


        public override void Attach(object data)
        {
            Attach<VivaTome2Processing>(data);
        }
    }
}
