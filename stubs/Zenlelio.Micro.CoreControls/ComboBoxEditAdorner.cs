// Stand-in for ComboBoxEditAdorner of the absent control library Zenlelio.Micro.CoreControls: an in-place text editor laid over a list row; Enter saves the text when TextValidation accepts it (returns null), Escape cancels, a rejected text shows the validation message.
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;

namespace Zenlelio.Micro.CoreControls
{
    public class ComboBoxEditAdorner : Adorner, IDisposable
    {
        private readonly TextBox textBox = new TextBox();
        private readonly VisualCollection visuals;

        public ComboBoxEditAdorner(UIElement adornedElement)
            : base(adornedElement)
        {
            this.visuals = new VisualCollection(this);
            this.visuals.Add(this.textBox);
            this.textBox.KeyDown += this.OnTextBoxKeyDown;
            this.textBox.TextChanged += (s, e) => this.Validate();
            this.Loaded += (s, e) =>
            {
                this.textBox.Focus();
                this.textBox.SelectAll();
            };
        }

        /// <summary>
        /// An editor over the element that leaves <paramref name="leftMargin"/> free on its left and
        /// reaches <paramref name="rightExtension"/> beyond its right edge.
        /// </summary>
        public ComboBoxEditAdorner(UIElement adornedElement, double leftMargin, double rightExtension)
            : this(adornedElement)
        {
            this.LeftMargin = leftMargin;
            this.RightExtension = rightExtension;
        }

        public double LeftMargin { get; private set; }

        public double RightExtension { get; private set; }

        /// <summary>
        /// Raised when Enter is pressed on an accepted text.
        /// </summary>
        public event EventHandler Save;

        /// <summary>
        /// Raised when Escape is pressed.
        /// </summary>
        public event EventHandler Cancel;

        /// <summary>
        /// Gets or sets the check of the text: it returns an error message, or null when the text is accepted.
        /// </summary>
        public Func<string, string> TextValidation { get; set; }

        public string Text
        {
            get { return this.textBox.Text; }
            set { this.textBox.Text = value; }
        }

        protected override int VisualChildrenCount
        {
            get { return this.visuals.Count; }
        }

        protected override Visual GetVisualChild(int index)
        {
            return this.visuals[index];
        }

        /// <summary>
        /// Selects the whole text, so typing replaces it.
        /// </summary>
        public void SelectDisplayedText()
        {
            this.textBox.Focus();
            this.textBox.SelectAll();
        }

        /// <summary>
        /// Detaches the editor's handlers and drops its text box.
        /// </summary>
        public void Dispose()
        {
            this.textBox.KeyDown -= this.OnTextBoxKeyDown;
            this.visuals.Clear();
            this.Save = null;
            this.Cancel = null;
        }

        protected override Size MeasureOverride(Size constraint)
        {
            Size size = this.EditorSize();
            this.textBox.Measure(size);
            return size;
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            Size size = this.EditorSize();
            this.textBox.Arrange(new Rect(new Point(this.LeftMargin, 0), size));
            return finalSize;
        }

        private Size EditorSize()
        {
            Size size = this.AdornedElement.RenderSize;
            return new Size(Math.Max(0, size.Width - this.LeftMargin + this.RightExtension), size.Height);
        }

        private string Validate()
        {
            string error = this.TextValidation == null ? null : this.TextValidation(this.textBox.Text);
            this.textBox.ToolTip = error;
            this.textBox.BorderBrush = error == null ? SystemColors.ControlDarkBrush : Brushes.Red;
            return error;
        }

        private void OnTextBoxKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                e.Handled = true;
                EventHandler handler = this.Save;
                if (this.Validate() == null && handler != null)
                {
                    handler(this, EventArgs.Empty);
                }
            }
            else if (e.Key == Key.Escape)
            {
                e.Handled = true;
                EventHandler handler = this.Cancel;
                if (handler != null)
                {
                    handler(this, EventArgs.Empty);
                }
            }
        }
    }
}
