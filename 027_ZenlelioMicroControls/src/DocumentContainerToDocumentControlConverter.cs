/*
 * Turns a DocumentContainer into the DocumentControl that displays it. The control is created on
 * first use and stored on the container, so every later conversion of the same container returns
 * that one instance. Any value that is not a DocumentContainer converts to null.
 */
namespace Zenlelio.Micro.Controls {
    using System;
    using System.Windows.Data;

    using Zenlelio.Micro.Document;

    public class DocumentContainerToDocumentControlConverter : IValueConverter {
        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) {
            DocumentContainer container = value as DocumentContainer;
            if (container == null) { return null; }
            if (container.DocumentControl == null) {
                DocumentControl documentControl = new DocumentControl();
                container.DocumentControl = documentControl;
                documentControl.Document=container.Document;

            }
            return container.DocumentControl;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) {
            throw new Exception("The method or operation is not implemented.");
        }

        #endregion
    }
}
