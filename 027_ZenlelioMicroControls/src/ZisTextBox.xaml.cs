/*
 * Keeps the text box selection in two-way sync with MinSelection as the start offset and
 * MaxSelection as the end offset. Setting either property moves the selection through UpdateStyle.
 * A user selection change writes both properties back, and a flag stops that write from feeding
 * back into the selection. Two handlers also reload the Text binding on lost focus and push text
 * to the source on every change.
 */
namespace Zenlelio.Micro.Controls
{
	using System;
    using System.Windows;
    using System.Windows.Controls;

    public partial class ZisTextBox : TextBox
    {
        public ZisTextBox()
        {
            InitializeComponent();
        }

        /// <summary>
        /// No default value is given, so the property starts at 0; MaxSelection shares the same
        /// change callback.
        /// </summary>
        public static readonly DependencyProperty MinSelectionProperty = DependencyProperty.Register("MinSelection", typeof(long), typeof(ZisTextBox),
            new UIPropertyMetadata(new PropertyChangedCallback(StyleChanged)));

        public long MinSelection
        {
            get
            {
                return (long)GetValue(MinSelectionProperty);
            }
            set
            {
                SetValue(MinSelectionProperty, value);
            }
        }

        public static readonly DependencyProperty MaxSelectionProperty = DependencyProperty.Register("MaxSelection", typeof(long), typeof(ZisTextBox),
            new UIPropertyMetadata(new PropertyChangedCallback(StyleChanged)));

        public long MaxSelection
        {
            get
            {
                return (long)GetValue(MaxSelectionProperty);
            }
            set
            {
                SetValue(MaxSelectionProperty, value);
            }
        }

        private static void StyleChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ZisTextBox ztb = d as ZisTextBox;
            ztb.UpdateStyle(e.Property.Name);
        }

        /// <summary>
        /// This is true while OnSelectionChanged writes the properties, so their callbacks do not
        /// reapply the selection that was just read.
        /// </summary>
        bool lockUpdateStyle;
        private void UpdateStyle(string Name)
        {
            if (lockUpdateStyle)
                return;
            if (Name == "MinSelection")
                SelectionStart = (int)MinSelection;
            if (Name == "MaxSelection")
                SelectionLength = Math.Max(0, (int)MaxSelection - (int)MinSelection);
        }

        /// <summary>
        /// Copies the text box selection into the bound properties. The base handler is called
        /// afterwards so the SelectionChanged event is raised.
        /// </summary>
        protected override void OnSelectionChanged(RoutedEventArgs e)
        {
            lockUpdateStyle = true;
            if (SelectionStart != MinSelection)
                MinSelection = SelectionStart;
            // This compares the new end offset with the stored one, so the end is rewritten only
            // when it changes.
            if (MinSelection + SelectionLength != MaxSelection)
                MaxSelection = MinSelection + SelectionLength;
            lockUpdateStyle = false;
            base.OnSelectionChanged(e);
        }

        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);
        }

    }
    public partial class ZisTextBox
    {
        private void OnTextBoxLostFocus(object sender, EventArgs e)
        {
            object objText = ReadLocalValue(TextBox.TextProperty);
            // ReadLocalValue returns the binding expression when Text is bound, and UpdateTarget
            // reloads the source value into the box.
            if (objText is System.Windows.Data.BindingExpression)
            {
                (objText as System.Windows.Data.BindingExpression).UpdateTarget();
            }
            if (objText is string)
            {
                Text = (string)objText;
            }
        }

        private void OnTextChanged(object sender, TextChangedEventArgs e)
        {
            // Pushing on each change sends every keystroke to the source, not only when focus
            // leaves.
            object objText = ReadLocalValue(TextBox.TextProperty);
            if (objText is System.Windows.Data.BindingExpression)
            {
                (objText as System.Windows.Data.BindingExpression).UpdateSource();
            }
        }
    }
}
