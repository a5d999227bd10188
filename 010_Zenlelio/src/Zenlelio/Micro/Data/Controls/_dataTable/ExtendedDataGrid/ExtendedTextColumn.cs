/*
 * A text column that carries an ExtendedColumnHeader, copies its HorizontalAlignment property into
 * that header, and aligns display and edit cells from the header's value. Setting
 * NumberDecimalDigits, DecimalSeparator or GroupSeparator changes one private writable copy of the
 * invariant number format. It then swaps Binding for a two-way binding through FormatConverter,
 * with that format as the converter parameter. FormatConverter shows ints and doubles with the "n"
 * format, and turns edited text back into the converter culture's decimal separator with group
 * separators removed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using System.Globalization;

namespace Zenlelio.Micro.Data.Controls._dataTable.ExtendedDataGrid
{
    /// <summary>
    /// ExtendedTextColumn - Subclass of DataGridTextColumn with additionl Properties
    /// </summary>
    public class ExtendedTextColumn : DataGridTextColumn
    {
        /// <summary>
        /// GenerateElement and GetTextAlignment cast Header to ExtendedColumnHeader, so they rely
        /// on Header keeping this type.
        /// </summary>
        public ExtendedTextColumn()
        {
            // Equip a new header to the textColumn
            this.Header = new ExtendedColumnHeader();
        }

        /// <summary>
        /// DependencyProperty for HorizontalAlignment.
        /// </summary>
        public static readonly DependencyProperty HorizontalAlignmentProperty = DependencyProperty.Register("HorizontalAlignment", typeof(System.Windows.HorizontalAlignment), typeof(ExtendedTextColumn), new UIPropertyMetadata(HorizontalAlignment.Stretch, HorizontalAlignment_Changed));

        /// <summary>
        /// HorizontalAlignment, int value to determine the alignment of cell entries
        /// </summary>
        /// <remarks>
        /// Unlike other DependencyProperties the value will be redirected to the ExtendedColumnHeader of 
        /// this class, that contains indead a HorizontalAlignment property. Wherefor it behaves like the
        /// essential properties of DataGridColumn (TextColumn and TemplateColumn inherits directly from
        /// DataGridColumn, but i hid this enclosure unter the Header Property)
        /// </remarks>
        public System.Windows.HorizontalAlignment HorizontalAlignment
        {
          // The value lives in the dependency property, but cells read the header's TextAlignment,
          // which only the change callback updates. The Stretch default raises no callback, so the
          // header keeps its own value until this property is set.
          get { return (HorizontalAlignment)GetValue(HorizontalAlignmentProperty); }
          set { SetValue(HorizontalAlignmentProperty, value); }
        }

        private FormatConverter formatConverter = new FormatConverter();
        private Binding formattedBinding;
        private Binding unformattedBinding;
        /// <summary>
        /// Cloned because the invariant format is read-only; the setters change this copy, and
        /// every converter binding passes it as parameter.
        /// </summary>
        private NumberFormatInfo newNumberFormatInfo = (NumberFormatInfo)CultureInfo.InvariantCulture.NumberFormat.Clone();

        /// <summary>
        /// Starts at the invariant value of 2 decimals; FormatConverter treats 99 as showing all
        /// decimals of a double.
        /// </summary>
        private int numberDecimalDigits = CultureInfo.InvariantCulture.NumberFormat.NumberDecimalDigits;
        public int NumberDecimalDigits 
        {
            get
            {
                return numberDecimalDigits;
            }
            set
            {
                // Unlike the separators there is no equality check, so every assignment rebuilds
                // the binding; NumberFormatInfo accepts only 0 to 99 and throws otherwise.
                numberDecimalDigits = value;
                newNumberFormatInfo.NumberDecimalDigits = value;
                FormatTextBinding();
            }
        }

        private string decimalSeparator = CultureInfo.InvariantCulture.NumberFormat.NumberDecimalSeparator;
        public string DecimalSeparator
        {
            get
            {
                return decimalSeparator;
            }
            set
            {
                // Setting the same separator again skips the binding rebuild.
                if (decimalSeparator != value)
                {
                    decimalSeparator = value;
                    newNumberFormatInfo.NumberDecimalSeparator = value;
                    FormatTextBinding();
                }
            }
        }

        private string groupSeparator = CultureInfo.InvariantCulture.NumberFormat.NumberGroupSeparator;
        public string GroupSeparator
        {
            get
            {
                return groupSeparator;
            }
            set
            {
                if (groupSeparator != value)
                {
                    groupSeparator = value;
                    newNumberFormatInfo.NumberGroupSeparator = value;
                    FormatTextBinding();
                }
            }
        }

        /// <summary>
        /// Generate the DataGridCells for presenting their contents
        /// </summary>
        /// <param name="cell">The cell which will hold the textBox</param>
        /// <param name="dataItem">The parameter that will be added to the Databinding</param>
        /// <returns></returns>
        protected override FrameworkElement GenerateElement(DataGridCell cell, object dataItem)
        {
            // Binds the TextBlock to the column's current Binding, which after any format setter
            // is the converter binding, so cells show formatted text.
            FrameworkElement element = base.GenerateElement(cell, dataItem);
            element.SetBinding(TextBlock.TextProperty, this.Binding);

            // Display alignment is taken from the header rather than from the dependency property;
            // vertical centring is fixed.
            element.HorizontalAlignment = (this.Header as ExtendedColumnHeader).TextAlignment;
            element.VerticalAlignment = VerticalAlignment.Center;

            return element;
        }

        /// <summary>
        /// Modifies the "editmode" of a cell by parameterizing its behaviour.
        /// </summary>
        /// <param name="cell">The cell to modify</param>
        /// <param name="dataItem">The parameter that will be added to the Databinding</param>
        /// <returns></returns>
        protected override FrameworkElement GenerateEditingElement(DataGridCell cell, object dataItem)
        {
            // The base editing element is a TextBox. Once a format setter has run, the binding's
            // PropertyChanged trigger sends every keystroke through FormatConverter.ConvertBack.
            TextBox element = (TextBox)base.GenerateEditingElement(cell, dataItem);
            element.SetBinding(TextBox.TextProperty, this.Binding);

            // A TextBox needs a TextAlignment, so GetTextAlignment maps the header's
            // HorizontalAlignment to one.
            element.TextAlignment = GetTextAlignment();
            element.VerticalContentAlignment = VerticalAlignment.Center;

            return element;
        }

        /// <summary>
        /// Passes a changed HorizontalAlignment on to the column.
        /// </summary>
        /// <param name="d">Protected variable of type DependencyObject.</param>
        /// <param name="e">DependencyPropertyChangedEventArgs used for the update process.</param>
        private static void HorizontalAlignment_Changed(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Static callbacks have no instance, so the sender is cast back to the column and the
            // work forwarded.
            ExtendedTextColumn obj = d as ExtendedTextColumn;
            obj.HorizontalAlignmentChanged();
        }

        /// <summary>
        /// Hands the changed alignment over to the embedded ExtendedColumnHeader.
        /// </summary>
        private void HorizontalAlignmentChanged()
        {
            // Only an ExtendedColumnHeader holds the alignment.
            if (this.Header.GetType() == typeof(ExtendedColumnHeader))
            {
                (this.Header as ExtendedColumnHeader).TextAlignment = HorizontalAlignment;
            }
        }

        /// <summary>
        /// Returns the textAlignment of the embedded ExtendedColumnHeader.
        /// </summary>
        /// <returns>
        /// Returns various TextAlignmentTypes depending on the value which was chosen in
        /// a RadioButtonGroup (see DataTableChangePropertyWindos and ExtendedDataGridChangeColumnPropColumns)
        /// </returns>
        private TextAlignment GetTextAlignment() 
        {
            // Alignments map one to one except Stretch, which becomes Justify; e.g. Right stays
            // Right. The default branch is reached only by a value outside HorizontalAlignment's
            // four members.
            switch ((this.Header as ExtendedColumnHeader).TextAlignment)
            {
                case HorizontalAlignment.Center: return TextAlignment.Center;
                case HorizontalAlignment.Left: return TextAlignment.Left;
                case HorizontalAlignment.Right: return TextAlignment.Right;
                case HorizontalAlignment.Stretch: return TextAlignment.Justify;
                default: throw (new ArgumentOutOfRangeException("HorizontalAlignment", "Unsupported alignment type!"));
            }
        }

        /// <summary>
        /// Copies the path and mode of the current binding without a converter, so values pass
        /// unformatted. With no Binding a blank one is returned and the field is left as it was.
        /// </summary>
        private Binding GetTextBinding()
        {
            Binding oldBinding = this.Binding as Binding;
            if (oldBinding == null)
            {
                return new Binding();
            }
            unformattedBinding = new Binding()
            {
                Path = oldBinding.Path,
                Mode = oldBinding.Mode,
                ValidatesOnExceptions = true,
                ValidatesOnDataErrors = true,
                UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
            };
            return unformattedBinding;
        }

        /// <summary>
        /// Works like GetTextBinding, but forces two-way mode through FormatConverter with the
        /// column's format and stores the result in formattedBinding.
        /// </summary>
        private Binding GetFormattedTextBinding()
        {
            Binding oldBinding = this.Binding as Binding;
            if (oldBinding == null)
            {
                return new Binding();
            }
            formattedBinding = new Binding
            {
                Path = oldBinding.Path,
                Mode = BindingMode.TwoWay,
                Converter = formatConverter,
                ConverterParameter = newNumberFormatInfo,
                ValidatesOnExceptions = true,
                ValidatesOnDataErrors = true,
                UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
            };

            return formattedBinding;
        }

        private void FormatTextBinding()
        {
            Binding oldBinding = this.Binding as Binding;

            // Without an existing Binding the new one has no Path, so it binds the whole row item,
            // and it keeps the default mode.
            if (oldBinding == null)
            {
                this.Binding = new Binding
                {
                    Converter = formatConverter,
                    ConverterParameter = newNumberFormatInfo,
                    ValidatesOnExceptions = true,
                    ValidatesOnDataErrors = true,
                    UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
                };
                return;
            }

            // Keeps the path so the column still shows the same data, but forces TwoWay whatever
            // the old mode was.
            this.Binding = new Binding
            {
                Path = oldBinding.Path,
                Mode = BindingMode.TwoWay,
                Converter = formatConverter,
                ConverterParameter = newNumberFormatInfo,
                ValidatesOnExceptions = true,
                ValidatesOnDataErrors = true,
                UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
            };
        }
    }

    /// <summary>
    /// Turns numbers into text using the NumberFormatInfo passed as parameter, and turns edited
    /// text back into a form that uses the converter culture's decimal separator.
    /// </summary>
    public class FormatConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Cloned so the per-value changes below do not alter the column's shared format.
            NumberFormatInfo newNumberFormatInfo = (NumberFormatInfo)(parameter as NumberFormatInfo).Clone();

            string returnText = string.Empty;

            // DBNull, as in an empty DataTable cell, shows as empty text.
            if (value == null || DBNull.Value.Equals(value))
            {
                return returnText;
            }
            Type myType = value.GetType();
            // Only exact double and int are formatted; other types such as decimal or long show
            // their plain ToString text.
            if (myType == typeof(double) || myType == typeof(int))
            {
                double number = System.Convert.ToDouble(value);

                if (myType == typeof(int))
                {
                    // Ints never show decimals: 1234 with group separator "," becomes "1,234".
                    newNumberFormatInfo.NumberDecimalDigits = 0;
                }

                // The digits after the dot in the invariant text become the decimal count: 3.14159
                // has length 7 with the dot at 1, so 7 - 1 - 1 = 5 decimals; 42 has no dot and
                // gets 0.
                if (myType == typeof(double) && newNumberFormatInfo.NumberDecimalDigits == 99) //99 signal "all"
                {
                    string numberText = number.ToString(CultureInfo.InvariantCulture);
                    int dotposition = numberText.IndexOf(".");
                    dotposition = dotposition < 0 ? 0 : (numberText.Length - dotposition) - 1;
                    newNumberFormatInfo.NumberDecimalDigits = dotposition;
                }

                // E.g. 1234.5 with 2 decimals, decimal "," and group "." gives "1.234,50".
                returnText = number.ToString("n", newNumberFormatInfo);
            }
            else
            {
                returnText = value.ToString();
            }
            return returnText;
        }

        /// <summary>
        /// Returns text, not a number: the last decimal separator becomes the culture's, and group
        /// separators before it are removed.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            NumberFormatInfo newNumberFormatInfo = (NumberFormatInfo)(parameter as NumberFormatInfo).Clone();

            string changedText = string.Empty;
            changedText = value.ToString();

            int idx = -1;
            string nachkommaString = string.Empty;
            string vorkommaString = string.Empty;

            // The last occurrence is taken as the decimal point; e.g. "1.234,5" with decimal ","
            // gives position 5.
            int dezimalPos = changedText.LastIndexOf(newNumberFormatInfo.NumberDecimalSeparator);

            if (dezimalPos >= 0)
            {
                // Inserting the culture's separator and removing the character after it swaps a
                // one-character separator: with culture "." the text "1.234,5" becomes "1.234.,5",
                // then "1.234.5".
                changedText = changedText.Insert(dezimalPos, culture.NumberFormat.NumberDecimalSeparator);
                changedText = changedText.Remove(dezimalPos + 1, 1);

                // nachkommaString keeps the separator, here ".5", and vorkommaString is "1.234".
                nachkommaString = changedText.Substring(dezimalPos);
                vorkommaString = changedText.Substring(0, dezimalPos);
            }
            else
            {
                vorkommaString = changedText;
            }

            for (int i = 0; i < vorkommaString.Length; i++)
            {
                idx = vorkommaString.IndexOf(newNumberFormatInfo.NumberGroupSeparator);
                // An idx of -1 (none left) or 0 (separator at the start) ends the loop, so a
                // leading group separator is kept.
                if (idx <= 0)
                    break;
                // Each pass removes the first remaining group separator: "1.234" becomes "1234".
                vorkommaString = vorkommaString.Remove(idx, 1);
            }

            // The text is rejoined, e.g. "1234" + ".5" = "1234.5". Text without a decimal
            // separator, such as "1.234", comes back as "1234" with its group separators removed.
            changedText = vorkommaString + nachkommaString;

            return changedText;
        }
    }
}
