/*
 * Chooses how a reference is displayed by looking up one of two DataTemplates in the resources
 * above the container. The choice between them rests on the Href and
 * ExemlReferencesViewModel.IsUriSupported.
 */
using System.Windows;
using System.Windows.Controls;
using Zenlelio.Micro.ViewModels;

namespace Zenlelio.Micro.Controls
{
    /// <summary>
    /// Selects a hyperlink template for references with a supported address and a plain-text template otherwise.
    /// </summary>
    public class ExemlReferenceTemplateSelector : DataTemplateSelector
    {
        /// <summary>
        /// Overriden.
        /// </summary>
        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            DataTemplate template = null;
            Purl.Net.Exeml.Reference reference = item as Purl.Net.Exeml.Reference;
            FrameworkElement containerAsFrameworkElement = container as FrameworkElement;
            if (reference != null && containerAsFrameworkElement != null)
            {
                // A null Href, or one rejected by IsUriSupported, gets the plain-text template.
                string key = reference.Href == null || !ExemlReferencesViewModel.IsUriSupported(reference.Href) ? "plainTextReferenceTemplate" : "hyperReferenceTemplate";
                
                // FindResource searches upward from the container, so both keys must be reachable
                // from it; a missing key throws.
                template = (DataTemplate)containerAsFrameworkElement.FindResource(key);
            }
            // Items that are not Reference, or containers that are not FrameworkElement, get null,
            // so the default template applies.
            return template;
        }
    }
}
