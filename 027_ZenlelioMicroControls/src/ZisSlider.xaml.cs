/*
 * Extends Slider with a text form of its value, FormattedValue, kept in step in both directions.
 * When TickValues is set, Value is treated as an index into that list, so FormattedValue,
 * FormattedMinimum and FormattedMaximum show list entries rather than raw positions.
 * OnValueChanged turns a new Value into text, and FormattedValueChanged parses changed text back
 * into Value. The shared lockChange flag stops each of them from re-triggering the other. The
 * mouse wheel steps the value, and snapping to Ticks runs after each value change.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Globalization;

namespace Zenlelio.Micro.Controls
{
    public partial class ZisSlider : Slider
    {
        /// <summary>
        /// Set while one side of the value/text sync is writing the other; FormattedValueChanged
        /// ignores text changes and OnValueChanged skips reformatting while it is true.
        /// </summary>
        private bool lockChange = false;
        /// <summary>
        /// Index into Ticks of the tick that CheckTicks last snapped to.
        /// </summary>
        private int currentTick = 0;

        public ZisSlider()
            : base()
        {
            InitializeComponent();

            // With the default ValueFormat "N0" and Value 0 this gives "0". Because lockChange is
            // still false, FormattedValueChanged parses that text straight back into Value.
            FormattedValue = Value.ToString(ValueFormat, new CultureInfo("en-US"));
            MouseWheel += new MouseWheelEventHandler(ZisSlider_MouseWheel);
        }

        void ZisSlider_MouseWheel(object sender, MouseWheelEventArgs e)
        {
            // Nothing happens when the event source is not a Slider.
            Slider current = e.Source as Slider;
            System.Diagnostics.Debug.WriteLine(e.Delta);
            if (current != null)
            {
                // Holding the left Shift key selects the large change, otherwise the small one. A
                // positive Delta (wheel turned away from the user) runs the Decrease command and a
                // negative one the Increase command, with the current Value as parameter and the
                // slider as target.
                if ((Keyboard.GetKeyStates(Key.LeftShift) & KeyStates.Down) > 0)
                {
                    if (e.Delta > 0)
                        DecreaseLarge.Execute(current.Value, current);
                    else
                        IncreaseLarge.Execute(current.Value, current);

                }
                else
                {
                    if (e.Delta > 0)
                        DecreaseSmall.Execute(current.Value, current);
                    else
                        IncreaseSmall.Execute(current.Value, current);

                }
            }

        }

        ~ZisSlider()
        {
            lockChange = true;
        }

        /// <summary>
        /// Snaps Value to the nearer of its two neighbouring Ticks, but only when
        /// IsSnapToTickEnabled is set and Ticks is not null. It expects Ticks in ascending order. A
        /// Value below the first tick or at or above the last one is left as is, and a tie goes to
        /// the upper tick. Example: ticks 0, 10, 20 and Value 14 fall in [10, 20); 4 &lt; 6, so
        /// Value becomes 10 and currentTick 1.
        /// </summary>
        private void CheckTicks()
        {
            if (IsSnapToTickEnabled && Ticks != null)
            {
                for (int i = 0; i < Ticks.Count - 1; ++i)
                {
                    if ((Value >= Ticks[i]) && (Value < Ticks[i + 1]))
                    {
                        if (Value - Ticks[i] < Ticks[i + 1] - Value)
                        {
                            Value = Ticks[i];
                            currentTick = i;
                        }
                        else
                        {
                            Value = Ticks[i + 1];
                            currentTick = i + 1;
                        }

                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Formats the new value into FormattedValue while holding lockChange, so the
        /// FormattedValueChanged callback returns early instead of parsing the text back. When this
        /// is entered with the lock already held, as during FormattedValueChanged's own write of
        /// Value, formatting is skipped and only snapping runs.
        /// </summary>
        public void OnValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (!lockChange)
            {
                lockChange = true;

                double testDouble = 0;

                // Without TickValues the value itself is shown. It is written and reparsed with
                // en-US, so the text uses a period decimal separator whatever the current culture,
                // and "n/a" appears if parsing fails.
                if (TickValues == null || TickValues.Count == 0)
                {
                    var value = e.NewValue;
                    if (double.TryParse(value.ToString(new CultureInfo("en-US")), NumberStyles.Float, new CultureInfo("en-US"), out testDouble) == true)
                    {
                        FormattedValue = testDouble.ToString(ValueFormat, new CultureInfo("en-US"));
                    }
                    else
                    {
                        FormattedValue = "n/a";
                    }
                }
                else
                {
                    // With TickValues, Value is an index: it is rounded and clamped to the list.
                    // Example: NewValue 2.6 with three entries rounds to 3 and is clamped to 2, so
                    // the third entry is shown.
                    int tickIndex = (int)Math.Round(e.NewValue);

                    if (tickIndex >= TickValues.Count)
                        tickIndex = TickValues.Count - 1;
                    if (tickIndex < 0)
                        tickIndex = 0;

                    var value = TickValues[tickIndex];
                    if (double.TryParse(value.ToString(new CultureInfo("en-US")), NumberStyles.Float, new CultureInfo("en-US"), out testDouble) == true)
                    {
                        // Unlike the branch above, the entry is formatted without an explicit
                        // culture, so it follows the thread's current culture.
                        FormattedValue = TickValues[tickIndex].ToString(ValueFormat);
                    }
                    else
                    {
                        FormattedValue = "n/a";
                    }
                }

                lockChange = false;
            }

            // CheckTicks runs with the lock released. Writing Value here fires ValueChanged
            // again, which then reformats using the snapped value.
            bool wasLocked = lockChange;
            lockChange = false;
            this.CheckTicks();
            lockChange = wasLocked;
        }

        // Min/Max

        public double Minimum
        {
            get { return (double)GetValue(MinimumProperty); }
            set { SetValue(MinimumProperty, value); }
        }

        /// <summary>
        /// Registered on ZisSlider with its own default of 0. MinimumChanged copies each new value
        /// to RangeBase.Minimum and refreshes FormattedMinimum. Since a change callback only fires
        /// when the value actually changes, FormattedMinimum stays null until Minimum is set to
        /// something other than 0.
        /// </summary>
        public static readonly DependencyProperty MinimumProperty = DependencyProperty.Register(
            "Minimum", typeof(double), typeof(ZisSlider), new UIPropertyMetadata((double)0, new PropertyChangedCallback(ZisSlider.MinimumChanged)));

        public double Maximum
        {
            get { return (double)GetValue(MaximumProperty); }
            set { SetValue(MaximumProperty, value); }
        }

        /// <summary>
        /// Also defaults to 0, so FormattedMaximum stays null until Maximum is first set to a
        /// non-zero value.
        /// </summary>
        public static readonly DependencyProperty MaximumProperty = DependencyProperty.Register(
            "Maximum", typeof(double), typeof(ZisSlider), new UIPropertyMetadata((double)0, new PropertyChangedCallback(ZisSlider.MaximumChanged)));

        public string FormattedMinimum
        {
            get { return (string)GetValue(FormattedMinimumProperty); }
            set { SetValue(FormattedMinimumProperty, value); }
        }

        public static readonly DependencyProperty FormattedMinimumProperty = DependencyProperty.Register(
            "FormattedMinimum", typeof(string), typeof(ZisSlider), new UIPropertyMetadata());

        public string FormattedMaximum
        {
            get { return (string)GetValue(FormattedMaximumProperty); }
            set { SetValue(FormattedMaximumProperty, value); }
        }

        public static readonly DependencyProperty FormattedMaximumProperty = DependencyProperty.Register(
            "FormattedMaximum", typeof(string), typeof(ZisSlider), new UIPropertyMetadata());

        // ValueFormat

        public string ValueFormat
        {
            get { return (string)GetValue(ValueFormatProperty); }
            set { SetValue(ValueFormatProperty, value); }
        }

        /// <summary>
        /// Standard .NET numeric format string used for the value, minimum and maximum text. The
        /// default "N0" gives whole numbers with thousands separators, e.g. 1234.4 becomes "1,234"
        /// in en-US. It has no change callback, so changing it reformats nothing until the next
        /// change of Value, Minimum or Maximum.
        /// </summary>
        public static readonly DependencyProperty ValueFormatProperty = DependencyProperty.Register(
            "ValueFormat", typeof(string), typeof(ZisSlider), new UIPropertyMetadata("N0"));

        // ShowValues

        public bool ShowValues
        {
            get { return (bool)GetValue(ShowValuesProperty); }
            set { SetValue(ShowValuesProperty, value); }
        }

        public static readonly DependencyProperty ShowValuesProperty = DependencyProperty.Register(
            "ShowValues", typeof(bool), typeof(ZisSlider), new UIPropertyMetadata(false));

        // FormattedValue

        public string FormattedValue
        {
            get { return (string)GetValue(FormattedValueProperty); }
            set { SetValue(FormattedValueProperty, value); }
        }

        public static readonly DependencyProperty FormattedValueProperty = DependencyProperty.Register(
            "FormattedValue", typeof(string), typeof(ZisSlider), new UIPropertyMetadata(new PropertyChangedCallback(ZisSlider.FormattedValueChanged)));


        /// <summary>
        /// Writes the parsed number from FormattedValue back to Value. The text is parsed as en-US
        /// and may contain thousands separators, so "1,234.5" gives 1234.5; unparsable text leaves
        /// Value unchanged. It returns at once while lockChange is set, which keeps
        /// OnValueChanged's own text updates from coming back here.
        /// </summary>
        private static void FormattedValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ZisSlider slider = (ZisSlider)d;

            if (slider.lockChange)
                return;

            double testDouble = 0;

            if (double.TryParse(slider.FormattedValue, NumberStyles.Float | NumberStyles.AllowThousands, new CultureInfo("en-US"), out testDouble) == true)
            {
                // With TickValues the number is replaced by the index of the closest entry, ties
                // going to the lower index. Example: entries 1, 2, 5 and text "4" give distances
                // 3, 2, 1, so Value becomes 2.
                if (slider.TickValues != null && slider.TickValues.Count > 0)
                {
                    int nearest = 0;
                    for (int i = 1; i < slider.TickValues.Count; ++i)
                    {
                        if (Math.Abs(slider.TickValues[i] - testDouble) < Math.Abs(slider.TickValues[nearest] - testDouble))
                            nearest = i;
                    }
                    testDouble = nearest;
                }

                // The lock is held during the write so OnValueChanged keeps the text as written
                // instead of reformatting it; CheckTicks still runs, and a snap does reformat the
                // text.
                slider.lockChange = true;
                slider.Value = testDouble;
                slider.lockChange = false;
            }
        }

        /// <summary>
        /// Copies the new value to the base RangeBase.Minimum, then builds FormattedMinimum. With
        /// TickValues the minimum is an index, rounded and clamped as in OnValueChanged, and the
        /// entry at that index is shown. Otherwise the number itself is formatted in en-US.
        /// </summary>
        private static void MinimumChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ZisSlider slider = (ZisSlider)d;

            ((RangeBase)slider).Minimum = slider.Minimum;

            if (slider.TickValues != null && slider.TickValues.Count > 0)
            {
                int tickIndex = (int)Math.Round(slider.Minimum);
                if (tickIndex < 0)
                    tickIndex = 0;
                if (tickIndex >= slider.TickValues.Count)
                    tickIndex = slider.TickValues.Count - 1;

                slider.FormattedMinimum = slider.TickValues[tickIndex].ToString(slider.ValueFormat);
            }
            else
            {
                slider.FormattedMinimum = slider.Minimum.ToString(slider.ValueFormat, new CultureInfo("en-US"));
            }
        }

        /// <summary>
        /// Same steps as MinimumChanged for the upper end. Example: TickValues 10, 20, 50 and
        /// Maximum 2 give "50" with the default format.
        /// </summary>
        private static void MaximumChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ZisSlider slider = (ZisSlider)d;

            ((RangeBase)slider).Maximum = slider.Maximum;

            if (slider.TickValues != null && slider.TickValues.Count > 0)
            {
                int tickIndex = (int)Math.Round(slider.Maximum);
                if (tickIndex < 0)
                    tickIndex = 0;
                if (tickIndex >= slider.TickValues.Count)
                    tickIndex = slider.TickValues.Count - 1;

                slider.FormattedMaximum = slider.TickValues[tickIndex].ToString(slider.ValueFormat);
            }
            else
            {
                slider.FormattedMaximum = slider.Maximum.ToString(slider.ValueFormat, new CultureInfo("en-US"));
            }
        }

        // TickValues
        public DoubleCollection TickValues
        {
            get { return (DoubleCollection)GetValue(TickValuesProperty); }
            set { SetValue(TickValuesProperty, value); }
        }

        /// <summary>
        /// Registered without a change callback, so setting or replacing the list does not refresh
        /// FormattedValue, FormattedMinimum or FormattedMaximum; they follow on the next change of
        /// Value, Minimum or Maximum.
        /// </summary>
        public static readonly DependencyProperty TickValuesProperty = DependencyProperty.Register(
            "TickValues",
            typeof(DoubleCollection),
            typeof(ZisSlider),
            new UIPropertyMetadata());

        // On PreviewMouseLeftButtonUp, the value is updated if it was changed by binding

        protected override void OnPreviewMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            // ReadLocalValue returns the BindingExpression itself when Value is bound, a double
            // when it was set locally, and DependencyProperty.UnsetValue otherwise, in which case
            // neither branch below runs.
            object value = this.ReadLocalValue(Slider.ValueProperty);

            if (value is BindingExpression)
            {
                (value as BindingExpression).UpdateTarget();
            }

            if (value is double)
            {
                this.Value = (double)value;
            }
        }
    }
}
