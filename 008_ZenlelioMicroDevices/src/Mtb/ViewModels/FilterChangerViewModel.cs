/*
 * Base for the filter-changer view models. The selected filter's display name becomes the header,
 * the filter-wheel icon is drawn uncoloured, and icon visibility switching is turned off. When the
 * device reports a new configuration, the tooltip is refreshed and the popup headline takes the
 * configuration name. The class carries no device key; registered subclasses set a fixed headline
 * after calling the base setup, and later configuration updates may replace it.
 */
using System;
using System.ComponentModel;
using Zenlelio.Micro.Devices.ViewModels;
using Zenlelio.Micro.Resources.Icons;

namespace Zenlelio.Micro.Devices.Mtb.ViewModels
{
    /// <summary>
    /// Represents a view model for changers that changes filters
    /// </summary>
    public class FilterChangerViewModel : ChangerViewModel
    {
        #region Properties

        /// <summary>
        /// A selected filter shows its DisplayName. Any other kind of changer item falls back to
        /// Name, and no selection gives an empty header.
        /// </summary>
        public override string Header
        {
            get
            {
                if (SelectedChangerItem != null)
                {
                    if (SelectedChangerItem is FilterConfiguration)
                    {
                        return (SelectedChangerItem as FilterConfiguration).DisplayName;
                    }
                    else
                    {
                        return SelectedChangerItem.Name;
                    }
                }
                else
                {
                    return string.Empty;
                }
            }
        }

        #endregion Properties

        #region ChangerViewModel overridden

        /// <summary>
        /// Initializes the information for the light path buttons that are displayed in the Zenlelio Micro ribbon.
        /// </summary>
        protected override void InitializeLightPathButtonInformation()
        {
            LightPathButtonInformation.LightPathButtonBehaviour = LightPathButtonBehaviour.OwnButton;
            LightPathButtonInformation.ControlSource = "Zenlelio.Micro.Devices.GUI;Zenlelio.Micro.Devices.Mtb.Controls.ChangerControl";
            // Removing the handler before adding it keeps one subscription even if this setup runs
            // again, for example from a subclass calling the base.
            LightPathButtonInformation.IconCreated -= LightPathButtonInformation_IconCreated;
            LightPathButtonInformation.IconCreated += LightPathButtonInformation_IconCreated;
            LightPathButtonInformation.AddIconSource("Zenlelio.Micro.Resources;Zenlelio.Micro.Resources.Icons.PathOfLightFilterWheel");
            LightPathButtonInformation.PopupHeadline = "FilterChanger";
        }

        /// <summary>
        /// LightPathButtonInformation IconCreated
        /// </summary>
        protected override void LightPathButtonInformation_IconCreated(object sender, EventArgs e)
        {
            // Only the filter-wheel icon is changed; other icon types are left as created.
            if (!(sender is PathOfLightFilterWheel pathoflightfilterwheel))
            {
                return;
            }

            // Switches the created filter-wheel icon to its uncoloured form.
            pathoflightfilterwheel.IsColored = false;
        }

        /// <summary>
        /// Handles the Device's PropertyChanged event.
        /// </summary>
        protected override void Device_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.Device_PropertyChanged(sender, e);

            // A Configuration change replaces the popup headline with the configuration name. When
            // it arrives after initialization, it overrides the fixed headline a subclass set
            // there.
            if (e.PropertyName.Equals("Configuration"))
            {
                OnPropertyChanged("ToolTip");
                if (Device.Configuration != null)
                {
                    LightPathButtonInformation.PopupHeadline = Device.Configuration.Name;
                }
            }
        }

        /// <summary>
        /// Filter-changer buttons don't have icon.
        /// </summary>
        protected override void SetIconVisibilities()
        {
            // Do nothing here
        }

        #endregion ChangerViewModel overridden
    }
}
