/*
 * Chooses a data template per item: a direct device supplies its own control template, and any
 * other item gets the settable fallback.
 */
using System.Windows;
using System.Windows.Controls;

using Zenlelio.Micro.Devices;

namespace Zenlelio.Micro.Acquisition.Controls
{
    public class DirectDeviceTemplateSelector : DataTemplateSelector
    {
        public DataTemplate NoneTemplate { get; set; }

        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            if (item is IDirectDevice control)
            {
                return control.ControlTemplate;
            }

            // Also reached for null items, and returns null when NoneTemplate was never set.
            return NoneTemplate;
        }
    }
}
