/*
 * Chooses the quality template for movie quality options through the inherited FindResource. Any
 * other item, design mode or a missing main window gives null, with no fallback to the image
 * writer mapping.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace Zenlelio.Micro.Processing.Controls
{
    class MovieWriterOptionsDataTemplateSelector : ImageWriterOptionsDataTemplateSelector
    {
        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            var win = System.Windows.Application.Current.MainWindow;

            if (win == null || DesignerProperties.GetIsInDesignMode(win))
                return null;

            DataTemplate retVal = null;

            if (item is ExportImageWriterMovieQualityOptions)
            {
                retVal = FindResource(container, "movieWriterOptionsQualityTemplate") as DataTemplate;
                return retVal;
            }

            return retVal;
        }    
    
    }

    
}
