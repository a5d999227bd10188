/*
 * Combines a text box with up and down buttons to edit one double, Value, kept between Minimum and
 * Maximum. Every Value change, whether it comes from the setter, a binding or a property callback,
 * goes through UpdateStyle. UpdateStyle snaps to TickValues when asked and rewrites FormattedValue
 * and the text box using ValueFormat under en-US culture. Typed text is parsed back on Return or
 * on losing focus and clamped to the range. The buttons step by SmallChange, or, when TickValues
 * is set, move between ticks using the currentTick index that CheckTicks keeps up to date.
 */
using System;
using System.Globalization;
using System.Media;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Controls;

namespace Zenlelio.Micro.Controls
{
    /// <summary>
    /// A blend of a typical TextBox control with a Spinner control. 
    /// This allows you to have few areas a user can scroll large numbers whilst still allowing 
    /// the user to enter values. 
    /// ObbevikSpinTextBox is used to display digital value.
    /// XAML demo:
    /// &lt;zcontrols:ObbevikSpinTextBox  x:Name="t1"  FormattedValue="{Binding ElementName=zp, Path=WidthText, Mode=TwoWay}" 
    ///    VerticalAlignment="Center" HorizontalAlignment="Left" Height="24" Minimum="20.0" Maximum="2000.0" 
    ///    Value="{Binding ElementName=zp, Path=Width, Mode=TwoWay}" IsEditable="True" LargeChange="20" /&gt; 
    /// </summary>
      
    public partial class ObbevikSpinTextBox : UserControl
    {
        /// <summary>
        /// Index into TickValues of the tick nearest the last checked Value. It starts at 0 and is
        /// changed only by CheckTicks and the two button handlers.
        /// </summary>
        private int currentTick;

        public ObbevikSpinTextBox()
        {
            InitializeComponent();
        }

        #region MaximumProperty
        
        public static readonly DependencyProperty MaximumProperty =
            DependencyProperty.Register("Maximum", typeof(double), typeof(ObbevikSpinTextBox),
                new UIPropertyMetadata(100.0));

        #endregion

        #region MinimumDependencyProperty

        public static readonly DependencyProperty MinimumProperty =
            DependencyProperty.Register("Minimum", typeof(double), typeof(ObbevikSpinTextBox),
                new UIPropertyMetadata(0.0));

        #endregion

        #region LargeChangeDependencyProperty

        public static readonly DependencyProperty LargeChangeProperty =
            DependencyProperty.Register("LargeChange", typeof(double), typeof(ObbevikSpinTextBox),
                new UIPropertyMetadata(10.0));

        #endregion

        #region SmallChangeDependencyProperty

        public static readonly DependencyProperty SmallChangeProperty =
            DependencyProperty.Register("SmallChange", typeof(double), typeof(ObbevikSpinTextBox),
                new UIPropertyMetadata(1.0));

        #endregion

        #region TickValuesDependencyProperty

        /// <summary>
        /// When set, the up and down buttons walk these values in order instead of adding
        /// SmallChange. CheckTicks only finds an interval when the values ascend.
        /// </summary>
        public static readonly DependencyProperty TickValuesProperty =
            DependencyProperty.Register("TickValues", typeof(DoubleCollection), typeof(ObbevikSpinTextBox),
                new UIPropertyMetadata());

        public DoubleCollection TickValues
        {
            get
            {
                return (DoubleCollection)GetValue(TickValuesProperty);
            }
            set
            {
                SetValue(TickValuesProperty, value);
            }
        }

        #endregion

        #region IsSnapToTickEnabledDependencyProperty

        /// <summary>
        /// Only controls whether Value is moved onto the nearest tick; currentTick is tracked
        /// either way.
        /// </summary>
        public static readonly DependencyProperty IsSnapToTickEnabledProperty =
            DependencyProperty.Register("IsSnapToTickEnabled", typeof(bool), typeof(ObbevikSpinTextBox),
                new UIPropertyMetadata(false));

        public bool IsSnapToTickEnabled
        {
            get
            {
                return (bool)GetValue(IsSnapToTickEnabledProperty);
            }
            set
            {
                SetValue(IsSnapToTickEnabledProperty, value);
            }
        }

        /// <summary>
        /// Finds neighbouring ticks with TickValues[i] &lt;= Value &lt; TickValues[i+1] and takes
        /// the nearer one, with a tie going to the upper tick. With ticks 0, 10, 20, a Value of 14
        /// selects index 1 (4 &lt; 6) and 15 selects index 2 (5 is not less than 5). A Value below
        /// the first tick, or at or above the last, leaves currentTick unchanged.
        /// </summary>
        private void CheckTicks()
        {
            if (TickValues != null)
            {
                for (int i = 0; i < TickValues.Count - 1; i++)
                {
                    if (Value >= TickValues[i] && Value < TickValues[i + 1])
                    {
                        if (Value - TickValues[i] < TickValues[i + 1] - Value)
                        {
                            if (IsSnapToTickEnabled)
                            {
                                Value = TickValues[i];
                            }
                            currentTick = i;
                            return;
                        }
                        else
                        {
                            if (IsSnapToTickEnabled)
                            {
                                Value = TickValues[i + 1];
                            }
                            currentTick = i + 1;
                            return;
                        }
                    }
                }
            }
        }
        #endregion

        #region ValueFormatDependencyProperty

        /// <summary>
        /// Numeric format for the displayed text. The default N0 shows no decimals and uses group
        /// separators, so 1234.6 displays as "1,235".
        /// </summary>
        public static readonly DependencyProperty ValueFormatProperty =
            DependencyProperty.Register("ValueFormat", typeof(string), typeof(ObbevikSpinTextBox),
                new UIPropertyMetadata("N0", new PropertyChangedCallback(ValueChanged)));

        public string ValueFormat
        {
            get
            {
                return (string)GetValue(ValueFormatProperty);
            }
            set
            {
                SetValue(ValueFormatProperty, value);
            }
        }

        #endregion

        #region ValueDependencyProperty

        /// <summary>
        /// The callback keeps the text in step when Value changes through a binding or SetValue
        /// rather than through the CLR setter.
        /// </summary>
        public static readonly DependencyProperty ValueProperty =
            DependencyProperty.Register("Value", typeof(double), typeof(ObbevikSpinTextBox),
                new UIPropertyMetadata(0.0, new PropertyChangedCallback(ValueChanged)));

        public double Value
        {
            get
            {
                return (double)GetValue(ValueProperty);
            }
            set
            {
                SetValue(ValueProperty, value);
                // SetValue raises the callback only when the value actually changes, so this
                // direct call makes assigning the current value still rewrite the text; the
                // lost-focus and mouse-up handlers rely on that.
                UpdateStyle("Value");
            }
        }

        #endregion

        #region FormattedValueDependencyProperty

        /// <summary>
        /// Output only: UpdateStyle writes the formatted text here for bindings, and nothing reads
        /// it back into Value.
        /// </summary>
        public static readonly DependencyProperty FormattedValueProperty =
            DependencyProperty.Register("FormattedValue", typeof(string), typeof(ObbevikSpinTextBox),
                new UIPropertyMetadata(""));

        public string FormattedValue
        {
            get
            {
                return (string)GetValue(FormattedValueProperty);
            }
            set
            {
                SetValue(FormattedValueProperty, value);
            }
        }

        #endregion

        #region properties

        public double Minimum
        {
            get
            {
                return (double)GetValue(MinimumProperty);
            }
            set
            {
                SetValue(MinimumProperty, value);
            }
        }

        public double Maximum
        {
            get
            {
                return (double)GetValue(MaximumProperty);
            }
            set
            {
                SetValue(MaximumProperty, value);
            }
        }

        public double SmallChange
        {
            get
            {
                return (double)GetValue(SmallChangeProperty);
            }
            set
            {
                SetValue(SmallChangeProperty, value);
            }
        }

        public double LargeChange
        {
            get
            {
                return (double)GetValue(LargeChangeProperty);
            }
            set
            {
                SetValue(LargeChangeProperty, value);
            }
        }

        #endregion

        #region IsEditableDependencyProperty

        /// <summary>
        /// Its callback reaches UpdateStyle, which maps the flag onto the text box's IsReadOnly.
        /// </summary>
        public static readonly DependencyProperty IsEditableProperty =
            DependencyProperty.Register("IsEditable", typeof(bool), typeof(ObbevikSpinTextBox),
            new UIPropertyMetadata(true, new PropertyChangedCallback(ValueChanged)));

        public bool IsEditable
        {
            get
            {
                return (bool)GetValue(IsEditableProperty);
            }
            set
            {
                SetValue(IsEditableProperty, value);
            }
        }
        
        #endregion

        #region methods

        /// <summary>
        /// Style has to be update if new property value is important
        /// for the appearance of the control.
        /// </summary>
        private static void ValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // All three registered callbacks (Value, ValueFormat and IsEditable) arrive here,
            // identified by the property name.
            ObbevikSpinTextBox ctrl = (ObbevikSpinTextBox)d;
            ctrl.UpdateStyle(e.Property.Name);
        }

        private void UpdateStyle(string Name)
        {
            // Only a Value change triggers tick checking; a format or editability change just
            // refreshes the text.
            if (Name == "Value")
            {
                CheckTicks();
            }

            // Each target is compared before assignment so an unchanged string is not written
            // again, avoiding needless change notifications and binding updates.
            if (FormattedValue != Value.ToString(ValueFormat, new System.Globalization.CultureInfo("en-US")))
            {
                FormattedValue = Value.ToString(ValueFormat, new System.Globalization.CultureInfo("en-US"));
            }

            if (textBox.Text != Value.ToString(ValueFormat, new System.Globalization.CultureInfo("en-US")))
            {
                textBox.Text = Value.ToString(ValueFormat, new System.Globalization.CultureInfo("en-US"));
            }

            if (Name == "IsEditable")
            {
                textBox.IsReadOnly = IsEditable ? false : true ;
            }
        }

        /// <summary>
        /// Without ticks, adds SmallChange and clamps to Maximum: 95 + 1 with Maximum 100 gives 96,
        /// while 99.5 gives 100. With ticks, moves to the next tick index and stops at the last
        /// one. The position comes from currentTick, not from the current Value.
        /// </summary>
        protected void UpButtonClick(object sender, RoutedEventArgs args)
        {
            if (TickValues == null)
            {
                double value = Value + SmallChange;
                if (value > Maximum)
                    value = Maximum;
                Value = value;
            }
            else
            {
                if (currentTick < (TickValues.Count - 1))
                {
                    currentTick++;
                    Value = TickValues[currentTick];
                }
            }
        }

        /// <summary>
        /// Mirror of UpButtonClick: subtracts SmallChange down to Minimum, or moves to the previous
        /// tick and stops at index 0.
        /// </summary>
        protected void DownButtonClick(object sender, RoutedEventArgs args)
        {
            if (TickValues == null)
            {
                double value = Value - SmallChange;
                if (value < Minimum)
                    value = Minimum;
                Value = value;
            }
            else
            {
                if (currentTick > 0)
                {
                    currentTick--;
                    Value = TickValues[currentTick];
                }
            }
        }

        #endregion

        #region event

        /// <summary>
        /// Parses the text the same way as ParseText, then refreshes Value from its local source. A
        /// binding is reloaded from its source and a plain local double is reassigned, so the
        /// displayed text ends up matching Value.
        /// </summary>
        private void OnTextBoxLostFocus(object sender, EventArgs e)
        {
            // Read before parsing so the kind of local value (binding expression, plain double or
            // unset) is known afterwards.
            object ValueSource = ReadLocalValue(ValueProperty);

            double d;
            // en-US culture with AllowThousands accepts text the control itself produced, such as
            // "1,235".
            if (Double.TryParse((sender as TextBox).Text, NumberStyles.Float | NumberStyles.AllowThousands, new CultureInfo("en-US"), out d))
            {
                double v = d;
                // The 1e-10 tolerance keeps values that overshoot a bound only by rounding noise.
                // For example, with Minimum 20 a parsed 19.99999999999 stays as parsed instead of
                // becoming 20.
                if (v < Minimum - 1e-10)
                    v = Minimum;
                else
                {
                    if (v > Maximum + 1e-10)
                        v = Maximum;
                }
                Value = v;
                // Updating the saved local value keeps the later reassignment from restoring the
                // value from before the edit.
                if (ValueSource is double)
                    ValueSource = v;
            }
            else
            {
                // Unparsable text is discarded and replaced with the formatted current Value.
                UpdateStyle("Value");
            }

            // A bound Value is reloaded from its source, so the control shows whatever the source
            // holds after the edit.
            if (ValueSource is BindingExpression)
            {
                (ValueSource as BindingExpression).UpdateTarget();
            }
            // When Value was a plain local double, it is set to the parsed value, or put back
            // to the value read before parsing when the text could not be parsed.
            if (ValueSource is double)
            {
                Value = (double)ValueSource;
            }

            Object focusScope = FocusManager.GetFocusScope(this);
            // Only focus within the control's own focus scope is examined.
            Object focusedElement = FocusManager.GetFocusedElement(focusScope as DependencyObject);

            if (focusedElement == textBox)
            {
                // We have to clear the current focus so that we can get the lostfocus event
                // when the user resets the focus to the textbox
                FocusManager.SetFocusedElement(focusScope as DependencyObject, null);
            }
        }

        /// <summary>
        /// On each left-button release inside the control, resynchronises Value the same way as the
        /// lost-focus handler, so the text is rewritten from the bound or local value.
        /// </summary>
        protected override void OnPreviewMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            object source = ReadLocalValue(ValueProperty);
            if (source is BindingExpression)
            {
               (source as BindingExpression).UpdateTarget(); 
            }

            if (source is double)
            {
                // Assigning the same value still runs the setter's UpdateStyle call, which
                // rewrites the text.
                Value = (double)source;
            }
        }

        protected void OnPreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Return commits the typed text without leaving the box; other keys pass through
            // unchanged.
            if (e.Key == Key.Return)
            {
                ParseText();
            }
        }

        #endregion

        private void UpdateTextBindings()
        {
            BindingExpression be = textBox.GetBindingExpression(TextBox.TextProperty);
            be.UpdateSource();
        }

        /// <summary>
        /// Clamps the parsed number to Minimum..Maximum with the same 1e-10 tolerance as the
        /// lost-focus handler. For example, "2500" with Maximum 2000 sets Value to 2000.
        /// </summary>
        private void ParseText()
        {
            double d;
            if (Double.TryParse(textBox.Text, NumberStyles.Float | NumberStyles.AllowThousands, new CultureInfo("en-US"), out d))
            {
                double v = d;
                if (v < Minimum - 1e-10)
                    v = Minimum;
                else
                {
                    if (v > Maximum + 1e-10)
                        v = Maximum;
                }
                    
                Value = v;
            }
            else
            {
                UpdateStyle("Value");
            }
        }
    }
}
