/*
 * Picks the WPF data template for a ratio method value, mapping single and dual wavelength to
 * their template properties.
 */
using System.Windows;
using RatioMethod = Zenlelio.Micro.Acquisition.RatioSetup.RatioMethod;

namespace Zenlelio.Micro.Processing.Controls
{
    using System.Windows.Controls;
	public class PhysiologyRatioMethodTemplateSelector : DataTemplateSelector
	{
        public DataTemplate SingleWavelengthTemplate { get; set; }
        public DataTemplate DualWavelengthTemplate { get; set; }
        public DataTemplate IntensityDifferenceTemplate { get; set; }
        public DataTemplate FRETTemplate { get; set; }

        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            // The type test comes before the cast, so items that are not the enum, such as null,
            // never throw here.
            if (item is RatioMethod && (RatioMethod)item == RatioMethod.SingleWavelength)
            {
                return SingleWavelengthTemplate; 
            }
            if (item is RatioMethod && (RatioMethod)item == RatioMethod.DualWavelength)
            {
                return DualWavelengthTemplate; 
            }

            // Items that are not a SingleWavelength or DualWavelength RatioMethod fall through to
            // the base DataTemplateSelector.
            return base.SelectTemplate(item, container);
        }
    }
}
