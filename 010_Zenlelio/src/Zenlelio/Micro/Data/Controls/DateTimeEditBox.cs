/*
 * Renders a date and time as a row of separately editable fields on a Canvas and lets the user
 * change one field at a time. InitParts reads the current culture's short date and long time
 * patterns to build the ordered parts list. OnRender draws each part, records its rectangle for
 * mouse hit testing and places separators between parts. Key, text and mouse handlers move
 * selectedPartIndex and route changes through ScrollCurrPart, ScrollCurrPartToLimit, PushDigit,
 * ChangeAmPm or ParseEditModeValue, and all of these end in InternalSetValue. InternalSetValue
 * clamps to MinValue and MaxValue and raises DateTimeChangedEvent, while the public Value setter
 * clamps and redraws without raising it.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using Zenlelio.Micro.Application;

namespace Zenlelio.Micro.Data.Controls
{
    /// <summary>
    /// Custom control representing a editbox containing date/time values
    /// </summary>
    public class DateTimeEditBox : System.Windows.Controls.Canvas
    {
        #region Types, data members

        /// <summary>
        /// Identifies which field of the value a part displays and edits; every scroll, limit and
        /// digit handler switches on it to decide which component of the DateTime to change.
        /// </summary>
        private enum DateTimePartType
        {
            /// <summary>
            /// Stands for no usable part: the scroll methods fall back to it when selectedPartIndex
            /// is -1 or beyond parts.Count, and then change nothing.
            /// </summary>
            NO = 0,
            DAY = 1,
            MONTH = 2,
            YEAR = 3,
            HOUR = 4,
            MIN = 5,
            SEC = 6,
            MSEC = 7,
            AMPM = 8
        };

        /// <summary>
        /// One displayed field: its fixed type plus the rectangle it occupied in the last render,
        /// which GetPartFromPoint uses to map a mouse click to a part index.
        /// </summary>
        private sealed class DateTimePart
        {
            private Rect partRect;
            private DateTimePartType partType;

            public DateTimePart(DateTimePartType type, Rect rc)
            {
                this.partType = type;
                this.partRect = rc;
            }

            /// <summary>
            /// Rewritten by OnRender on every pass; parts are created with a zero-sized rectangle,
            /// so mouse hit testing only works once the control has been rendered with the current
            /// parts list.
            /// </summary>
            public Rect PartRect
            {
                get
                {
                    return partRect;
                }
                set
                {
                    partRect = value;
                }
            }

            public DateTimePartType PartType
            {
                get
                {
                    return partType;
                }
            }
        }

        /// <summary>
        /// This delegate is issued every time the time value changes.        
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        public delegate void DateTimeChangedEventHandler(object sender, EventArgs args);

        /// <summary>
        /// This delegate is issued every time the time value changes.
        /// </summary>
        public event DateTimeChangedEventHandler DateTimeChangedEvent;

        /// <summary>
        /// The edited value; every change made through the user interface goes through
        /// InternalSetValue, which clamps it into minValue..maxValue.
        /// </summary>
        private DateTime value = DateTime.Now;
        /// <summary>
        /// Bounds default to the full DateTime range, so nothing is clamped until a caller narrows
        /// them.
        /// </summary>
        private DateTime maxValue = DateTime.MaxValue;
        private DateTime minValue = DateTime.MinValue;

        /// <summary>
        /// Layout switches read by InitParts; milliseconds appear only when seconds do, and seconds
        /// only when the time is shown, which the property setters enforce.
        /// </summary>
        private bool showDate;
        private bool showTime;
        private bool showSeconds;
        private bool showMilliseconds;

        /// <summary>
        /// Text drawn between adjacent date parts and between adjacent hour, minute and second
        /// parts; InitParts overwrites these defaults with the current culture's separators.
        /// </summary>
        private string dateSeparator;
        private string timeSeparator;

        /// <summary>
        /// Set by InitParts from the culture's long time pattern. When it is false, the hour shows
        /// as 01-12 and an AMPM part is appended, and the designators hold the culture's AM and PM
        /// strings that ChangeAmPm matches typed letters against.
        /// </summary>
        private bool is24HourFormat;
        private string designatorAm;
        private string designatorPm;

        /// <summary>
        /// Parts in display order; the index positions here are what selectedPartIndex, OnRender
        /// and GetPartFromPoint all refer to, so InitParts rebuilds the list as a whole.
        /// </summary>
        private List<DateTimePart> parts;
        /// <summary>
        /// Index into parts of the part that receives keys, or -1 when none is selected; OnGotFocus
        /// sets it to 0 and mouse clicks on a part move it.
        /// </summary>
        private int selectedPartIndex;
        /// <summary>
        /// Digits typed so far for the selected part as a number, or -1 when typing has not begun.
        /// PushDigit uses it to combine successive keystrokes, and navigation resets it so the next
        /// digit starts a new number.
        /// </summary>
        private int previousNumber;
        /// <summary>
        /// The partly typed number shown in place of the real field value while isPartInEditMode is
        /// set; it is only written into value once complete or when ParseEditModeValue commits it.
        /// </summary>
        private int editModeNumber;

        /// <summary>
        /// True while the control is focused or being used; OnRender highlights the selected part
        /// only when this is set.
        /// </summary>
        private bool isActive;
        /// <summary>
        /// Whether FormatPart shows editModeNumber instead of the stored value for the selected
        /// part; it is cleared when a number is committed, on navigation and on focus changes.
        /// </summary>
        private bool isPartInEditMode;

        private Typeface textTypeface;
        private double textFontSize;
        /// <summary>
        /// Reassigned during each render from application resources, so the constructor's white
        /// brush is only used when none of those resources is found.
        /// </summary>
        private Brush textBrush;

        #endregion

        #region Constructor

        /// <summary>
        /// Constructor
        /// </summary>
        public DateTimeEditBox()
        {
            // The control must be focusable to receive keyboard and text input at all.
            this.Focusable = true;
            // A transparent, non-null background makes the whole Canvas area hit-testable, so
            // mouse clicks on empty space and between parts still reach OnMouseLeftButtonDown.
            this.Background = Brushes.Transparent;
            this.value = DateTime.Now;

            parts = new List<DateTimePart>();

            showDate = true;
            showTime = true;
            showSeconds = true;
            showMilliseconds = false;

            is24HourFormat = true;

            dateSeparator = "/";
            timeSeparator = ":";
            designatorAm = string.Empty;
            designatorPm = string.Empty;

            // -1 in all three marks no selection and no digits typed.
            selectedPartIndex = -1;
            previousNumber = -1;
            editModeNumber = -1;

            isActive = false;
            isPartInEditMode = false;

            textTypeface = new Typeface(ApplicationOptions.FontFamily);
            textBrush = Brushes.White;
            textFontSize = 11;

            // Builds the parts from the current culture now so the control can render before any
            // property is set.
            InitParts();
        }

        #endregion

        #region Proerties

        /// <summary>
        /// Get and set date/time
        /// </summary>
        public DateTime Value
        {
            get
            {
                return this.value;
            }
            set
            {
                // Clamps into MinValue..MaxValue, then rebuilds the parts so a culture change is
                // picked up; unlike InternalSetValue, this path does not raise
                // DateTimeChangedEvent.
                this.value = value;
                if (this.value > maxValue)
                    this.value = maxValue;
                if (this.value < minValue)
                    this.value = minValue;
                InitParts();
                this.InvalidateVisual();
            }
        }

        /// <summary>
        /// Get and set maximum date/time value
        /// </summary>
        public DateTime MaxValue
        {
            get
            {
                return maxValue;
            }
            // Only stores the bound; the current value is not re-clamped until it is next assigned
            // or edited, and MinValue behaves the same way.
            set
            {
                maxValue = value;
            }
        }

        /// <summary>
        /// Get and set minimum date/time value
        /// </summary>
        public DateTime MinValue
        {
            get
            {
                return minValue;
            }
            set
            {
                minValue = value;
            }
        }

        /// <summary>
        /// Get and set whether show date time
        /// </summary>
        public bool ShowDate
        {
            get
            {
                return showDate;
            }
            // Toggling the date parts changes the length of parts, so the list is rebuilt and the
            // control redrawn.
            set
            {
                showDate = value;
                InitParts();
                this.InvalidateVisual();
            }
        }

        /// <summary>
        /// Get and set whether show time
        /// </summary>
        public bool ShowTime
        {
            get
            {
                return showTime;
            }
            set
            {
                showTime = value;
                InitParts();
                this.InvalidateVisual();
            }
        }

        /// <summary>
        /// Get and set whether show second or not.
        /// </summary>
        public bool ShowSeconds
        {
            get
            {
                return showSeconds;
            }
            set
            {
                // Ignored while the time is hidden, so ShowSeconds must be set after ShowTime is
                // true; ShowMilliseconds in turn needs both.
                if (showTime)
                {
                    showSeconds = value;
                    InitParts();
                    this.InvalidateVisual();
                }
            }
        }

        /// <summary>
        /// Get and set whether show millisecond
        /// </summary>
        public bool ShowMilliseconds
        {
            get
            {
                return showMilliseconds;
            }
            set
            {
                // Needs both flags already true; otherwise the assignment is silently dropped.
                if (showTime && showSeconds)
                {
                    showMilliseconds = value;
                    InitParts();
                    this.InvalidateVisual();
                }
            }
        }

        #endregion

        #region Public Functions

        /// <summary>
        /// Increases the value of the current part
        /// </summary>     
        public bool IncreaseCurrentPart()
        {
            // Returns false when no part is selected, so a caller can tell the call changed
            // nothing.
            if (selectedPartIndex == -1)
                return false;
            isActive = true;
            // Dropping previousNumber means a digit typed afterwards starts a fresh number instead
            // of extending one typed before the step.
            previousNumber = -1;
            ScrollCurrPart(1);
            this.InvalidateVisual();
            return true;
        }

        /// <summary>
        /// Decrease the value of the current part
        /// </summary>
        public bool DecreaseCurrentPart()
        {
            if (selectedPartIndex == -1)
                return false;
            isActive = true;
            previousNumber = -1;
            ScrollCurrPart(-1);
            this.InvalidateVisual();
            return true;
        }

        #endregion

        #region Overriden Event Handlers

        /// <summary>
        /// Initializes the control.
        /// </summary>
        protected override void OnInitialized(EventArgs e)
        {
            // Recreates the typeface once initialization finishes, so
            // ApplicationOptions.FontFamily is read again at that point rather than only in the
            // constructor.
            base.OnInitialized(e);
            textTypeface = new Typeface(ApplicationOptions.FontFamily);
        }

        /// <summary>
        /// When any properites change
        /// </summary>
        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            // Any dependency property change, such as IsEnabled or size, triggers a redraw because
            // OnRender picks brushes and clips from those values.
            base.OnPropertyChanged(e);
            this.InvalidateVisual();
        }

        /// <summary>
        /// When text input 
        /// </summary>
        protected override void OnPreviewTextInput(TextCompositionEventArgs e)
        {
            base.OnPreviewTextInput(e);

            // Only the first character is classified. Digits feed PushDigit, and letters change
            // the AM/PM part when it is the selected one; any other text is just consumed.
            if (char.IsDigit(e.Text, 0))
            {
                // Push digit
                try
                {
                    // Converts the whole text, so a digit that char.IsDigit accepts but
                    // Convert.ToInt32 cannot parse throws and lands in the catch below.
                    int digit = Convert.ToInt32(e.Text);
                    this.PushDigit(digit);
                }
                catch (Exception ex) when (ex is FormatException || ex is OverflowException)
                {
                    // On a parse failure the method returns early, skipping the redraw and leaving
                    // e.Handled false so the text continues routing.
                    if (ex != null)
                        return;
                }
            }
            else if (char.IsLetter(e.Text, 0))
            {
                // AM/PM designator
                if (selectedPartIndex >= 0 && selectedPartIndex < parts.Count && parts[selectedPartIndex].PartType == DateTimePartType.AMPM)
                    this.ChangeAmPm(e.Text[0]);
            }

            // Marking all other text handled keeps typed characters from reaching anything else
            // while this control has focus.
            this.InvalidateVisual();
            e.Handled = true;
        }

        /// <summary>
        /// When any key down
        /// </summary>
        protected override void OnKeyDown(KeyEventArgs e)
        {
            // Any key activates the highlight, including keys not handled below; keys not listed,
            // such as Tab, leave e.Handled false and keep routing.
            isActive = true;

            switch (e.Key)
            {
                // Left and Right commit any pending digits through SelectPrev or SelectNext and
                // wrap around the ends of the part list.
                case Key.Left:
                    previousNumber = -1;
                    SelectPrev();
                    e.Handled = true;
                    break;
                case Key.Right:
                    previousNumber = -1;
                    SelectNext();
                    e.Handled = true;
                    break;
                case Key.Up:
                    previousNumber = -1;
                    ScrollCurrPart(1);
                    e.Handled = true;
                    break;
                case Key.Down:
                    previousNumber = -1;
                    ScrollCurrPart(-1);
                    e.Handled = true;
                    break;
                // Home passes true, which ScrollCurrPartToLimit treats as the lowest value of the
                // part (day 1, January, year 1, zero for time fields); End passes false for the
                // highest.
                case Key.Home:
                    previousNumber = -1;
                    ScrollCurrPartToLimit(true);
                    e.Handled = true;
                    break;
                case Key.End:
                    previousNumber = -1;
                    ScrollCurrPartToLimit(false);
                    e.Handled = true;
                    break;
                // Space only toggles AM/PM; on any other part it is left unhandled.
                case Key.Space:
                    if (selectedPartIndex >= 0 && selectedPartIndex < parts.Count)
                    {
                        if (parts[selectedPartIndex].PartType == DateTimePartType.AMPM)
                        {
                            previousNumber = -1;
                            ScrollCurrPart(1);
                            e.Handled = true;
                        }
                    }
                    break;
            }
            // Redraws even when the key was not handled, so the highlight set above becomes
            // visible.
            this.InvalidateVisual();
        }

        /// <summary>
        /// Mouse left button down
        /// </summary>
        /// <param name="e"></param>
        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);
            // Focus may raise OnGotFocus, which selects part 0; the hit test below then overrides
            // that with the clicked part.
            this.Focus();
            isActive = true;
            // A pending digit entry on the old part is committed before the selection moves; if it
            // is out of range, it is dropped because isPartInEditMode is cleared next.
            ParseEditModeValue();
            previousNumber = -1;
            isPartInEditMode = false;

            // Uses rectangles recorded in the last OnRender; clicks on separators or empty space
            // return -1 and keep the current selection.
            int partID = GetPartFromPoint(e.GetPosition(this));
            if (partID != -1)
                selectedPartIndex = partID;

            this.InvalidateVisual();
        }

        /// <summary>
        /// When the control lost foucs
        /// </summary>
        /// <param name="e"></param>
        protected override void OnLostFocus(RoutedEventArgs e)
        {
            base.OnLostFocus(e);
            // Pending digits are discarded here rather than committed, and the highlight is turned
            // off.
            isActive = false;
            previousNumber = -1;
            isPartInEditMode = false;
            this.InvalidateVisual();
        }

        /// <summary>
        /// When the control got foucs
        /// </summary>
        /// <param name="e"></param>
        protected override void OnGotFocus(RoutedEventArgs e)
        {
            base.OnGotFocus(e);
            isActive = true;
            // Always starts at the first displayed part, whichever part was selected before focus
            // was lost.
            selectedPartIndex = 0;
            previousNumber = -1;
            isPartInEditMode = false;
            this.InvalidateVisual();
        }

        /// <summary>
        /// When rendering
        /// </summary>
        protected override void OnRender(DrawingContext dc)
        {
            // A one-pixel inset leaves room around the background; rcBox is also the bound used
            // below to skip text that would not fit.
            Rect rcBox = new Rect(new Size(this.ActualWidth, this.ActualHeight));
            rcBox.Inflate(-1, -1);

            // The background brush comes from application resources by key; TryFindResource
            // returns null when the key is absent, and the rectangle is then drawn with no fill.
            if (this.IsEnabled)
                dc.DrawRectangle(System.Windows.Application.Current.TryFindResource("TextBox_Default_Layer1") as Brush, null, rcBox);
            else
                dc.DrawRectangle(System.Windows.Application.Current.TryFindResource("TextBox_Disabled_Layer1") as Brush, null, rcBox);

            // x is the left edge of the next part; it starts 2 pixels in and advances after each
            // part by the text width plus a separator width.
            double x = rcBox.Left + 2;
            for (int i = 0; i < parts.Count; i++)
            {
                // Draw text
                string str = FormatPart(i);

                Rect rc = rcBox;
                rc.X = x;

                if (this.IsEnabled)
                {
                    // The focused-text brush is used only for the selected part while active; a
                    // missing resource leaves textBrush at whatever the previous part used.
                    if (isActive && (i == selectedPartIndex))
                    {
                        object brush = System.Windows.Application.Current.TryFindResource("TextBox_Focused_Text");
                        if (brush != null)
                            textBrush = (brush as Brush);
                    }
                    else
                    {
                        object brush = System.Windows.Application.Current.TryFindResource("TextBox_Default_Text");
                        if (brush != null)
                            textBrush = (brush as Brush);
                    }
                }
                else
                {
                    object brush = System.Windows.Application.Current.TryFindResource("TextBox_Disabled_Text");
                    if (brush != null)
                        textBrush = (brush as Brush);
                }

                // Calculate position to display text
                FormattedText formats = new FormattedText(str, CultureInfo.CurrentUICulture, FlowDirection.LeftToRight, textTypeface, textFontSize, textBrush);
                // Half of the spare height, so the text is centred vertically; for a 24-pixel box
                // and 14-pixel text this is 5.
                double vyAdd = (rc.Height - formats.Height) / 2;

                double xpos = rc.Left;
                double ypos = rc.Top + vyAdd;
                // The part's rectangle spans the text width, including trailing spaces, from the
                // current x; it is stored on the part for GetPartFromPoint and used for the focus
                // frame.
                Rect partRC = new Rect(new Point(xpos, ypos), new Point(rc.Left + formats.WidthIncludingTrailingWhitespace, rc.Top + formats.Height));

                // update this partrect
                parts[i].PartRect = partRC;

                // Draw focused part
                if (this.IsEnabled)
                {
                    if (isActive && i == selectedPartIndex)
                        dc.DrawRectangle(System.Windows.Application.Current.TryFindResource("TextBox_Focused_Frame") as Brush, null, partRC);
                }

                // Text is drawn only when its whole rectangle lies inside the box, so parts that
                // overflow a narrow control are omitted instead of clipped.
                if (rcBox.Contains(partRC))
                    dc.DrawText(formats, partRC.TopLeft);

                // Draw separator
                string separator = "x";
                // The placeholder "x" is never drawn; it only provides the gap width used between
                // parts that get no separator, such as between the year and the hour.
                bool drawseparator = false;

                if (i < (parts.Count - 1))
                {
                    // The separator depends on both neighbours: date-date gets the culture date
                    // separator, while hour-minute and minute-second get the time separator.
                    if ((IsDatePart(i) && IsDatePart(i + 1)))
                    {
                        separator = dateSeparator;
                        drawseparator = true;
                    }
                    if ((IsTimePart(i) && IsTimePart(i + 1)))
                    {
                        separator = timeSeparator;
                        drawseparator = true;
                    }
                    // Seconds followed by milliseconds get a dot; since IsTimePart excludes MSEC
                    // and AMPM, the boundary before AMPM falls to the placeholder gap.
                    if (IsTimePart(i) && IsMilliSecondTimePart(i + 1))
                    {
                        separator = ".";
                        drawseparator = true;
                    }
                }

                // Measured even when not drawn, so the x advance below always includes a
                // separator-sized gap.
                formats = new FormattedText(separator, CultureInfo.CurrentUICulture, FlowDirection.LeftToRight, textTypeface, textFontSize, textBrush);
                if (drawseparator == true)
                {
                    Point ptLeftTop = partRC.TopRight;
                    Point ptRightTop = new Point(partRC.Right + formats.WidthIncludingTrailingWhitespace, partRC.Top + formats.Height);
                    // Both the separator's top-left and its far corner must be inside the box
                    // before it is drawn.
                    if (rcBox.Contains(ptLeftTop) && rcBox.Contains(ptRightTop))
                        dc.DrawText(formats, partRC.TopRight);
                }

                // The next part starts after this part and its separator or placeholder gap, so
                // layout is recomputed from scratch each render and a rebuilt parts list needs no
                // stored positions.
                x = partRC.Right + formats.WidthIncludingTrailingWhitespace;
            }
        }

        #endregion

        #region Private Functions

        /// <summary>
        /// Init parts
        /// </summary>
        private void InitParts()
        {
            // Starting from an empty list gives the same result on repeated calls with the same
            // flags and culture.
            parts.Clear();

            if (showDate)
            {
                // The order of the date parts follows the culture's short date pattern, for
                // example "M/d/yyyy" or "dd.MM.yyyy".
                string shortPattern = DateTimeFormatInfo.CurrentInfo.ShortDatePattern;
                // Change lowcase to upcase  to easy calculate position
                shortPattern = shortPattern.ToUpper();
                // After upper-casing, the first Y, M and D give each field's position; in
                // "M/D/YYYY" these are 4, 0 and 2, which selects M-D-Y.
                int datePosYear = shortPattern.IndexOf('Y', 0);
                int datePosMonth = shortPattern.IndexOf('M', 0);
                int datePosDay = shortPattern.IndexOf('D', 0);

                // If any of the three letters is missing, the method returns at once, leaving
                // parts empty and adding no time parts either.
                if ((datePosYear == -1) || (datePosMonth == -1) || (datePosDay == -1))
                    return;

                // Y-M-D
                if ((datePosYear < datePosMonth) && (datePosYear < datePosDay))
                {
                    // Year comes first, as in "YYYY-MM-DD" with positions 0, 5 and 8.
                    parts.Add(new DateTimePart(DateTimePartType.YEAR, new Rect()));
                    parts.Add(new DateTimePart(DateTimePartType.MONTH, new Rect()));
                    parts.Add(new DateTimePart(DateTimePartType.DAY, new Rect()));
                }
                // M-D-Y
                else if ((datePosMonth < datePosDay) && (datePosMonth < datePosYear))
                {
                    parts.Add(new DateTimePart(DateTimePartType.MONTH, new Rect()));
                    parts.Add(new DateTimePart(DateTimePartType.DAY, new Rect()));
                    parts.Add(new DateTimePart(DateTimePartType.YEAR, new Rect()));
                }
                else
                {
                    // Any other order, such as "DD.MM.YYYY" where the day is first, falls through
                    // to day-month-year.
                    parts.Add(new DateTimePart(DateTimePartType.DAY, new Rect()));
                    parts.Add(new DateTimePart(DateTimePartType.MONTH, new Rect()));
                    parts.Add(new DateTimePart(DateTimePartType.YEAR, new Rect()));
                }
                // Update the datestion separator.
                dateSeparator = DateTimeFormatInfo.CurrentInfo.DateSeparator;
            }
            // Time parts always follow the date parts: hour and minute, then the optional second
            // and millisecond parts.
            if (showTime)
            {
                string longPattern = DateTimeFormatInfo.CurrentInfo.LongTimePattern;
                parts.Add(new DateTimePart(DateTimePartType.HOUR, new Rect()));
                parts.Add(new DateTimePart(DateTimePartType.MIN, new Rect()));
                if (showSeconds)
                    parts.Add(new DateTimePart(DateTimePartType.SEC, new Rect()));
                // Tests showSeconds again because showMilliseconds may still be true after
                // ShowSeconds was turned off.
                if (showMilliseconds && showSeconds)
                    parts.Add(new DateTimePart(DateTimePartType.MSEC, new Rect()));

                // Check 12/24 hour format
                is24HourFormat = true;
                // A lowercase 't' anywhere in the long time pattern marks a 12-hour culture; the
                // search is case-sensitive, so an uppercase letter in the pattern does not count.
                int Hpos = longPattern.IndexOf('t', 0);
                if (Hpos != -1)
                {
                    is24HourFormat = false;
                    designatorAm = DateTimeFormatInfo.CurrentInfo.AMDesignator;
                    designatorPm = DateTimeFormatInfo.CurrentInfo.PMDesignator;
                    // The AMPM part is added after the last time part, so it is always the final
                    // part in the list.
                    parts.Add(new DateTimePart(DateTimePartType.AMPM, new Rect()));
                }

                // Update the time separator.
                timeSeparator = DateTimeFormatInfo.CurrentInfo.TimeSeparator;
            }
        }
        /// <summary>
        /// Format part
        /// </summary>
        private string FormatPart(int partID)
        {
            // Returns an empty string for an index beyond the list, so a stale index yields empty
            // text instead of an exception.
            string strPart = string.Empty;
            if (parts.Count == 0 || partID >= parts.Count)
                return strPart;

            switch (parts[partID].PartType)
            {
                case DateTimePartType.NO:
                    strPart = string.Empty;
                    break;
                case DateTimePartType.DAY:
                    // The selected part shows the number typed so far, right-aligned to the field
                    // width with spaces, so a first digit 3 shows as " 3"; other parts show the
                    // stored value zero-padded.
                    if (isPartInEditMode && (partID == selectedPartIndex))
                        strPart = string.Format("{0,2}", this.editModeNumber);
                    else
                        strPart = this.value.ToString("dd");
                    break;
                case DateTimePartType.MONTH:
                    if (isPartInEditMode && (partID == selectedPartIndex))
                        strPart = string.Format("{0,2}", this.editModeNumber);
                    else
                        strPart = this.value.ToString("MM");
                    break;
                case DateTimePartType.YEAR:
                    if (isPartInEditMode && (partID == selectedPartIndex))
                        strPart = string.Format("{0,4}", this.editModeNumber);
                    else
                        strPart = this.value.ToString("yyyy");
                    break;

                case DateTimePartType.HOUR:
                    if (isPartInEditMode && (partID == selectedPartIndex))
                        strPart = string.Format("{0,2}", this.editModeNumber);
                    else
                        strPart = this.value.ToString(is24HourFormat ? "HH" : "hh");
                    break;
                case DateTimePartType.MIN:
                    if (isPartInEditMode && (partID == selectedPartIndex))
                        strPart = string.Format("{0,2}", this.editModeNumber);
                    else
                        strPart = this.value.ToString("mm");
                    break;
                case DateTimePartType.SEC:
                    if (isPartInEditMode && (partID == selectedPartIndex))
                        strPart = string.Format("{0,2}", this.editModeNumber);
                    else
                        strPart = this.value.ToString("ss");
                    break;
                case DateTimePartType.MSEC:
                    // Milliseconds are formatted from the integer with three digits, so 5 shows as
                    // "005"; the edit display pads to width 3 with spaces instead.
                    if (isPartInEditMode && (partID == selectedPartIndex))
                        strPart = string.Format("{0,3}", this.editModeNumber);
                    else
                        strPart = this.value.Millisecond.ToString("d3");
                    break;
                case DateTimePartType.AMPM:
                    // The AM/PM text is always taken from value because digit entry never applies
                    // to it.
                    strPart = this.value.ToString("tt");
                    break;
            }

            return strPart;
        }

        /// <summary>
        /// Return the part that contains the specified point
        /// </summary>
        private int GetPartFromPoint(Point point)
        {
            // The first rectangle containing the point wins; parts do not overlap in the layout
            // OnRender produces.
            for (int i = 0; i < parts.Count; i++)
            {
                if (parts[i].PartRect.Contains(point))
                {
                    return i;
                }
            }
            return -1;
        }

        /// <summary>
        /// Check the part is date part or not
        /// </summary>
        private bool IsDatePart(int partID)
        {
            // Day, month and year count as date parts; the separator logic needs both neighbours
            // to qualify.
            if (parts.Count == 0 || partID >= parts.Count)
                return false;
            DateTimePartType type = parts[partID].PartType;

            if (type == DateTimePartType.DAY || type == DateTimePartType.MONTH || type == DateTimePartType.YEAR)
                return true;
            return false;
        }

        /// <summary>
        /// Check the part is time part or not
        /// </summary>
        private bool IsTimePart(int partID)
        {
            if (parts.Count == 0 || partID >= parts.Count)
                return false;
            DateTimePartType type = parts[partID].PartType;

            // MSEC and AMPM are not in this set, which is how OnRender gives them a dot or a plain
            // gap instead of the time separator.
            if (type == DateTimePartType.HOUR || type == DateTimePartType.MIN || type == DateTimePartType.SEC)
                return true;
            return false;
        }

        /// <summary>
        /// Check the part is milliseconds part or not
        /// </summary>
        private bool IsMilliSecondTimePart(int partID)
        {
            if (parts.Count == 0 || partID >= parts.Count)
                return false;
            DateTimePartType type = parts[partID].PartType;

            // Used only by OnRender to place the dot before milliseconds.
            if (type == DateTimePartType.MSEC)
                return true;
            return false;
        }

        /// <summary>
        /// Select next part
        /// </summary>
        private void SelectNext()
        {
            // Does nothing when no part is selected, so arrow keys cannot select a part on their
            // own.
            if (selectedPartIndex == -1)
                return;
            // Commits pending digits before leaving the part, so typing 7 in a minute field and
            // pressing Right sets minute 7.
            ParseEditModeValue();
            // Wraps from the last part to the first; with six parts, index 5 goes to 0.
            if (selectedPartIndex == (parts.Count - 1))
            {
                selectedPartIndex = 0;
            }
            else
            {
                selectedPartIndex++;
            }
            isPartInEditMode = false;
        }
        /// <summary>
        /// Select ptev part
        /// </summary>
        private void SelectPrev()
        {
            if (selectedPartIndex == -1)
                return;
            ParseEditModeValue();
            // Wraps from the first part to the last.
            if (selectedPartIndex == 0)
            {
                selectedPartIndex = (parts.Count - 1);
            }
            else
            {
                selectedPartIndex--;
            }
            isPartInEditMode = false;
        }

        /// <summary>
        /// Scroll the current part with target value
        /// </summary>
        private void ScrollCurrPart(int value)
        {
            // Adds value to the selected field and wraps within that field's range instead of
            // carrying into the next field, then commits through InternalSetValue. It works on a
            // copy, so a single clamped assignment is made at the end.
            isPartInEditMode = false;
            DateTime dt = this.value;

            // Get current part type
            DateTimePartType type = DateTimePartType.NO;
            // An out-of-range index leaves the type as NO, which returns without changing or
            // reporting anything.
            if (selectedPartIndex >= 0 && selectedPartIndex < parts.Count)
                type = parts[selectedPartIndex].PartType;

            // Modify the current part value according to change
            switch (type)
            {
                case DateTimePartType.NO:
                    return;

                case DateTimePartType.DAY:
                    {
                        // Day wraps inside the current month: on 31 January, +1 gives 32, which
                        // becomes 1, and AddDays(1 - 31) moves back 30 days to 1 January.
                        int newDay = dt.Day + value;
                        int daysInMonth = GetDaysInMonth(dt.Month, dt.Year);
                        if (newDay <= 0)
                            newDay = daysInMonth;
                        if (newDay > daysInMonth)
                            newDay = 1;
                        dt = dt.AddDays(newDay - dt.Day);
                    }
                    break;

                case DateTimePartType.MONTH:
                    {
                        // Month wraps without touching the year: in December, +1 gives 13, which
                        // becomes 1, and AddMonths(1 - 12) lands on January of the same year.
                        int newMonth = dt.Month + value;
                        if (newMonth <= 0)
                            newMonth = 12;
                        if (newMonth > 12)
                            newMonth = 1;

                        int daysInNewMonth = GetDaysInMonth(newMonth, dt.Year);
                        // When the current day does not exist in the target month, it is first
                        // reduced to that month's last day. For 31 January moving to February of a
                        // common year, the value moves back 3 days to 28 January, and AddMonths(1)
                        // makes it 28 February.
                        if (dt.Day > daysInNewMonth)
                        {
                            dt = dt.AddDays(daysInNewMonth - dt.Day);
                        }

                        dt = dt.AddMonths(newMonth - dt.Month);
                    }
                    break;

                case DateTimePartType.YEAR:
                    {
                        int newYear = dt.Year + value;
                        // Year is held within the range DateTime can represent, 1 to 9999, so
                        // stepping past either end stays at that end.
                        if (newYear > DateTime.MaxValue.Year)
                            newYear = DateTime.MaxValue.Year;
                        if (newYear < DateTime.MinValue.Year)
                            newYear = DateTime.MinValue.Year;
                        int daysInMonth = GetDaysInMonth(dt.Month, newYear);

                        // A leap day is reduced first: 29 February 2024 stepping to 2025 becomes
                        // 28 February 2024 and then 28 February 2025.
                        if (dt.Day > daysInMonth)
                        {
                            dt = dt.AddDays(-dt.Day);
                            dt = dt.AddDays(daysInMonth);
                        }

                        dt = dt.AddYears(newYear - dt.Year);
                    }
                    break;

                case DateTimePartType.HOUR:

                    {
                        // Hour wraps over the 24-hour day even in 12-hour display, so 23 plus 1
                        // becomes 0 on the same date via AddHours(-23).
                        int newHour = dt.Hour + value;
                        if (newHour < 0)
                            newHour = 23;
                        if (newHour > 23)
                            newHour = 0;
                        dt = dt.AddHours(newHour - dt.Hour);
                    }
                    break;

                case DateTimePartType.MIN:
                    {
                        // Minutes, and seconds below, wrap between 0 and 59 the same way, without
                        // carrying into the next field.
                        int newMinute = dt.Minute + value;
                        if (newMinute < 0)
                            newMinute = 59;
                        if (newMinute > 59)
                            newMinute = 0;
                        dt = dt.AddMinutes(newMinute - dt.Minute);
                    }
                    break;

                case DateTimePartType.SEC:
                    {
                        int newSecond = dt.Second + value;
                        if (newSecond < 0)
                            newSecond = 59;
                        if (newSecond > 59)
                            newSecond = 0;
                        dt = dt.AddSeconds(newSecond - dt.Second);
                    }
                    break;

                case DateTimePartType.MSEC:
                    {
                        // Any positive step counts as +10 ms and any other as -10 ms, whatever the
                        // size of value.
                        int msValue = 0;
                        if (value > 0)
                            msValue = 10;
                        else
                            msValue = -10;
                        // Wraps instead of carrying: 995 + 10 = 1005, which becomes 0; 5 - 10 =
                        // -5, which becomes 999.
                        int newMiliSecond = dt.Millisecond + msValue;
                        if (newMiliSecond < 0)
                            newMiliSecond = 999;
                        if (newMiliSecond > 999)
                            newMiliSecond = 0;
                        dt = dt.AddMilliseconds(newMiliSecond - dt.Millisecond);
                    }
                    break;

                case DateTimePartType.AMPM:
                    {
                        // Toggles between AM and PM by moving 12 hours within the same date, so
                        // 09:00 becomes 21:00 and 21:00 becomes 09:00.
                        int hour = dt.Hour;
                        if (hour < 12)
                            dt = dt.AddHours(12);
                        else
                            dt = dt.AddHours(-12);
                    }
                    break;
            }
            // Always commits and raises the change event, even when the step produced the same
            // value after clamping.
            InternalSetValue(dt);
        }

        /// <summary>
        /// Scroll to the upper/lowwer limit.
        /// </summary>
        private void ScrollCurrPartToLimit(bool isUp)
        {
            // Sets the selected field to its lowest value when isUp is true (Home) or its highest
            // when false (End), keeping the other fields.
            isPartInEditMode = false;
            DateTime dtValue = value;

            // Get current part type
            DateTimePartType type = DateTimePartType.NO;
            if (selectedPartIndex >= 0 && selectedPartIndex < parts.Count)
                type = parts[selectedPartIndex].PartType;

            // Scroll to upper/lowwer limit
            switch (type)
            {
                // AM/PM has no limits to jump to, so Home and End leave it unchanged.
                case DateTimePartType.NO:
                case DateTimePartType.AMPM:
                    return;

                case DateTimePartType.YEAR:
                    {
                        // First moves to year 1, then adds 0 for the lowest year or 9998 to reach
                        // 9999.
                        dtValue = dtValue.AddYears(-dtValue.Year + 1);
                        if (isUp)
                        {
                            dtValue = dtValue.AddYears(DateTime.MinValue.Year - 1);
                        }
                        else
                            dtValue = dtValue.AddYears(DateTime.MaxValue.Year - 1);
                    }
                    break;

                case DateTimePartType.DAY:
                    {
                        int daysInMonth = GetDaysInMonth(dtValue.Month, dtValue.Year);
                        // Stepping back to the first of the month gives the lowest day, and
                        // adding daysInMonth - 1 gives its last day.
                        dtValue = dtValue.AddDays(1 - dtValue.Day);
                        if (!isUp)
                            dtValue = dtValue.AddDays(daysInMonth - 1);
                    }
                    break;

                case DateTimePartType.MONTH:
                    {
                        // Stepping back to January of the same year gives the lowest month, and
                        // adding 11 gives December of the original year.
                        dtValue = dtValue.AddMonths(1 - dtValue.Month);
                        if (!isUp)
                            dtValue = dtValue.AddMonths(11);
                    }
                    break;

                case DateTimePartType.HOUR:
                    {
                        // Hour goes to 0 or 23 on the same date; the minute, second and
                        // millisecond cases below work the same way with 59, 59 and 999.
                        dtValue = dtValue.AddHours(-dtValue.Hour);
                        if (isUp)
                        {
                            dtValue = dtValue.AddHours(0);
                        }
                        else
                            dtValue = dtValue.AddHours(23);
                    }
                    break;

                case DateTimePartType.MIN:
                    {
                        dtValue = dtValue.AddMinutes(-dtValue.Minute);
                        if (isUp)
                        {
                            dtValue = dtValue.AddMinutes(0);
                        }
                        else
                            dtValue = dtValue.AddMinutes(59);
                    }
                    break;

                case DateTimePartType.SEC:
                    {
                        dtValue = dtValue.AddSeconds(-dtValue.Second);
                        if (isUp)
                        {
                            dtValue = dtValue.AddSeconds(0);
                        }
                        else
                            dtValue = dtValue.AddSeconds(59);
                    }
                    break;

                case DateTimePartType.MSEC:
                    {
                        dtValue = dtValue.AddMilliseconds(-dtValue.Millisecond);
                        if (isUp)
                        {
                            dtValue = dtValue.AddMilliseconds(0);
                        }
                        else
                            dtValue = dtValue.AddMilliseconds(999);
                    }
                    break;
            }

            InternalSetValue(dtValue);
        }

        /// <summary>
        /// Get days in the specified month and year
        /// </summary>
        private static int GetDaysInMonth(int month, int year)
        {
            // Lengths of January to December in a common year; February is raised to 29 in leap
            // years.
            int[] monthDays = { 31, 28, 31, 30, 31, 30, 31, 31, 30, 31, 30, 31 };
            // Expects month in 1..12; callers pass DateTime.Month or a value already wrapped into
            // that range.
            int days = monthDays[month - 1];
            if (month == 2 && DateTime.IsLeapYear(year))
                days = 29;
            return days;
        }

        #endregion

        #region Edit Datetime

        /// <summary>
        /// Push digitals while in editing mode
        /// </summary>
        private void PushDigit(int digit)
        {
            // Builds a multi-digit number for the selected part from successive keystrokes and
            // commits it once enough digits are in. Day, month, hour, minute and second take two
            // digits, milliseconds three and year four. A complete valid entry is written to
            // value, and selection moves to the next part.
            DateTime dt = value;

            // Get current part type
            DateTimePartType type = DateTimePartType.NO;
            if (selectedPartIndex >= 0 && selectedPartIndex < parts.Count)
                type = parts[selectedPartIndex].PartType;

            // Modify the edit mode number
            if (previousNumber == -1)
            {
                // Either the first digit alone, or the previous digits shifted one place left plus
                // this digit, so 1 then 5 gives 15.
                editModeNumber = digit;
            }
            else
            {
                editModeNumber = (previousNumber * 10) + digit;
            }
            // Set before the switch so the selected part displays editModeNumber even while only
            // one digit has been typed.
            isPartInEditMode = true;

            switch (type)
            {
                // With no selected part, the number is tracked for display only and nothing is
                // written.
                case DateTimePartType.NO:
                    break;

                case DateTimePartType.DAY:
                    {
                        int daysInMonth = GetDaysInMonth(dt.Month, dt.Year);

                        // Initialize the privous number
                        if (previousNumber == -1)
                        {
                            // The first digit only starts the number; nothing is committed until
                            // the second arrives.
                            previousNumber = digit;
                            return;
                        }

                        // Check the modify day is right
                        if (editModeNumber >= 1 && editModeNumber <= daysInMonth)
                        {
                            // Sets the day by moving by the difference from the current day, so
                            // on 20 March, typing 0 then 5 gives 5 March.
                            dt = dt.AddDays(editModeNumber - dt.Day);
                            InternalSetValue(dt);
                            // Clearing edit mode before SelectNext stops SelectNext's
                            // ParseEditModeValue from committing the same number a second time.
                            isPartInEditMode = false;
                            SelectNext();
                            previousNumber = -1;
                        }
                        // Error data
                        else
                        {
                            // Back to old value
                            editModeNumber = previousNumber;
                            // An invalid two-digit number, such as 45 for a day, reverts the
                            // display to the first digit and resets previousNumber, so the next
                            // keystroke starts a new number.
                            previousNumber = -1;
                        }
                    }
                    break;

                case DateTimePartType.MONTH:
                    {
                        // Initialize the privous number
                        if (previousNumber == -1)
                        {
                            // Month takes two digits the same way; a single-digit month such as 5
                            // must be entered as 0 then 5.
                            previousNumber = digit;
                            return;
                        }

                        // Check the modify month is right
                        if (editModeNumber >= 1 && editModeNumber <= 12)
                        {
                            // Moves by the difference from the current month, so typing 0 then 7
                            // in any month gives July of the same year.
                            dt = dt.AddMonths(editModeNumber - dt.Month);
                            InternalSetValue(dt);
                            isPartInEditMode = false;
                            SelectNext();
                            previousNumber = -1;
                        }
                        // Error data
                        else
                        {
                            // Back to old value
                            editModeNumber = previousNumber;
                            previousNumber = -1;
                        }
                    }
                    break;

                case DateTimePartType.HOUR:
                    {
                        // In 24-hour format, two digits from 00 to 23 are accepted.
                        if (is24HourFormat)
                        {
                            // 24 hour format
                            // Initialize the privous number
                            if (previousNumber == -1)
                            {
                                previousNumber = digit;
                                return;
                            }

                            // Check the modify hour is right
                            if (editModeNumber >= 0 && editModeNumber <= 23)
                            {
                                dt = dt.AddHours(-dt.Hour);
                                dt = dt.AddHours(editModeNumber);
                                InternalSetValue(dt);
                                isPartInEditMode = false;
                                SelectNext();
                                previousNumber = -1;
                            }
                            // Error data
                            else
                            {
                                // Back to old value
                                editModeNumber = previousNumber;
                                previousNumber = -1;
                            }
                        }
                        else
                        {
                            //12 hour format
                            // Initialize the privous number
                            if (previousNumber == -1)
                            {
                                previousNumber = digit;
                                return;
                            }

                            // Check the modify hour is right
                            if (editModeNumber >= 0 && editModeNumber <= 12)
                            {
                                // In 12-hour format, 00 to 12 are accepted and written as the hour
                                // of day, so typing 0 then 7 gives 07:xx, which reads as AM
                                // whatever the previous AM/PM state was.
                                dt = dt.AddHours(-dt.Hour);
                                dt = dt.AddHours(editModeNumber);
                                InternalSetValue(dt);
                                isPartInEditMode = false;
                                SelectNext();
                                previousNumber = -1;
                            }
                            // Error data
                            else
                            {
                                // Back to old value
                                editModeNumber = previousNumber;
                                previousNumber = -1;
                            }
                        }
                    }
                    break;

                case DateTimePartType.MIN:
                    {
                        // Initialize the privous number
                        if (previousNumber == -1)
                        {
                            previousNumber = digit;
                            return;
                        }

                        // Check the modify minute is right
                        if (editModeNumber >= 0 && editModeNumber <= 59)
                        {
                            dt = dt.AddMinutes(-dt.Minute);
                            dt = dt.AddMinutes(editModeNumber);
                            InternalSetValue(dt);
                            isPartInEditMode = false;
                            SelectNext();
                            previousNumber = -1;
                        }
                        // Error data
                        else
                        {
                            // Back to old value
                            editModeNumber = previousNumber;
                            previousNumber = -1;
                        }
                    }
                    break;

                case DateTimePartType.SEC:
                    {
                        // Initialize the privous number
                        if (previousNumber == -1)
                        {
                            previousNumber = digit;
                            return;
                        }

                        // Check the modify second is right
                        if (editModeNumber >= 0 && editModeNumber <= 59)
                        {
                            dt = dt.AddSeconds(-dt.Second);
                            dt = dt.AddSeconds(editModeNumber);
                            InternalSetValue(dt);
                            isPartInEditMode = false;
                            SelectNext();
                            previousNumber = -1;
                        }
                        // Error data
                        else
                        {
                            // Back to old value
                            editModeNumber = previousNumber;
                            previousNumber = -1;
                        }
                    }
                    break;

                case DateTimePartType.MSEC:
                    {
                        // Initialize the privous number
                        if (previousNumber == -1)
                        {
                            previousNumber = digit;
                            return;
                        }
                        // Milliseconds need three digits: after the second digit, previousNumber
                        // takes the two-digit value so the third can complete it, so 1, 2, 5 gives
                        // 125. A leading zero keeps previousNumber below 10 one keystroke longer,
                        // so 0, 5, 7 still waits for another digit.
                        if (previousNumber < 10)
                        {
                            previousNumber = editModeNumber;
                            return;
                        }
                        // Check the modify millisecond is right
                        if (editModeNumber >= 0 && editModeNumber <= 999)
                        {
                            dt = dt.AddMilliseconds(-dt.Millisecond);
                            dt = dt.AddMilliseconds(editModeNumber);
                            InternalSetValue(dt);
                            isPartInEditMode = false;
                            SelectNext();
                            previousNumber = -1;
                        }
                        // Error data
                        else
                        {
                            // Back to old value
                            editModeNumber = previousNumber;
                        }
                    }
                    break;

                case DateTimePartType.YEAR:
                    {
                        // Initialize the privous number
                        if (previousNumber == -1)
                        {
                            previousNumber = digit;
                            return;
                        }
                        // Year needs four digits: 2, 0, 2, 4 pass through 20 and 202 before 2024
                        // is committed. The checks are on the value, not on a digit count, so
                        // leading zeros extend the entry: 0, 5, 1, 2 reaches only 512 and waits
                        // for another digit.
                        if (previousNumber < 10)
                        {
                            previousNumber = editModeNumber;
                            return;
                        }
                        if (previousNumber < 100)
                        {
                            previousNumber = editModeNumber;
                            return;
                        }

                        // Check the modify year is right
                        if (editModeNumber > DateTime.MaxValue.Year)
                            editModeNumber = DateTime.MaxValue.Year;
                        // Clamps the completed entry into 1..9999, so 0000 becomes year 1.
                        if (editModeNumber < DateTime.MinValue.Year)
                            editModeNumber = DateTime.MinValue.Year;

                        // Moves to year 1 first and then forward by the typed year minus one, so
                        // the other fields are kept.
                        dt = dt.AddYears(-dt.Year + 1);
                        dt = dt.AddYears(editModeNumber - 1);
                        InternalSetValue(dt);
                        isPartInEditMode = false;
                        SelectNext();
                        previousNumber = -1;
                    }
                    break;
            }
        }

        /// <summary>
        /// Change AM/PM designator
        /// </summary>
        private void ChangeAmPm(char uiAmPm)
        {
            // Sets AM or PM from a typed letter by comparing it, upper-cased, with the first
            // character of each designator, and moves 12 hours only when the value is in the other
            // half of the day.
            char ch = uiAmPm;
            ch = char.ToUpper(ch);
            DateTime dt = value;

            // Get the current hour
            int hour = dt.Hour;
            // InitParts fills the designators only in 12-hour cultures, which is also the only
            // case in which an AMPM part exists to route letters here. With "AM" and "PM", typing
            // p at 08:00 gives 20:00, and typing p at 20:00 changes nothing.
            if (ch == designatorPm.ToUpper()[0])
            {
                if (hour < 12)
                {
                    dt = dt.AddHours(12);
                }
            }
            if (ch == designatorAm.ToUpper()[0])
            {
                if (hour >= 12)
                {
                    dt = dt.AddHours(-12);
                }
            }
            // Commits and raises the change event even when the letter matched neither designator
            // and nothing changed.
            InternalSetValue(dt);
        }

        /// <summary>
        /// If in edit mode, leave edit mode and parse editing numbers
        /// to modify the correspond value
        /// </summary>
        private void ParseEditModeValue()
        {
            // Commits the partly typed number of the selected part when it is within range, and is
            // called before the selection moves. An out-of-range number is left as is, and callers
            // clear isPartInEditMode afterwards, so it is dropped.
            if (!isPartInEditMode)
                return;
            DateTime dt = value;

            // Get current part type
            DateTimePartType type = DateTimePartType.NO;
            if (selectedPartIndex >= 0 && selectedPartIndex < parts.Count)
                type = parts[selectedPartIndex].PartType;

            switch (type)
            {
                case DateTimePartType.YEAR:
                    // Commits any year from 1 to 9999, even one typed partially: entering 2 and
                    // clicking another part sets year 2.
                    if (((editModeNumber > DateTime.MaxValue.Year) || (editModeNumber < DateTime.MinValue.Year)))
                        break;

                    dt = dt.AddYears(-dt.Year + 1);
                    dt = dt.AddYears(editModeNumber - 1);
                    InternalSetValue(dt);
                    isPartInEditMode = false;
                    previousNumber = -1;
                    break;

                case DateTimePartType.MONTH:
                    if (editModeNumber > 12 || editModeNumber < 1)
                        break;

                    dt = dt.AddMonths(editModeNumber - dt.Month);
                    InternalSetValue(dt);
                    isPartInEditMode = false;
                    previousNumber = -1;
                    break;

                case DateTimePartType.DAY:
                    {
                        int daysInMonth = GetDaysInMonth(dt.Month, dt.Year);
                        if (editModeNumber > daysInMonth || editModeNumber < 1)
                            break;

                        dt = dt.AddDays(editModeNumber - dt.Day);
                        InternalSetValue(dt);
                        isPartInEditMode = false;
                        previousNumber = -1;
                    }
                    break;

                case DateTimePartType.HOUR:
                    {
                        if (is24HourFormat)
                        {
                            if (editModeNumber > 24 || editModeNumber < 0)
                                break;

                            // Hour is set by stepping back to midnight of the same date and
                            // forward by the typed number, as in PushDigit.
                            dt = dt.AddHours(-dt.Hour);
                            dt = dt.AddHours(editModeNumber);
                            InternalSetValue(dt);
                            isPartInEditMode = false;
                            previousNumber = -1;
                        }
                        else
                        {
                            if (editModeNumber > 12 || editModeNumber < 0)
                                break;
                            dt = dt.AddHours(-dt.Hour);
                            dt = dt.AddHours(editModeNumber);
                            InternalSetValue(dt);
                            isPartInEditMode = false;
                            previousNumber = -1;
                        }
                    }
                    break;

                case DateTimePartType.MIN:
                    if (editModeNumber > 59 || editModeNumber < 0)
                        break;

                    dt = dt.AddMinutes(-dt.Minute);
                    dt = dt.AddMinutes(editModeNumber);
                    InternalSetValue(dt);
                    isPartInEditMode = false;
                    previousNumber = -1;
                    break;

                case DateTimePartType.SEC:
                    if (editModeNumber > 59 || editModeNumber < 0)
                        break;

                    dt = dt.AddSeconds(-dt.Second);
                    dt = dt.AddSeconds(editModeNumber);
                    InternalSetValue(dt);
                    isPartInEditMode = false;
                    previousNumber = -1;
                    break;

                case DateTimePartType.MSEC:
                    if (editModeNumber > 999 || editModeNumber < 0)
                        break;

                    dt = dt.AddMilliseconds(-dt.Millisecond);
                    dt = dt.AddMilliseconds(editModeNumber);
                    InternalSetValue(dt);
                    isPartInEditMode = false;
                    previousNumber = -1;
                    break;
            }
        }
        #endregion

        #region Events

        /// <summary>
        /// Internal set the datetime.
        /// </summary>
        private void InternalSetValue(DateTime value)
        {
            // Single commit point for user edits: it clamps into minValue..maxValue, stores the
            // result and then notifies; the calling handler redraws the control, not this method.
            this.value = value;
            if (this.value > maxValue)
                this.value = maxValue;
            if (this.value < minValue)
                this.value = minValue;
            // Raised after every commit, without comparing with the previous value.
            IssueDateTimeChangedEvent();
        }

        /// <summary>
        /// Issue the datetmei event
        /// </summary>
        private void IssueDateTimeChangedEvent()
        {
            // Copying the delegate first means a handler removed after the null check cannot turn
            // the call into a null dereference.
            DateTimeChangedEventHandler handler = DateTimeChangedEvent;
            if (handler != null)
            {
                // Handlers get plain EventArgs, so they read the new value from Value on the
                // sender.
                handler(this, new EventArgs());
            }
        }

        #endregion

    }
}
