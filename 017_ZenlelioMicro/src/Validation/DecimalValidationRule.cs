/*
 * Accepts a binding value only when it is a string that decimal.TryParse can read; a null value, a
 * non-string value and unparsable text all fail with an empty message.
 */
using System.Globalization;
using System.Windows.Controls;

namespace Zenlelio.Micro.Validation
{
    /// <summary>
    /// Validate the input if the input value is decimal, it will return valid/invalid
    /// </summary>
    public class DecimalValidationRule : ValidationRule
    {
        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            string valueString = value as string;
            decimal localDecimal;
            if (valueString == null) return new ValidationResult(false, "");
            // The parse uses the default number style and the thread's current culture. Example:
            // "12.5" passes under a culture that uses a dot as decimal separator, while "1e3"
            // fails because exponents are not allowed.
            if (!decimal.TryParse(valueString.ToString(), out localDecimal)) return new ValidationResult(false, "");
            return new ValidationResult(true, null);
        }
    }
}
