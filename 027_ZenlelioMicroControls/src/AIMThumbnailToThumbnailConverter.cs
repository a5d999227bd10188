/*
 * Converts a bound item into a thumbnail element. A ZisUIServiceInstance gets a control created
 * from a type description string and bound through that control's PictureObjectProperty. Any other
 * value gets an Image whose Source is bound to Document.Thumbnail. Each call builds a new element,
 * and ConvertBack returns its input unchanged.
 */
namespace Zenlelio.Micro.Controls
{
	using System;
    using System.IO;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Data;
    using System.Globalization;
    using System.Resources;
    using Zenlelio.Micro.Utilities;
    using Zenlelio.Micro.UI.Service;
    using System.Reflection;

    public class AIMThumbnailToThumbnailConverter : IValueConverter
    {
        public object Convert(Object value, Type targetType, Object parameter, CultureInfo culture)
        {
            ZisUIServiceInstance theInstance = value as ZisUIServiceInstance;
            if (theInstance != null)
            {
                // so loaded contents are aimThumbnailControl
                object result = Helpers.UIElementFromSource("Zenlelio.Micro.AIMControls;Zenlelio.Micro.Controls.AimThumbnailControl");
                // When the helper creates nothing, the converter yields null.
                if (result == null)
                {
                    return null;
                }
                // The dependency property is found by field name through reflection, so a created
                // type without a public field of that name also ends in null.
                System.Reflection.FieldInfo property = result.GetType().GetField("PictureObjectProperty");
                if (property == null)
                {
                    return null;
                }
                System.Windows.Data.Binding binding = new System.Windows.Data.Binding();
                // Indexes the instance with the string key "Document.Thumbnail", then reads the
                // Interface property of that entry.
                binding.Path = new System.Windows.PropertyPath("[Document.Thumbnail].Interface");
                binding.Source = value;
                // Reading a static field ignores the instance argument, and the cast requires the
                // field to hold a DependencyProperty.
                System.Windows.Data.BindingOperations.SetBinding(result as DependencyObject, (DependencyProperty)(property.GetValue("")), binding);
                return result;
            }
            else
            {
                System.Windows.Controls.Image image = new System.Windows.Controls.Image();
                System.Windows.Data.Binding binding = new System.Windows.Data.Binding();
                // This is a plain property chain, unlike the indexed path in the other branch.
                binding.Path = new System.Windows.PropertyPath("Document.Thumbnail");
                binding.Source = value;
                System.Windows.Data.BindingOperations.SetBinding(image, Image.SourceProperty, binding);
                return image;
            }
        }

        public object ConvertBack(Object value, Type targetType, Object parameter, CultureInfo culture)
        {
            return value;
        }
    }
}
