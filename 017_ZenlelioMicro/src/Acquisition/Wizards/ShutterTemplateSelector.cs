/*
 * Chooses which WPF data template shows a light shutter, based on the runtime type of the device
 * behind its view model. Each template is supplied as a settable property, normally from XAML.
 * SelectTemplate matches the item against three known shutter types and falls back to NoneTemplate
 * for anything else.
 */
using Zenlelio.Micro.Devices.Mtb;
using Zenlelio.Micro.Devices.Mtb.ViewModels;
using System.Windows;
using System.Windows.Controls;
using Mtb = Zenlelio.Micro.Devices.Mtb;

namespace Zenlelio.Micro.Acquisition.Wizards
{
    /// <summary>
    /// Determinates the Template which is needed to display the data from a choosen Object.
    /// </summary>
    public class ShutterTemplateSelector : DataTemplateSelector
    {
        /// <summary>
        /// Gets or sets the NoneTemplate-property.
        /// Displays a differnt UI for the NoneTemplate and NoneShutter.
        /// </summary>       
        public DataTemplate NoneTemplate { get; set; }

        /// <summary>
        /// Gets or sets the ReflectedLightShutterTemplate-property.
        /// Displays a differnt UI for the ReflectedLightShuttery.
        /// </summary>       
        public DataTemplate RLShutterTemplate { get; set; }

        /// <summary>
        /// Gets or sets the ExternalShutterTemplate-property.
        /// Displays a differnt UI for the ExternalShutter.
        /// </summary>       
        public DataTemplate ExternalShutterTemplate { get; set; }

        /// <summary>
        /// Gets or sets the HXPShutterTemplate-property.
        /// Displays a differnt UI for the HXP-Shutter.
        /// </summary>       
        public DataTemplate HXPShutterTemplate { get; set; }


        /// <summary>
        /// Returns an explicit DataTemplate based on the data object.
        /// </summary>
        /// <param name="item">The Object used as a source.</param>
        /// <param name="container">The container used to dispaly that data.</param>
        /// <returns>The Datatemplate which fits the data from the container.</returns>    
        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            
            // Anything that is not a LightShutterViewModel, including null, becomes null here and
            // is shown with NoneTemplate.
            LightShutterViewModel shutter = item as LightShutterViewModel;
    

            if (shutter == null)
                return this.NoneTemplate;

            // The checks use "is", which also matches subclasses and runs in this order, so if one
            // shutter type derived from another, the earlier branch would win; a device of none of
            // these types, or a null Device, falls through to NoneTemplate.
            if (shutter.Device is ReflectedLightShutter)
            {
                return this.RLShutterTemplate;
            }
            else if (shutter.Device is ReflectedLightExternalShutter)
            {
                return this.ExternalShutterTemplate;
            }
            else if (shutter.Device is HXP120Shutter)
            {
                return this.HXPShutterTemplate;
            }
            else return this.NoneTemplate;
        }
    }
}
