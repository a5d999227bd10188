/*
 * Shows a heating stage in the light path panel using the base light path view model's behaviour.
 * It adds a typed Device and Configuration and sets up the light path button. Device change and
 * property change handling go straight to the base class.
 */
using System.ComponentModel;
using System.Windows;
using Zenlelio.Micro.Devices.ViewModels;
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.Devices.Compounds.ViewModels
{
    #region LinkamHeatingStage
    /// <summary>
    /// Implements device view model for 
    /// Linkam THMS 600 PS and THMS 600 CE Cooling Combination
    /// </summary>
    [DeviceViewModel("LinkamHeatingStage")]
    public class LinkamHeatingStageViewModel : LightPathDeviceViewModel
    {
        #region Construction and Initializing
        /// <summary>
        /// Creates a new instance of LinkamHeatingStageViewModel.
        /// </summary>
        public LinkamHeatingStageViewModel()
            : base()
        {
        }

        #endregion


        #region Properties
        /// <summary>
        /// Gets or sets the device control holds the view model.
        /// </summary>
        public new LinkamHeatingStage Device
        {
            // The cast yields null without a device and throws for a device of another type.
            get { return (LinkamHeatingStage)base.Device; }
            set { base.Device = value; }
        }

        /// <summary>
        /// Gets my configuration.
        /// </summary>
        public LinkamHeatingStageConfiguration Configuration
        {
            // Needs a device; there is no null check here.
            get { return Device.Configuration; }
        }
        #endregion


        #region Device Processing
        /// <summary>
        /// Gets called when the device is changed
        /// </summary>
        protected override void OnDeviceChanged()
        {
            // Adds nothing beyond the base handling.
            base.OnDeviceChanged();
        }

        /// <summary>
        /// Gets called when the device is changed.
        /// </summary>
        protected override void Device_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Adds nothing beyond the base handling.
            base.Device_PropertyChanged(sender, e);
        }

        /// <summary>
        /// Initializes the light path button information.
        /// </summary>
        protected override void InitializeLightPathButtonInformation()
        {
            // Advanced mode is visible with switch behaviour. Unlike the other two panels, the
            // headline is looked up through the localizer.
            LightPathButtonInformation.AdvancedModeVisibility = Visibility.Visible;
            LightPathButtonInformation.LightPathButtonBehaviour = LightPathButtonBehaviour.Switch;
            LightPathButtonInformation.ControlSource = "Zenlelio.Micro.Devices.GUI;Zenlelio.Micro.Devices.Compounds.Controls.LinkamHeatingStageControl";
            LightPathButtonInformation.AddIconSource("Zenlelio.Micro.Resources;Zenlelio.Micro.Resources.Icons.IncubationControl");
            LightPathButtonInformation.PopupHeadline = Localizer.Instance.GetGroupedString("IncubationControl", "LinkamHeatingStage", "LinkamHeatingStage");
        }
        #endregion
    }
    #endregion
}
