/*
 * Hosts a test control for data display together with a validation rule that accepts text only if
 * it is empty or parses as a double.
 */
using System.Windows;
using Zenlelio.Micro.CoreControls;
using Zenlelio.Micro.GUI.Controls;

namespace Zenlelio.Micro.Processing.Controls
{
    /// <summary>
    /// Test control for the data display
    /// </summary>
    public partial class DataDisplayTestControl : ExtendedUserControl
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="DataDisplayTestControl"/> class.
        /// </summary>
        public DataDisplayTestControl()
        {
            InitializeComponent();
        }
    }

    /// <summary>
    /// Value validation rule that checks if the entry is a valid float.
    /// </summary>
    public class DoubleTextValidationRule : global::System.Windows.Controls.ValidationRule
    {
        #region ValidationRule Overriden Methods

        /// <summary>
        /// When overridden in a derived class, performs validation checks on a value.
        /// </summary>
        /// <param name="value">The value from the binding target to check.</param>
        /// <param name="cultureInfo">The culture to use in this rule.</param>
        /// <returns>
        /// A <see cref="T:System.Windows.Controls.ValidationResult"/> object.
        /// </returns>
        public override global::System.Windows.Controls.ValidationResult Validate(object value, System.Globalization.CultureInfo cultureInfo)
        {
            try
            {
                // An empty string counts as valid. Parsing uses the thread's current culture. A
                // null value or one that is not a string throws here and is reported as invalid.
                if (((string)value).Length > 0)
                    double.Parse((string)value);
            }

            catch (System.Exception e)
            {
                // Every exception, whether format, overflow, cast or null, becomes a failed result
                // with its message appended.
                return new global::System.Windows.Controls.ValidationResult(false, "Illegal characters or " + e.Message);
            }
            return new global::System.Windows.Controls.ValidationResult(true, null);
        }
        #endregion
    }


}
