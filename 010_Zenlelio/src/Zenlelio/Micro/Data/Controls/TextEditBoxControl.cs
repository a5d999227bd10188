/*
 * A label-like control that becomes editable on click. The template supplies PART_TextBlock, and
 * OnApplyTemplate places an AdornerTb holding a new TextBox over it. IsEditing is the switch and
 * is forwarded to that adorner. A click other than right or middle starts editing in two cases:
 * when the control was already selected as the mouse entered, or on the second click after one has
 * landed while selected. Leaving the control resets both conditions. Enter, Tab or loss of
 * keyboard focus on the TextBox ends editing.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media.Animation;

namespace Zenlelio.Micro.Data.Controls
{
    [TemplatePart(Name = "PART_TextBlock", Type = typeof(TextBlock))]
    public class TextEditBoxControl : UserControl
    {

        public TextBox textBox;

        /// <summary>
        /// Set when the mouse enters while the control is selected and not editing, so a single
        /// click then starts editing.
        /// </summary>
        private bool editEnabled = false;
        /// <summary>
        /// Set by a mouse-up while selected, so a later click edits even without editEnabled. Both
        /// flags clear on mouse leave.
        /// </summary>
        private bool isLocked = false;
        private AdornerTb adorner;

        public static readonly DependencyProperty ValueProperty =
          DependencyProperty.Register("Value", typeof(object), typeof(TextEditBoxControl), new UIPropertyMetadata(null));

        public static readonly DependencyProperty IsSelectedProperty =
           DependencyProperty.Register("IsSelected", typeof(bool), typeof(TextEditBoxControl), new UIPropertyMetadata(false));

        public static DependencyProperty IsEditingProperty =
           DependencyProperty.Register("IsEditing", typeof(bool), typeof(TextEditBoxControl), new UIPropertyMetadata(false));


        /// <summary>
        /// Makes the default style, and with it the template providing PART_TextBlock, be looked up
        /// by this type.
        /// </summary>
        static TextEditBoxControl()
        {
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(TextEditBoxControl), new FrameworkPropertyMetadata(typeof(TextEditBoxControl)));
        }

        public object Value
        {
            get { return this.GetValue(ValueProperty); }
            set { this.SetValue(ValueProperty, value); }
        }

        public bool IsSelected
        {
            get { return (bool)this.GetValue(IsSelectedProperty); }
            set { this.SetValue(IsSelectedProperty, value); }
        }

        public bool IsEditing
        {
            get { return (bool)this.GetValue(IsEditingProperty); }
            set 
            { 
                // The adorner exists only after OnApplyTemplate, so this setter relies on the
                // template having been applied. A binding or SetValue on IsEditingProperty
                // bypasses this setter and does not reach the adorner.
                this.SetValue(IsEditingProperty, value);
                this.adorner.IsEditing = value;
            }
        }



        /// <summary>
        /// Runs on every template application and creates a fresh TextBox and adorner each time.
        /// GetAdornerLayer returns null when no AdornerLayer sits above the TextBlock, so the
        /// control must be hosted under one.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            TextBlock textBlock = GetTemplateChild("PART_TextBlock") as TextBlock;
            this.textBox = new TextBox() ;
            this.adorner = new AdornerTb(textBlock, this.textBox);
            AdornerLayer aLayer = System.Windows.Documents.AdornerLayer.GetAdornerLayer(textBlock);
            aLayer.Add(this.adorner);

            textBox.KeyDown += new KeyEventHandler(this.TextBox_KeyDown);
            textBox.LostKeyboardFocus += new KeyboardFocusChangedEventHandler(TextBox_LostKeyboardFocus);
            textBox.LostFocus += new RoutedEventHandler(textBox_LostFocus);
        }

        /*****************************************************************/
        //  events implementation

        public void TextBox_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            this.IsEditing = false;
        }

        protected override void OnMouseEnter(MouseEventArgs e)
        {
            base.OnMouseEnter(e);
            if (!IsEditing && IsSelected)
            {
                editEnabled = true;
            }
        }

        protected override void OnMouseLeave(MouseEventArgs e)
        {
            base.OnMouseLeave(e);
            editEnabled = false;
            isLocked = false;
        }

        protected override void OnMouseUp(MouseButtonEventArgs e)
        {
            base.OnMouseUp(e);
            if ((e.ChangedButton == MouseButton.Right) || (e.ChangedButton == MouseButton.Middle))
            {
                return;
            }
            if (!IsEditing)
            {
                if (!e.Handled)
                {
                    if (editEnabled || isLocked)
                    {
                        IsEditing = true;
                    }
                }
                // isLocked is set after the edit check, so a first click on a selected control
                // without editEnabled only arms the next click. This happens even when the
                // mouse-up was already handled.
                if (IsSelected)
                {
                    isLocked = true;
                }
            }
        }

        private void textBox_LostFocus(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Enter and Tab leave editing. isLocked stays set while the mouse remains over the
        /// control, so another click reopens the editor.
        /// </summary>
        private void TextBox_KeyDown(object sender, KeyEventArgs e)
        {
            if (this.IsEditing)
            {
                if ((e.Key == Key.Return) || (e.Key == Key.Tab))
                {
                    this.IsEditing = false;
                    editEnabled = false;
                }
            }
        }

    }

}
