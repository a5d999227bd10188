/*
 * Popup window for incubation. On initialization it creates an IncubationControl and gives it a
 * fixed Uid. It then creates an IncubationViewModel and attaches a new Incubation before the base
 * initialization runs.
 */
using System.Windows;
using System.Xaml;
using Zenlelio.Micro.Devices.Compounds.Controls;
using Zenlelio.Micro.Devices.Compounds.ViewModels;
using Zenlelio.Micro.Devices.Windows;
using CyriTix;
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.Devices.Compounds.Windows
{
    /// <summary>
    /// Popup window for the incubation.
    /// </summary>
    [Window("Incubation", false)]
    public class IncubationPopup : DeviceElementWindow
    {
        public override void InitializeWindow()
        {
            Control = new IncubationControl();
            Control.Uid = "IncubationPopup_IncubationUid";

            // The view model must exist before Attach, since Attach works on the current
            // ViewModel.
            ViewModel = new IncubationViewModel();
            Attach(new Incubation());

            // Base initialization runs last, once the control, view model and device are set.
            base.InitializeWindow();
        }

        /// <summary>
        /// Attaches an object to the currently viewed <see cref="DeviceElementWindow.ViewModel"/>.
        /// </summary>
        /// <param name="data">An object of type <see cref="Incubation"/>.</param>
        public override void Attach(object data)
        {
            this.Attach<Incubation>(data);
        }
    }
}
