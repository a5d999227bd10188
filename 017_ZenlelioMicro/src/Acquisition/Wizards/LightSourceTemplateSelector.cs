/*
 * Picks a WPF DataTemplate for a light-source item from the runtime type of the device held by its
 * view model. The three templates are plain settable properties with no defaults and must be
 * assigned from outside before use.
 */
using System.Windows;
using System.Windows.Controls;
using Zenlelio.Micro.Devices.Mtb;
using Zenlelio.Micro.Devices.ViewModels;

namespace Zenlelio.Micro.Acquisition.Wizards
{
    /// <summary>
    /// Defines the DataTemplate to be used when displaying light sources.
    /// </summary>
    public class LightSourceTemplateSelector : DataTemplateSelector
    {
        #region Constructors
        /// <summary>
        /// LightSourceTemplateSelector
        /// </summary>
        public LightSourceTemplateSelector() { }
        #endregion Constructors

        #region Public Properties
        /// <summary>
        /// DataTemplate to be used by default
        /// </summary>
        public DataTemplate NoneTemplate
        {
            get;
            set;
        }

        /// <summary>
        /// DataTemplate to be used for a light emitting diode
        /// </summary>
        public DataTemplate LEDTemplate
        {
            get;
            set;
        }

        /// <summary>
        /// DataTemplate to be used for an HXP shutter
        /// </summary>
        public DataTemplate HXPTemplate
        {
            get;
            set;
        }
        #endregion Public Properties

        #region Public Methods
        /// <summary>
        /// Selects the DataTemplate according to the type of light source
        /// </summary>
        /// <param name="item">The object.</param>
        /// <param name="container">The dependency object.</param>
        /// <returns>The corresponding data template</returns>
        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            // Items that are not LightPathDeviceViewModel, including null, get NoneTemplate.
            var vm = item as LightPathDeviceViewModel;

            if (vm == null)
            {
                return NoneTemplate;
            }

            // The is tests also match subclasses, and the LED test runs first, so a device
            // matching both types gets LEDTemplate.
            if (vm.Device is FluorescenceLED)
            {
                return LEDTemplate;
            }

            if (vm.Device is HXP120Shutter)
            {
                return HXPTemplate;
            }

            // Any other device type falls back to NoneTemplate, which is null if it was never set.
            return NoneTemplate;
        }
        #endregion Public Methods
    }
}
