/*
 * Popup window for a condenser. On initialization it creates a CondenserControl and gives it a
 * fixed Uid. It then creates a CondenserViewModel and attaches a new Condenser before the base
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
    /// Popup window for the condenser.
    /// </summary>
    [Window("Condenser", false)]
    public class CondenserPopup : DeviceElementWindow
    {
        public override void InitializeWindow()
        {
            Control = new CondenserControl();
            Control.Uid = "CondenserPopup_CondenserUid";

            // The view model is assigned before Attach, since Attach works on the current
            // ViewModel.
            ViewModel = new CondenserViewModel();
            Attach(new Condenser());

            // Base initialization runs last, once the control, view model and device are all set.
            base.InitializeWindow();
        }

        /// <summary>
        /// Attaches an object to the currently viewed <see cref="DeviceElementWindow.ViewModel"/>.
        /// </summary>
        /// <param name="data">An object of type <see cref="Condenser"/>.</param>
        public override void Attach(object data)
        {
            this.Attach<Condenser>(data);
        }
    }
}
