/*
 * Picks the data template for an image writer options object by its runtime type. The template is
 * looked up by key from the container upward through the visual tree, then in the application
 * resources. The static FindResource is shared with the movie selector, which derives from this
 * class.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace Zenlelio.Micro.Processing.Controls
{
    class ImageWriterOptionsDataTemplateSelector : DataTemplateSelector
    {
        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {   
            var win = System.Windows.Application.Current.MainWindow;

            // No template is chosen when there is no main window or when it is in design mode.
            if (win == null)
                return null;

            if (DesignerProperties.GetIsInDesignMode(win)==true)
                return null;

            DataTemplate retVal = null;

            // The checks run in order and the first match wins. JPEG options use the shared
            // quality template. An unlisted type, null, or a resource that is not a DataTemplate
            // yields null.
            if (item is ExportImageWriterOptionsTiff)
            {
                retVal = FindResource(container, "imageWriterOptionsTIFFTemplate") as DataTemplate;
                return retVal;
            }

            if (item is ExportImageWriterOptionsWMP)
            {
                retVal = FindResource(container, "imageWriterOptionsWMPTemplate") as DataTemplate;
                return retVal;
            }

            if (item is ExportImageWriterOptionsJPEG)
            {
                retVal = FindResource(container, "imageWriterOptionsQualityTemplate") as DataTemplate;
                return retVal;
            }

            if (item is ExportImageWriterOptionsPng)
            {
                retVal = FindResource(container, "imageWriterOptionsPngTemplate") as DataTemplate;
                return retVal;
            }

            if (item is ExportImageWriterOptionsBigTiff)
            {
                retVal = FindResource(container, "imageWriterOptionsBigTiffTemplate") as DataTemplate;
                return retVal;
            }

            return retVal;

            
        }

        /// <summary>
        /// Searches for a Resource for a given key.
        /// </summary>
        /// <param name="initial">Can be any visual element to start with when searching up in the visual 
        /// tree. If nothing was found there, the Application Resources are searched.</param>
        /// <param name="key">The Key to search for. </param>
        /// <returns>The requested resource or null if it cannot be found.</returns>
        public static object FindResource(DependencyObject initial, string key)
        {
            // Walks visual parents starting at initial and checks each FrameworkElement's
            // Resources, so the nearest element holding key wins over those further up and over
            // the application.
            for (DependencyObject o = initial; o != null; o = System.Windows.Media.VisualTreeHelper.GetParent(o))
            {
                if (o is FrameworkElement && (o as FrameworkElement).Resources.Contains(key))
                    return (o as FrameworkElement).Resources[key];
            }
            // Falls back to application resources, and returns null if the key is found nowhere.
            if (System.Windows.Application.Current.Resources.Contains(key))
                return System.Windows.Application.Current.Resources[key];
            return null;
        }    
    
    }
}
