/*
 * The help topic ID that an element (a window, a control) carries, as an inherited attached property,
 * so that a help request from inside the element can find its topic.
 */
using System.Windows;

namespace Zenlelio.Micro.Application
{
    public static class HelpProvider
    {
        public static readonly DependencyProperty IDProperty = DependencyProperty.RegisterAttached(
            "ID", typeof(string), typeof(HelpProvider), new FrameworkPropertyMetadata(string.Empty, FrameworkPropertyMetadataOptions.Inherits));

        public static string GetID(DependencyObject element)
        {
            return (string)element.GetValue(IDProperty);
        }

        public static void SetID(DependencyObject element, string value)
        {
            element.SetValue(IDProperty, value);
        }
    }
}
