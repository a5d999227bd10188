/*
 * Restricts a WPF TextBox to whole or decimal numbers through attached properties. Setting either
 * Value or Mask hooks four handlers onto the box. PreviewTextInput filters each typed symbol and
 * rewrites the text. The pasting handler replaces the text with a validated paste. Enter or loss
 * of keyboard focus commits the text back into Value. Every path goes through ValidateValue, which
 * parses with the current culture and clamps to MinimumValue and MaximumValue. Limits are not
 * checked while typing; they are applied when text is committed or pasted, or revalidated after a
 * property change.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Globalization;

namespace Zenlelio.Micro.Data.Controls
{
    public class MaskedTextBoxBehavior
    {
        /// <summary>
        /// The bound number. Changing it rewrites the text from its ToString and revalidates, and
        /// committing the text writes it back as a double (as the text itself under Any).
        /// </summary>
        private static readonly DependencyProperty ValueProperty = DependencyProperty.RegisterAttached("Value", typeof(object),
                                                                      typeof(MaskedTextBoxBehavior),
                                                                      new FrameworkPropertyMetadata(new PropertyChangedCallback(ValueChangedCallback)));

        private static readonly DependencyProperty MaskProperty = DependencyProperty.RegisterAttached("Mask", typeof(TextBoxMaskType),
                                                                      typeof(MaskedTextBoxBehavior),
                                                                      new FrameworkPropertyMetadata(new PropertyChangedCallback(MaskChangedCallback)));

        /// <summary>
        /// NaN, the default, means no lower bound. ValidateLimits tests for it with Equals, which,
        /// unlike ==, treats NaN as equal to NaN.
        /// </summary>
        private static readonly DependencyProperty MinimumValueProperty = DependencyProperty.RegisterAttached("MinimumValue", typeof(double),
                                                                      typeof(MaskedTextBoxBehavior),
                                                                      new FrameworkPropertyMetadata(double.NaN, new PropertyChangedCallback(MinimumValueChangedCallback)));

        /// <summary>
        /// Same NaN convention as the minimum: NaN means no upper bound.
        /// </summary>
        private static readonly DependencyProperty MaximumValueProperty = DependencyProperty.RegisterAttached("MaximumValue", typeof(double),
                                                                     typeof(MaskedTextBoxBehavior),
                                                                     new FrameworkPropertyMetadata(double.NaN, new PropertyChangedCallback(MaximumValueChangedCallback)));

        #region Accessors
        public static object GetValue(DependencyObject obj)
        {
            return obj.GetValue(ValueProperty);
        }

        public static void SetValue(DependencyObject obj, object value)
        {
            obj.SetValue(ValueProperty, value);
        }

        public static double GetMinimumValue(DependencyObject obj)
        {
            return (double)obj.GetValue(MinimumValueProperty);
        }

        public static void SetMinimumValue(DependencyObject obj, double value)
        {
            obj.SetValue(MinimumValueProperty, value);
        }

        public static double GetMaximumValue(DependencyObject obj)
        {
            return (double)obj.GetValue(MaximumValueProperty);
        }

        public static void SetMaximumValue(DependencyObject obj, double value)
        {
            obj.SetValue(MaximumValueProperty, value);
        }

        public static TextBoxMaskType GetMask(DependencyObject obj)
        {
            return (TextBoxMaskType)obj.GetValue(MaskProperty);
        }

        public static void SetMask(DependencyObject obj, TextBoxMaskType value)
        {
            obj.SetValue(MaskProperty, value);
        }
        #endregion

        #region CallBack Methods
        /// <summary>
        /// Hooks the handlers onto the TextBox that carries the property and shows the new value as
        /// text, clamped and normalized by ValidateTextBox. A null value leaves the current text
        /// alone, and objects that aren't TextBoxes are ignored.
        /// </summary>
        private static void ValueChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            TextBox tb = d as TextBox;
            if (tb == null)
            {
                return;
            }

            tb.PreviewTextInput -= new TextCompositionEventHandler(TextBox_PreviewTextInput);
            tb.LostKeyboardFocus -= new KeyboardFocusChangedEventHandler(TextBox_LostKeyboardFocus);
            tb.KeyDown -= new KeyEventHandler(TextBox_KeyDown);
            DataObject.RemovePastingHandler(tb, TextBoxPastingEventHandler);

            tb.PreviewTextInput += new TextCompositionEventHandler(TextBox_PreviewTextInput);
            tb.LostKeyboardFocus += new KeyboardFocusChangedEventHandler(TextBox_LostKeyboardFocus);
            tb.KeyDown += new KeyEventHandler(TextBox_KeyDown);
            DataObject.AddPastingHandler(tb, TextBoxPastingEventHandler);

            if (e.NewValue != null)
            {
                tb.Text = e.NewValue.ToString();
                ValidateTextBox(tb);
            }
        }

        /// <summary>
        /// Same hook-up as for Value, so either property alone enables the behaviour. It then
        /// reformats the existing text for the new mask.
        /// </summary>
        private static void MaskChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            TextBox tb = d as TextBox;
            if (tb == null)
            {
                return;
            }

            tb.PreviewTextInput -= new TextCompositionEventHandler(TextBox_PreviewTextInput);
            tb.LostKeyboardFocus -= new KeyboardFocusChangedEventHandler(TextBox_LostKeyboardFocus);
            tb.KeyDown -= new KeyEventHandler(TextBox_KeyDown);
            DataObject.RemovePastingHandler(tb, TextBoxPastingEventHandler);

            tb.PreviewTextInput += new TextCompositionEventHandler(TextBox_PreviewTextInput);
            tb.LostKeyboardFocus += new KeyboardFocusChangedEventHandler(TextBox_LostKeyboardFocus);
            tb.KeyDown += new KeyEventHandler(TextBox_KeyDown);
            DataObject.AddPastingHandler(tb, TextBoxPastingEventHandler);

            ValidateTextBox(tb);
        }

        /// <summary>
        /// Revalidating at once applies a new bound to the text shown: with MinimumValue set to 5
        /// and text "3", the text becomes "5".
        /// </summary>
        private static void MinimumValueChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            TextBox tb = d as TextBox;
            ValidateTextBox(tb);
        }

        private static void MaximumValueChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            TextBox tb = d as TextBox;
            ValidateTextBox(tb);
        }
        #endregion

        #region Event Handling

        /// <summary>
        /// Text under the Simple mask is never rewritten. Invalid text, such as empty or
        /// unparseable text, is left as it is. Valid text is replaced by its clamped,
        /// culture-formatted form, so "007" under Integer becomes "7".
        /// </summary>
        private static void ValidateTextBox(TextBox tb)
        {
            if (GetMask(tb) != TextBoxMaskType.Any)
            {
                string valValue = string.Empty;
                bool valid = ValidateValue(GetMask(tb), tb.Text, GetMinimumValue(tb), GetMaximumValue(tb), out valValue);
                if (valid)
                {
                    tb.Text = valValue;
                }
            }
        }

        /// <summary>
        /// Pasted text replaces the whole box rather than being inserted at the caret, and it is
        /// clamped first: pasting "250" with MaximumValue 100 leaves "100".
        /// </summary>
        private static void TextBoxPastingEventHandler(object sender, DataObjectPastingEventArgs e)
        {
            TextBox tb = sender as TextBox;
            string text = e.DataObject.GetData(typeof(string)) as string;

            bool valid = ValidateValue(GetMask(tb), text, GetMinimumValue(tb), GetMaximumValue(tb), out text);

            if (valid && !string.IsNullOrEmpty(text))
            {
                tb.Text = text;
            }

            // The default paste is cancelled even when the text was accepted, since it has already
            // been written above; text that fails to parse is simply dropped.
            e.CancelCommand();

            // Mark the event as handled, so TextBox's native Paste handler does not get called.
            e.Handled = true;
        }

        /// <summary>
        /// Commits on focus loss, but only when a Value is present and its string differs from the
        /// text. Valid text is normalized and stored as a double (as text under Any). For invalid
        /// or empty text, Value is written back unchanged.
        /// </summary>
        private static void TextBox_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            TextBox tb = sender as TextBox;
            object oVal = MaskedTextBoxBehavior.GetValue(tb);

            if (oVal != null && oVal.ToString() != tb.Text)
            {
                string valValue = string.Empty;
                bool valid = ValidateValue(GetMask(tb), tb.Text, GetMinimumValue(tb), GetMaximumValue(tb), out valValue);
                if (valid && !String.IsNullOrEmpty(tb.Text))
                {
                    if (tb.Text != valValue)
                    {
                        tb.Text = valValue;
                    }
                    // Writing Value fires ValueChangedCallback, which copies the number back into
                    // the text.
                    MaskedTextBoxBehavior.SetValue(tb, GetMask(tb) == TextBoxMaskType.Any ? tb.Text : Convert.ToDouble(tb.Text));
                }
                else
                {
                    MaskedTextBoxBehavior.SetValue(tb, MaskedTextBoxBehavior.GetValue(tb));
                }
            }
            e.Handled = true;
        }

        /// <summary>
        /// Enter runs the same commit as losing focus. Return is marked handled even when nothing
        /// changed, and other keys pass through.
        /// </summary>
        private static void TextBox_KeyDown(object sender, KeyEventArgs e)
        {
            TextBox tb = sender as TextBox;
            if (e.Key == Key.Return)
            {
                object oVal = MaskedTextBoxBehavior.GetValue(tb);
                if (oVal != null && oVal.ToString() != tb.Text)
                {
                    string valValue = string.Empty;
                    bool valid = ValidateValue(GetMask(tb), tb.Text, GetMinimumValue(tb), GetMaximumValue(tb), out valValue);
                    if (valid && !String.IsNullOrEmpty(tb.Text))
                    {
                        if (tb.Text != valValue)
                        {
                            tb.Text = valValue;
                        }
                        MaskedTextBoxBehavior.SetValue(tb, GetMask(tb) == TextBoxMaskType.Any ? tb.Text : Convert.ToDouble(tb.Text));
                    }
                    else
                    {
                        MaskedTextBoxBehavior.SetValue(tb, MaskedTextBoxBehavior.GetValue(tb));
                    }

                    
                }
                e.Handled = true;
            }
        }

        /// <summary>
        /// Builds the text that would result from the typed symbol and writes it directly, instead
        /// of letting the TextBox insert it. Rejected symbols are swallowed by setting Handled.
        /// </summary>
        private static void TextBox_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            TextBox tb = sender as TextBox;
            bool valid = IsSymbolValid(GetMask(tb), e.Text);

            e.Handled = !valid;
            if (valid)
            {
                int caretIndex = tb.CaretIndex;

                string text = tb.Text;

                // breakLoop skips the generic insertion further down. selLength becomes 1 only
                // when a trailing "0" is appended after a new separator, so that digit is selected
                // and the next keystroke overwrites it.
                bool breakLoop = false;
                int selLength = 0;

                // Handle text selection.
                if (tb.SelectionLength > 0)
                {
                    // The selection is deleted first, so the symbol replaces it and the caret sits
                    // at the selection start.
                    text = text.Substring(0, tb.SelectionStart) + text.Substring(tb.SelectionStart + tb.SelectionLength);
                    caretIndex = tb.SelectionStart;
                }

                // Determine proposed text input.
                if (e.Text == NumberFormatInfo.CurrentInfo.NumberDecimalSeparator)
                {
                    // Ensure there's only one decimal point.
                    while (true)
                    {
                        // Every existing separator is removed while the caret stays on the same
                        // character, so the new one lands at the caret: "12.5" with the caret
                        // after "1" becomes "1.25".
                        int ptIndex = text.IndexOf(NumberFormatInfo.CurrentInfo.NumberDecimalSeparator);
                        if (ptIndex == -1)
                        {
                            break;
                        }
                        text = text.Substring(0, ptIndex) + text.Substring(ptIndex + 1);
                        if (caretIndex > ptIndex)
                        {
                            caretIndex--;
                        }
                    }
                    // Don't let user start with "."; make it "0.".
                    if (caretIndex == 0)
                    {
                        text = "0" + text;
                        caretIndex++;
                    }
                    else if ((caretIndex == 1) && ((string.Empty + text[0]) == NumberFormatInfo.CurrentInfo.NegativeSign))
                    {
                        // A leading negative sign keeps its place: "-5" with the caret after "-"
                        // becomes "-05" here and "-0.5" after insertion.
                        text = NumberFormatInfo.CurrentInfo.NegativeSign + "0" + text.Substring(1);
                        caretIndex++;
                    }

                    // At the end of the text a "0" is appended after the separator: "12" becomes
                    // "12.0", with the caret after the separator and that 0 selected.
                    if (caretIndex == text.Length)
                    {
                        selLength = 1;
                        breakLoop = true;
                        text = text + NumberFormatInfo.CurrentInfo.NumberDecimalSeparator + "0";
                        caretIndex++;
                    }
                }
                else if (e.Text == NumberFormatInfo.CurrentInfo.NegativeSign)
                {
                    // The minus is never inserted at the caret. It toggles instead, either
                    // removing every negative sign or prefixing one, and the caret moves with the
                    // text.
                    breakLoop = true;

                    // Toggle the presence of the negative sign.
                    if (tb.Text.Contains(NumberFormatInfo.CurrentInfo.NegativeSign))
                    {
                        text = text.Replace(NumberFormatInfo.CurrentInfo.NegativeSign, String.Empty);
                        if (caretIndex != 0)
                        {
                            caretIndex--;
                        }
                    }
                    else
                    {
                        text = NumberFormatInfo.CurrentInfo.NegativeSign + tb.Text;
                        caretIndex++;
                    }
                }
                if (!breakLoop)
                {
                    // Generic insertion at the caret: typing "7" between "1" and "2" gives "172".
                    text = text.Substring(0, caretIndex) + e.Text + ((caretIndex < text.Length) ? text.Substring(caretIndex) : string.Empty);
                    caretIndex++;
                }

                // Remove extraneous leading 0's, but be careful not to remove the 0 just before the decimal point.
                while ((text.Length > 1) && (text[0] == '0') && ((string.Empty + text[1]) != NumberFormatInfo.CurrentInfo.NumberDecimalSeparator))
                {
                    text = text.Substring(1);
                    // The caret moves left with each removed zero: text "0" with the caret at the
                    // end plus a typed "5" gives "05", then "5" with the caret after the 5.
                    if (caretIndex > 0)
                    {
                        caretIndex--;
                    }
                }

                // Remove extraneous leading 0's following the negative sign.
                while ((text.Length > 2) && (((string.Empty + text[0]) == NumberFormatInfo.CurrentInfo.NegativeSign)
                                                && (text[1] == '0') && ((string.Empty + text[2]) != NumberFormatInfo.CurrentInfo.NumberDecimalSeparator)))
                {
                    // For example "-007" becomes "-7", while "-0.5" is left intact.
                    text = NumberFormatInfo.CurrentInfo.NegativeSign + text.Substring(2);
                    if (caretIndex > 1)
                    {
                        caretIndex--;
                    }
                }

                // Ensure that our modifications didn't bump the char index past the end of the line (happens when deleting leading 0's).
                if (caretIndex > text.Length)
                {
                    caretIndex = text.Length;
                }

                // Store the results.
                tb.Text = text;
                // Setting Text does not update Value; that happens on Enter or focus loss.
                tb.CaretIndex = caretIndex;
                tb.SelectionStart = caretIndex;
                tb.SelectionLength = selLength;

                // Handled because the symbol was already inserted by hand; letting the event
                // through would make the TextBox insert it a second time.
                e.Handled = true;
            }
        }

        /// <summary>
        /// Returns false, with valValue empty, for null, empty or unparseable text. Integer text
        /// goes through Convert.ToInt64, so "3.5" or a number beyond the long range fails. Double
        /// text is parsed with the current culture. Both clamp the number and format it back with
        /// ToString. Any other mask passes with the trimmed text as valValue.
        /// </summary>
        private static bool ValidateValue(TextBoxMaskType mask, string value, double min, double max, out string valValue)
        {
            valValue = String.Empty;

            if (String.IsNullOrEmpty(value))
            {
                return false;
            }

            value = value.Trim();

            switch (mask)
            {
                case TextBoxMaskType.Integer:
                    try
                    {
                        long valLng = Convert.ToInt64(value);
                        double valMinMax = ValidateLimits(min, max, valLng);
                        // The clamp works in double and the result is cast to long, so a
                        // MaximumValue of 2.7 turns 5 into "2".
                        valValue = ((long)valMinMax).ToString();
                        return true;
                    }
                    catch
                    {
                    }

                    return false;

                case TextBoxMaskType.Decimal:
                    try
                    {
                        double valDbl = Convert.ToDouble(value);
                        double valMinMax = ValidateLimits(min, max, valDbl);
                        valValue = valMinMax.ToString();
                        return true;
                    }
                    catch
                    {
                    }

                    return false;

                default:
                    valValue = value;
                    return true;
            }
        }

        /// <summary>
        /// Bounds are inclusive and the minimum is tested first. With min 0 and max 100, -3 gives
        /// 0, 150 gives 100 and 42 stays 42.
        /// </summary>
        private static double ValidateLimits(double min, double max, double value)
        {
            if (!(min.Equals(double.NaN)) && (value < min))
            {
                return min;
            }
            else if (!(max.Equals(double.NaN)) && (value > max))
            {
                return max;
            }

            return value;
        }

        /// <summary>
        /// Integer accepts the negative sign and digits; Double also accepts the decimal separator.
        /// Multi-character input must be all digits. An empty string passes because the loop finds
        /// nothing to reject. Char.IsDigit also accepts non-ASCII decimal digits.
        /// </summary>
        private static bool IsSymbolValid(TextBoxMaskType mask, string str)
        {
            switch (mask)
            {
                case TextBoxMaskType.Any:
                    return true;

                case TextBoxMaskType.Integer:
                    if (str == NumberFormatInfo.CurrentInfo.NegativeSign)
                    {
                        return true;
                    }
                    break;

                case TextBoxMaskType.Decimal:
                    if ((str == NumberFormatInfo.CurrentInfo.NumberDecimalSeparator)
                        || (str == NumberFormatInfo.CurrentInfo.NegativeSign))
                    {
                        return true;
                    }
                    break;
            }

            if (mask.Equals(TextBoxMaskType.Integer) || mask.Equals(TextBoxMaskType.Decimal))
            {
                // Validate the rest of the characters.
                foreach (Char c in str)
                {
                    if (!Char.IsDigit(c))
                    {
                        return false;
                    }
                }

                return true;
            }

            // Any mask other than Simple, Integer or Double rejects every symbol.
            return false;
        }
        #endregion
    }

}
