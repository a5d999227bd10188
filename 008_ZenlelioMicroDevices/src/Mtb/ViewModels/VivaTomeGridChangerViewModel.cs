/*
 * Grid changer view model that treats device position 0 as a change in progress. It reports that
 * state through IsChangerSwitching and announces the selection again only after the changer has
 * settled on a non-zero position.
 */
namespace Zenlelio.Micro.Devices.Mtb.ViewModels
{
    using System;
    using System.ComponentModel;
    using Zenlelio.Micro.Localization;
    using Devices.ViewModels;
    using Reflection;
    using Resources.Icons;

    [DeviceViewModel("MTBElnerioSD62GridChanger")]
    public class VivaTomeGridChangerViewModel : ChangerViewModel
    {
        /// <summary>
        /// Typed view of the base device; the cast throws if a device of another type was assigned.
        /// </summary>
        public new VivaTomeGridChanger Device
        {
            get { return (VivaTomeGridChanger)base.Device; }
            set { base.Device = value; }
        }

        public bool IsChangerSwitching
        {
            // Position 0 counts as switching, and every other position as settled.
            get { return this.Device.ActualPosition == 0; }
            private set { }
        }

        /// <summary>
        /// A pass-through to SelectedChangerItem. Controls bound to it are notified only while the
        /// changer is not at position 0.
        /// </summary>
        public ChangerElementConfiguration SelectedValidChangerItem
        {
            get { return SelectedChangerItem; }
            set { this.SelectedChangerItem = value; }
        }

        protected override void InitializeLightPathButtonInformation()
        {
            this.LightPathButtonInformation.IsFloatable = false;
            this.LightPathButtonInformation.LightPathButtonBehaviour = LightPathButtonBehaviour.IndividualPopup;
            this.LightPathButtonInformation.ControlSource = "Zenlelio.Micro.Devices.GUI;Zenlelio.Micro.Devices.Mtb.Controls.ChangerControl";
            this.LightPathButtonInformation.AddIconSource("Zenlelio.Micro.Resources;Zenlelio.Micro.Resources.Icons.PathOfLightVivaTomeSpinningDisk");
            this.LightPathButtonInformation.PopupHeadline = "VivaTome Grid Changer";
        }

        protected override void Device_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.Device_PropertyChanged(sender, e);

            // Example: a move 2 → 0 raises only IsChangerSwitching, while a move 0 → 3 raises
            // SelectedValidChangerItem and then IsChangerSwitching.
            if (e.PropertyName.Equals("ActualPosition", StringComparison.Ordinal))
            {
                if (!this.IsChangerSwitching)
                {
                    this.OnPropertyChanged("SelectedValidChangerItem");
                }

                this.OnPropertyChanged("IsChangerSwitching");
            }
        }
    }
}
