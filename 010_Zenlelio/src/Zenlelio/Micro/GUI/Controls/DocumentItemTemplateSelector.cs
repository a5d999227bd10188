/*
 * Chooses a tab item template from the kind of image a DocumentContainer holds. Live images get
 * LiveDocumentTemplate, control images get ControlDocumentTemplate, and every other kind gets
 * DocumentTemplate.
 */
using System.Windows;
using System.Windows.Controls;
using Zenlelio.Micro.Application;

namespace Zenlelio.Micro.GUI.Controls
{
    /// <summary>
    /// Implements a tab item template selector
    /// </summary>
    public class DocumentItemTemplateSelector : DataTemplateSelector
    {
        #region Fields
        /// <summary>
        /// The three templates are plain settable fields; if one is left unset, SelectTemplate
        /// returns null for that kind.
        /// </summary>
        private DataTemplate liveDocumentTemplate;
        private DataTemplate documentTemplate;
        private DataTemplate controlDocumentTemplate;
        #endregion

        #region Public Properties
        public DataTemplate LiveDocumentTemplate
        {
            get { return liveDocumentTemplate; }
            set { liveDocumentTemplate = value; }
        }

        public DataTemplate DocumentTemplate
        {
            get { return documentTemplate; }
            set { documentTemplate = value; }
        }

        public DataTemplate ControlDocumentTemplate
        {
            get { return controlDocumentTemplate; }
            set { controlDocumentTemplate = value; }
        }
        #endregion

        #region Public Methods
        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            var documentContainer = item as DocumentContainer;
            if (documentContainer == null)
            {
                // Items that are not DocumentContainers, including null, get no template from this
                // selector.
                return null;
            }

            if (documentContainer.ContainedImageType == ImageDocumentType.Live)
            {
                return LiveDocumentTemplate;
            }

            if (documentContainer.ContainedImageType == ImageDocumentType.Control)
            {
                return ControlDocumentTemplate;
            }

            // Reached for any ContainedImageType other than Live or Control.
            return DocumentTemplate;
        }
        #endregion
    }
}
