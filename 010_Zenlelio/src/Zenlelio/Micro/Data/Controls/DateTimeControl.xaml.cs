/*
 * Wraps a DateTimeEditBox with up and down repeat buttons. Value, MinValue and MaxValue are object
 * dependency properties that accept a DateTime, an OLE Automation number or an invariant-culture
 * string, and each converts its input to a DateTime for the edit box. DateTimeType chooses which
 * parts of the box are shown. Data moves both ways: the property callbacks write into the edit
 * box, and the box's DateTimeChangedEvent writes back into Value and raises
 * DateTimeValueChangedEvent.
 */
using System.Windows;

namespace Zenlelio.Micro.Data.Controls
{
    using System;
    using System.Windows.Controls;
    using Zenlelio.Micro.CoreControls;
    using System.Globalization;

    public partial class DateTimeControl : ExtendedUserControl
    {
        public delegate void DateTimeValueChangedEventHandler(object sender, EventArgs args);

        /// <summary>
        /// Raised only after an edit in the box, not when Value is set from outside.
        /// </summary>
        public event DateTimeValueChangedEventHandler DateTimeValueChangedEvent;

        /// <summary>
        /// DateTime.Now is read once, when the static field is initialized, so every instance
        /// shares that default. WPF does not run a changed callback for a default value, so the
        /// edit box keeps its own initial value, range and parts until these properties are
        /// actually set.
        /// </summary>
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register("Value", typeof(object), typeof(DateTimeControl), new UIPropertyMetadata(DateTime.Now, OnValuePropertyChanged));
        public static readonly DependencyProperty MaxValueProperty = DependencyProperty.Register("MaxValue", typeof(object), typeof(DateTimeControl), new UIPropertyMetadata(DateTime.MaxValue, OnMaxValuePropertyChanged));
        public static readonly DependencyProperty MinValueProperty = DependencyProperty.Register("MinValue", typeof(object), typeof(DateTimeControl), new UIPropertyMetadata(DateTime.MinValue, OnMinValuePropertyChanged));
        public static readonly DependencyProperty DateTimeTypeProperty = DependencyProperty.Register("DateTimeType", typeof(ChartDateTimeType), typeof(DateTimeControl), new UIPropertyMetadata(ChartDateTimeType.DateTime, OnDateTimeTypePropertyChanged));
        public static readonly DependencyProperty ShowMillisecondsProperty = DependencyProperty.Register("ShowMilliseconds", typeof(bool), typeof(DateTimeControl), new UIPropertyMetadata(false, OnShowMillisecondsPropertyChanged));

        public object Value
        {
            get { return this.GetValue(DateTimeControl.ValueProperty); }

            set { this.SetValue(DateTimeControl.ValueProperty, value); }
        }

        public object MaxValue
        {
            get { return this.GetValue(DateTimeControl.MaxValueProperty); }

            set { this.SetValue(DateTimeControl.MaxValueProperty, value); }
        }

        public object MinValue
        {
            get { return this.GetValue(DateTimeControl.MinValueProperty); }

            set { this.SetValue(DateTimeControl.MinValueProperty, value); }
        }

        public ChartDateTimeType DateTimeType
        {
            get { return (ChartDateTimeType)this.GetValue(DateTimeControl.DateTimeTypeProperty); }

            set { this.SetValue(DateTimeControl.DateTimeTypeProperty, value); }
        }

        public bool ShowMilliseconds
        {
            get
            {
                return (bool)this.GetValue(DateTimeControl.ShowMillisecondsProperty);
            }

            // Only code calling this CLR setter goes through this check; bindings and XAML call
            // SetValue directly and reach OnShowMillisecondsPropertyChanged without it. For
            // example, with DateTimeType Date, setting true stores false.
            set
            {
                if (value && (this.DateTimeType == ChartDateTimeType.DateTime || this.DateTimeType == ChartDateTimeType.OnlyTime))
                {
                    this.SetValue(DateTimeControl.ShowMillisecondsProperty, value);
                    // The box is written here as well because the changed callback does not fire
                    // when the stored value stays the same.
                    this.datetimeEditBox.ShowMilliseconds = true;
                }
                else
                {
                    this.SetValue(DateTimeControl.ShowMillisecondsProperty, false);
                    this.datetimeEditBox.ShowMilliseconds = false;
                }
            }
        }

        public DateTimeControl()
        {
            this.InitializeComponent();

            // Edits typed or stepped in the box flow back into Value through this subscription.
            this.datetimeEditBox.DateTimeChangedEvent += this.DateTimeEditBox_ChangedEvent;
        }

        private static void OnValuePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is DateTimeControl datetimeControl)
            {
                var value = e.NewValue;

                if (value is DateTime dateTimeValue)
                {
                    datetimeControl.datetimeEditBox.Value = dateTimeValue;
                }
                else if (value is double || value is long || value is int)
                {
                    double oaValue = Convert.ToDouble(value);
                    if (double.IsNaN(oaValue))
                    {
                        oaValue = 0;
                    }

                    oaValue = Math.Max(oaValue, DateTime.MinValue.ToOADate());
                    oaValue = Math.Min(oaValue, DateTime.MaxValue.ToOADate());

                    datetimeControl.datetimeEditBox.Value = DateTime.FromOADate(oaValue);
                }
                else if (value is string stringValueAsString)
                {
                    // Parsing uses the invariant culture, so the result does not depend on the
                    // user's regional date format.
                    if (DateTime.TryParse(stringValueAsString, CultureInfo.InvariantCulture, DateTimeStyles.AllowWhiteSpaces, out DateTime parsedDateTime))
                    {
                        datetimeControl.datetimeEditBox.Value = parsedDateTime;
                    }
                    else
                    {
                        // default(DateTime) is DateTime.MinValue.
                        datetimeControl.datetimeEditBox.Value = default;
                    }
                }
                else
                {
                    // Null and any other type also reset the box to DateTime.MinValue.
                    datetimeControl.datetimeEditBox.Value = default;
                }
            }
        }

        private static void OnMaxValuePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is DateTimeControl datetimeControl)
            {
                var value = e.NewValue;

                if (value is DateTime dateTimeValue)
                {
                    datetimeControl.datetimeEditBox.MaxValue = dateTimeValue;
                }
                else if (value is double || value is long || value is int)
                {
                    double oaValue = Convert.ToDouble(value);
                    // NaN would pass through Math.Max and Math.Min unchanged, and FromOADate
                    // rejects it, so it becomes 0, which is 30 Dec 1899.
                    if (double.IsNaN(oaValue))
                    {
                        oaValue = 0;
                    }

                    oaValue = Math.Max(oaValue, DateTime.MinValue.ToOADate());
                    oaValue = Math.Min(oaValue, DateTime.MaxValue.ToOADate());

                    datetimeControl.datetimeEditBox.MaxValue = DateTime.FromOADate(oaValue);
                }
                else if (value is string stringValueAsString)
                {
                    if (DateTime.TryParse(stringValueAsString, CultureInfo.InvariantCulture, DateTimeStyles.AllowWhiteSpaces, out DateTime parsedDateTime))
                    {
                        datetimeControl.datetimeEditBox.MaxValue = parsedDateTime;
                    }
                    else
                    {
                        datetimeControl.datetimeEditBox.MaxValue = default;
                    }
                }
                else
                {
                    datetimeControl.datetimeEditBox.MaxValue = default;
                }
            }
        }

        private static void OnMinValuePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is DateTimeControl datetimeControl)
            {
                var value = e.NewValue;

                if (value is DateTime dateTimeValue)
                {
                    datetimeControl.datetimeEditBox.MinValue = dateTimeValue;
                }
                else if (value is double || value is long || value is int)
                {
                    double oaValue = Convert.ToDouble(value);
                    if (double.IsNaN(oaValue))
                    {
                        oaValue = 0;
                    }

                    oaValue = Math.Max(oaValue, DateTime.MinValue.ToOADate());
                    oaValue = Math.Min(oaValue, DateTime.MaxValue.ToOADate());

                    datetimeControl.datetimeEditBox.MinValue = DateTime.FromOADate(oaValue);
                }
                else if (value is string stringValueAsString)
                {
                    if (DateTime.TryParse(stringValueAsString, CultureInfo.InvariantCulture, DateTimeStyles.AllowWhiteSpaces, out DateTime parsedDateTime))
                    {
                        datetimeControl.datetimeEditBox.MinValue = parsedDateTime;
                    }
                    else
                    {
                        // This gives the same value as default(DateTime) in the other branches.
                        datetimeControl.datetimeEditBox.MinValue = DateTime.MinValue;
                    }
                }
                else
                {
                    datetimeControl.datetimeEditBox.MinValue = default;
                }
            }
        }

        private static void OnDateTimeTypePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is DateTimeControl datetimeControl)
            {
                ChartDateTimeType newValue = (ChartDateTimeType)e.NewValue;

                // DateTime shows every part except milliseconds, Date shows the date only, and
                // Time shows the time with seconds. Any other enum value leaves the box's flags as
                // they were.
                if (newValue == ChartDateTimeType.DateTime)
                {
                    datetimeControl.datetimeEditBox.ShowDate = true;
                    datetimeControl.datetimeEditBox.ShowTime = true;
                    datetimeControl.datetimeEditBox.ShowSeconds = true;
                    // Every mode resets milliseconds in the box without changing ShowMilliseconds,
                    // so ShowMilliseconds must be set after DateTimeType to take effect.
                    datetimeControl.datetimeEditBox.ShowMilliseconds = false;
                }
                else if (newValue == ChartDateTimeType.OnlyDate)
                {
                    datetimeControl.datetimeEditBox.ShowDate = true;
                    datetimeControl.datetimeEditBox.ShowTime = false;
                    datetimeControl.datetimeEditBox.ShowSeconds = false;
                    datetimeControl.datetimeEditBox.ShowMilliseconds = false;
                }
                else if (newValue == ChartDateTimeType.OnlyTime)
                {
                    datetimeControl.datetimeEditBox.ShowDate = false;
                    datetimeControl.datetimeEditBox.ShowTime = true;
                    datetimeControl.datetimeEditBox.ShowSeconds = true;
                    datetimeControl.datetimeEditBox.ShowMilliseconds = false;
                }
            }
        }

        private static void OnShowMillisecondsPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is DateTimeControl datetimeControl)
            {
                // Copies the stored flag without the DateTimeType check that the CLR setter
                // applies.
                datetimeControl.datetimeEditBox.ShowMilliseconds = (bool)e.NewValue;
            }
        }

        /// <summary>
        /// A RepeatButton raises Click again and again while it is held, so holding it keeps
        /// stepping the part the box treats as current.
        /// </summary>
        private void UpButton_Click(object sender, RoutedEventArgs e)
        {
            if (this.datetimeEditBox != null)
            {
                this.datetimeEditBox.IncreaseCurrentPart();
            }
        }

        private void DownButton_Click(object sender, RoutedEventArgs e)
        {
            if (this.datetimeEditBox != null)
            {
                this.datetimeEditBox.DecreaseCurrentPart();
            }
        }

        private void DateTimeEditBox_ChangedEvent(object sender, EventArgs args)
        {
            if (sender is DateTimeEditBox dateTimeEditBox)
            {
                // Value always receives a DateTime here, so bindings see a DateTime even when the
                // value was first set as a number or a string.
                this.Value = dateTimeEditBox.Value;

                if (this.DateTimeValueChangedEvent != null)
                {
                    this.DateTimeValueChangedEvent(this, new EventArgs());
                }
            }
        }
    }
}
