/*
 * Picks a display template for ObbevikDocument items from the application's document window
 * templates. It returns null at the first failing check: a non-document item, a document type with
 * no window template, a template without a Thumbnail, or a thumbnail that
 * Helpers.UIElementFromSource cannot turn into an element. When every check passes, a new
 * DataTemplate is built on each call, with a ThumbnailControl as its root.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Zenlelio.Micro.Document;
using Zenlelio.Micro.App;

using Zenlelio.Micro.UI.Configuration;
using Zenlelio.Micro.Utilities;

namespace Zenlelio.Micro.Controls
{
    public class ThumbnailSelector : DataTemplateSelector
    {
        #region DataTemplateSelector members

        /// <summary>
        /// Null is returned when the item is not a ObbevikDocument, when its document type has no
        /// window template, or when there is no thumbnail.
        /// </summary>
        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            // get ObbevikDocument behind item
            ObbevikDocument document = item as ObbevikDocument;

            if (document == null)
            {
                return null;
            }

            // get DocumentWindowTemplate of ObbevikDocument
            if (ObbevikApplication.Current.UIConfiguration.DocumentWindowTemplates.Contains(document.DocumentType) == false)
            {
                return null;
            }
            // The lookup runs only after Contains confirmed the key. A stored null entry is still
            // handled.
            UIDocumentWindowTemplate documenttemplate = ObbevikApplication.Current.UIConfiguration.DocumentWindowTemplates[document.DocumentType];
            if (documenttemplate == null)
            {
                return null;
            }

            if (documenttemplate.Thumbnail == null)
            {
                return null;
            }

            // The resolved element only gates the result; it is not attached to the template built
            // below.
            UIElement thumbnailElement = Helpers.UIElementFromSource(documenttemplate.Thumbnail);
            if (thumbnailElement == null)
            {
                return null;
            }

            // The template is created on every call, not cached, and its visual tree is a single
            // ThumbnailControl built through the factory.
            DataTemplate template = new DataTemplate(typeof(ObbevikDocument));
            FrameworkElementFactory factory = new FrameworkElementFactory(typeof(ThumbnailControl));
            template.VisualTree = factory;

            return template;
        }
        #endregion
    }
}
