/*
 * Joins the messages of a WPF validation error collection into one multi-line text. The class can
 * also be written directly in XAML as a markup extension that supplies a converter instance.
 * Converting back is not supported.
 */
using System;
using System.Collections.ObjectModel;
using System.Text;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Markup;

namespace Zenlelio.Micro.Analyzing.Controls
{
    [ValueConversion(typeof(ReadOnlyObservableCollection<ValidationError>), typeof(string))]
    public class ValidationErrorToErrorMessageConverter : MarkupExtension, IValueConverter
    {
        #region Data

        /// <summary>
        /// Converter handed out by ProvideValue; it is created on the first request and reused on
        /// later requests to this same instance.
        /// </summary>
        private ValidationErrorToErrorMessageConverter _mySelf;

        #endregion // Data
        #region Constructors

        public ValidationErrorToErrorMessageConverter()
        {
        }

        #endregion // Constructors

        #region MarkupExtension Overrides

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            if (_mySelf == null)
            {
                _mySelf = new ValidationErrorToErrorMessageConverter();
            }
            return _mySelf;
        }

        #endregion // MarkupExtension Overrides
        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter,
            System.Globalization.CultureInfo culture)
        {
            // The as cast yields null for null or any other type, which leads to an empty result
            // instead of an exception.
            ReadOnlyObservableCollection<ValidationError> lEex = value as ReadOnlyObservableCollection<ValidationError>;
            StringBuilder lErrors = new StringBuilder();
            if (lEex != null)
            {
                foreach (var error in lEex)
                {
                    // AppendLine ends each message with a newline, so errors "A" and "B" give "A",
                    // a newline, "B" and a newline.
                    lErrors.AppendLine(error.ErrorContent.ToString());
                }
                return lErrors;
            }
            return lErrors;
        }

        public object ConvertBack(object value, Type targetType, object parameter,
            System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        #endregion
    }
}
