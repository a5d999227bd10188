/*
 * The adorner that TextEditBoxControl lays over its PART_TextBlock: it hosts the control's TextBox,
 * sized to the text block, and shows it only while IsEditing is set (the text block is hidden then).
 * The TextBox edits the Value of the control whose template holds the text block (two-way binding),
 * which is where the control's users read the edited text.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;

namespace Zenlelio.Micro.Data.Controls
{
    public class AdornerTb : Adorner
    {
        private readonly VisualCollection visuals;

        private readonly TextBox textBox;

        private bool isEditing;

        public AdornerTb(UIElement adornedElement, TextBox textBox)
            : base(adornedElement)
        {
            this.textBox = textBox;
            this.visuals = new VisualCollection(this);
            this.visuals.Add(textBox);
            this.textBox.Visibility = Visibility.Hidden;
            FrameworkElement element = adornedElement as FrameworkElement;
            if (element != null && element.TemplatedParent != null)
            {
                this.textBox.SetBinding(TextBox.TextProperty, new Binding("Value") { Source = element.TemplatedParent, Mode = BindingMode.TwoWay, UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged });
            }
        }

        /// <summary>
        /// Shows the TextBox over the text block (focused, its text selected) or hides it again.
        /// </summary>
        public bool IsEditing
        {
            get
            {
                return this.isEditing;
            }

            set
            {
                this.isEditing = value;
                if (value)
                {
                    this.textBox.Visibility = Visibility.Visible;
                    this.AdornedElement.Visibility = Visibility.Hidden;
                    this.textBox.Focus();
                    Keyboard.Focus(this.textBox);
                    this.textBox.SelectAll();
                }
                else
                {
                    this.textBox.Visibility = Visibility.Hidden;
                    this.AdornedElement.Visibility = Visibility.Visible;
                }

                this.InvalidateMeasure();
            }
        }

        protected override int VisualChildrenCount
        {
            get { return this.visuals.Count; }
        }

        protected override Visual GetVisualChild(int index)
        {
            return this.visuals[index];
        }

        protected override Size MeasureOverride(Size constraint)
        {
            this.textBox.Measure(constraint);
            return this.AdornedElement.RenderSize;
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            this.textBox.Arrange(new Rect(new Point(0, 0), this.AdornedElement.RenderSize));
            return finalSize;
        }
    }
}
