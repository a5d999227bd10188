/*
 * Popup window for an I/O card. On initialization it creates an IOCardControl and gives it a fixed
 * Uid. It then creates an IOCardViewModel and attaches a new IOCard before the base initialization
 * runs.
 */
using System.Windows;
using System.Xaml;
using Zenlelio.Micro.Devices.Compounds.Controls;
using Zenlelio.Micro.Devices.Compounds.ViewModels;
using Zenlelio.Micro.Devices.MtbRt;
using Zenlelio.Micro.Devices.Windows;
using CyriTix;
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.Devices.Compounds.Windows
{
    /// <summary>
    /// Popup window for the I/O card.
    /// </summary>
    [Window("IOCard", false)]
    public class IOCardPopup : DeviceElementWindow
    {
        public override void InitializeWindow()
        {
            Control = new IOCardControl();
            Control.Uid = "IOCardPopup_ManagerUid";

            // The view model must exist before Attach, since Attach works on the current
            // ViewModel.
            ViewModel = new IOCardViewModel();
            Attach(new IOCard());

            // Base initialization runs last, once the control, view model and device are set.
            base.InitializeWindow();
        }

        /// <summary>
        /// Attaches an object to the currently viewed <see cref="DeviceElementWindow.ViewModel"/>.
        /// </summary>
        /// <param name="data">An object of type <see cref="IOCard"/>.</param>
        public override void Attach(object data)
        {
            this.Attach<IOCard>(data);
        }
    }
}
