/*
 * Edits a graphic element's text label in place by laying a WPF TextBox over it inside the owning
 * manipulator's Container. A double-click toggles editing. StartTextInput sizes, fonts, rotates
 * and positions the box and makes it the Container's content. EndTextInput writes the text back to
 * TextFormat, removes the box and its handlers, and updates measurement visibility. While editing,
 * the box grows with its text, takes focus once loaded, and commits on Escape or lost focus.
 */
namespace Zenlelio.Micro.ViewModels
{
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Media;

    using Zenlelio.Micro.Graphics;

    /// <summary>
    /// GraphicElementTextManipulator class
    /// </summary>
    public class GraphicElementTextManipulator
    {
        /// <summary>
        /// graphicElementText
        /// </summary>
        private GraphicElementText graphicElementText;

        /// <summary>
        /// parentGraphicElementManipulator
        /// </summary>
        private GraphicManipulator parentGraphicElementManipulator;

        /// <summary>
        /// customTextBox
        /// </summary>
        private TextBox customTextBox;

        /// <summary>
        /// Initializes a new instance of the <see cref="GraphicElementTextManipulator"/> class.
        /// </summary>
        /// <param name="textElement">
        /// The text Element.
        /// </param>
        /// <param name="elementManipulator">
        /// The element Manipulator.
        /// </param>
        public GraphicElementTextManipulator(GraphicElementText textElement, GraphicManipulator elementManipulator)
        {
            // Both are stored as given; the text element's ParentGraphicElement supplies the font,
            // bounds and measurement flag used while editing.
            this.graphicElementText = textElement;
            this.parentGraphicElementManipulator = elementManipulator;
        }

        /// <summary>
        /// Gets CustomTextBox.
        /// </summary>
        public TextBox CustomTextBox
        {
            // Set in StartTextInput and cleared in EndTextInput, so it is null whenever no edit is
            // open.
            get { return this.customTextBox; }
        }

        /// <summary>
        /// Handle mouse double click
        /// </summary>
        /// <param name="scale">
        /// The scale.
        /// </param>
        public void HandleMouseDoubleClick(double scale)
        {
            // Non-editable text ignores double-clicks; otherwise a double-click commits an open
            // edit or opens a new one at the given scale.
            if (!this.graphicElementText.IsEditable)
            {
                return;
            }

            if (this.customTextBox != null)
            {
                this.EndTextInput();
            }
            else
            {
                this.StartTextInput(scale);
            }
        }

        /// <summary>
        /// Handle move
        /// </summary>
        /// <param name="offsetX">
        /// The offset X.
        /// </param>
        /// <param name="offsetY">
        /// The offset Y.
        /// </param>
        public void HandleMove(double offsetX, double offsetY)
        {
            // Dragging the label switches an aligned label to free positioning before the offset
            // is applied.
            if (this.graphicElementText.PositionType == GraphicElementText.TextPositionType.Align)
            {
                this.graphicElementText.PositionType = GraphicElementText.TextPositionType.Free;
            }

            this.MoveTextPosition(offsetX, offsetY);
        }

        /// <summary>
        /// Move text position
        /// </summary>
        /// <param name="deltaX">
        /// the delta X
        /// </param>
        /// <param name="deltaY">
        /// the delta Y.
        /// </param>
        public void MoveTextPosition(double deltaX, double deltaY)
        {
            // Moves the text without touching PositionType, unlike HandleMove.
            this.graphicElementText.MoveTextPosition(deltaX, deltaY);
        }

        /// <summary>
        /// End text input
        /// </summary>
        public void EndTextInput()
        {
            // Does nothing when no box is open.
            if (this.customTextBox != null)
            {
                // Commits the edited text to TextFormat and raises its change notification
                // explicitly.
                this.graphicElementText.TextFormat = this.customTextBox.Text;
                this.graphicElementText.RaisePropertyChanged("TextFormat");

                // The Container's content is cleared only when the Container is a ContentControl,
                // matching the way StartTextInput placed the box.
                if (this.parentGraphicElementManipulator.Container is ContentControl)
                {
                    (this.parentGraphicElementManipulator.Container as ContentControl).Content = null;
                }

                // All five handlers are detached before the box is dropped, so it no longer calls
                // back into this object.
                this.customTextBox.Initialized -= this.TextBoxInitialized;
                this.customTextBox.LostFocus -= this.TextBoxLostFocus;
                this.customTextBox.Loaded -= this.TextBoxLoaded;
                this.customTextBox.TextChanged -= this.TextBoxTextChanged;
                this.customTextBox.KeyDown -= this.TextBoxKeyDown;
                this.customTextBox = null;

                // Measurement stays visible if it already was, is switched on when the text
                // contains the marker [m] (for example 'Area [m]'), and is switched off otherwise.
                if (this.graphicElementText.TextFormat.Contains("[m]") || this.graphicElementText.ParentGraphicElement.IsMeasurementVisible)
                {
                    this.graphicElementText.ParentGraphicElement.IsMeasurementVisible = true;
                }
                else
                {
                    this.graphicElementText.ParentGraphicElement.IsMeasurementVisible = false;
                }

                this.graphicElementText.ParentGraphicElement.SetModified();
            }
        }

        /// <summary>
        /// Start text input
        /// </summary>
        /// <param name="scale">
        /// The scale.
        /// </param>
        public void StartTextInput(double scale)
        {
            if (this.customTextBox != null)
            {
                // already in editing mode
                return;
            }

            // Touch elements are never edited in place.
            if (this.graphicElementText.ParentGraphicElement != null && this.graphicElementText.ParentGraphicElement.IsTouchGUI)
            {
                return;
            }

            TextBox textbox = new TextBox();

            // Aligned text gets a wrapping box the size of AlignBounds, or of the parent element
            // when AlignBounds is empty, and the box cannot grow beyond that size.
            if (this.graphicElementText.PositionType == GraphicElementText.TextPositionType.Align)
            {
                textbox.Width = this.graphicElementText.AlignBounds != System.Windows.Rect.Empty ? this.graphicElementText.AlignBounds.Width : this.graphicElementText.ParentGraphicElement.Width;
                textbox.Height = this.graphicElementText.AlignBounds != System.Windows.Rect.Empty ? this.graphicElementText.AlignBounds.Height : this.graphicElementText.ParentGraphicElement.Height;
                textbox.TextWrapping = TextWrapping.Wrap;
                textbox.MaxWidth = textbox.Width;
                textbox.MaxHeight = textbox.Height;
            }
            else
            {
                // Free text gets a single-line box at least 80 plus the font size wide; for
                // example, a rendered width of 50 with font size 12 gives 92, and a rendered width
                // of 120 gives 132. Its height is the rendered height divided by scale, or the
                // parent font size divided by scale when nothing has been rendered yet.
                if (this.graphicElementText.RenderedSize.Width <= 80)
                {
                    textbox.Width = 80 + this.graphicElementText.FontSize;
                }
                else
                {
                    textbox.Width = this.graphicElementText.RenderedSize.Width + this.graphicElementText.FontSize;
                }

                textbox.TextWrapping = TextWrapping.NoWrap;
                textbox.Height = this.graphicElementText.RenderedSize.Height != 0 ?
                    this.graphicElementText.RenderedSize.Height / scale : this.graphicElementText.ParentGraphicElement.FontSize / scale;
            }

            textbox.FontFamily = this.graphicElementText.ParentGraphicElement.FontFamily;

            // oldSize is the smaller side of the parent's bounds at the current scale; for
            // example, 200×60 at scale 0.5 gives 30.
            double width = this.graphicElementText.ParentGraphicElement.Bounds.Width * scale;
            double height = this.graphicElementText.ParentGraphicElement.Bounds.Height * scale;

            double oldSize = width < height ? width : height;
            // The font size is divided by scale when strokes do not zoom with the image, or when
            // text is not scalable and oldSize is at least twice the font size; otherwise the
            // parent font size is used unchanged. For example, font 12 at scale 2 gives 6 in the
            // first case.
            if (!this.graphicElementText.ParentGraphicElement.StrokeZoomWithImage ||
                    (!this.graphicElementText.ParentGraphicElement.IsTextScalable &&
                      oldSize >= 2 * this.graphicElementText.ParentGraphicElement.FontSize))
            {
                textbox.FontSize = this.graphicElementText.ParentGraphicElement.FontSize / scale;
            }
            else
            {
                textbox.FontSize = this.graphicElementText.ParentGraphicElement.FontSize;
            }

            textbox.FontStretch = this.graphicElementText.ParentGraphicElement.FontStretch;
            textbox.FontStyle = this.graphicElementText.ParentGraphicElement.FontStyle;
            textbox.FontWeight = this.graphicElementText.ParentGraphicElement.FontWeight;
            textbox.Background = Brushes.White;
            textbox.FontWeight = this.graphicElementText.ParentGraphicElement.FontWeight;
            textbox.Background = Brushes.White;
            textbox.Foreground = Brushes.Black;

            textbox.AcceptsReturn = true;
            textbox.HorizontalAlignment = this.graphicElementText.ParentGraphicElement.HorizontalAlignment;
            textbox.VerticalAlignment = this.graphicElementText.ParentGraphicElement.VerticalAlignment;

            textbox.TabIndex = 1000; // In case other UI components set TabIndex,

            TextOptions.SetTextFormattingMode(textbox, TextFormattingMode.Ideal);

            textbox.MinWidth = 20;
            textbox.MinHeight = 20;

            // When zoomed out, the box is scaled up by 1/scale and given a fixed font size of 14,
            // replacing the value chosen above; for example, scale 0.5 gives a 2× transform.
            if (scale < 1.0)
            {
                textbox.RenderTransform = new ScaleTransform(1.0 / scale, 1.0 / scale);
                textbox.FontSize = 14;
            }

            // Handlers are attached before Text is set and before the box enters the visual tree,
            // so TextChanged fires for the initial text and Loaded fires on the first layout.
            textbox.LostFocus += this.TextBoxLostFocus;
            textbox.Initialized += this.TextBoxInitialized;
            textbox.Loaded += this.TextBoxLoaded;
            textbox.TextChanged += this.TextBoxTextChanged;
            textbox.KeyDown += this.TextBoxKeyDown;

            // Stored before Text is set, because TextBoxTextChanged reads customTextBox while
            // handling the initial text.
            this.customTextBox = textbox;

            textbox.Text = this.graphicElementText.TextFormat;

            // Rotates by the label's rotation around its position handle; the transform is frozen
            // because it is not changed afterwards.
            RotateTransform rt = new RotateTransform(this.graphicElementText.TextRotation, this.graphicElementText.TextPositionHandle.X, this.graphicElementText.TextPositionHandle.Y);
            rt.Freeze();

            this.TransformTextBox(rt);

            // The box appears only when the Container is a ContentControl, and the caret is then
            // placed after the last character.
            if (this.parentGraphicElementManipulator.Container is ContentControl)
            {
                (this.parentGraphicElementManipulator.Container as ContentControl).Content = this.customTextBox;
                this.customTextBox.Select(this.customTextBox.Text.Length, 0);
            }
        }

        /// <summary>
        /// Text box loaded
        /// </summary>
        /// <param name="sender">
        /// sender
        /// </param>
        /// <param name="e">
        /// e
        /// </param>
        private void TextBoxLoaded(object sender, RoutedEventArgs e)
        {
            // On first layout the height is set to the text's extent so that all lines show, and
            // then the box takes both logical and keyboard focus.
            TextBox textBox = sender as TextBox;
            if (textBox != null)
            {
                textBox.Height = textBox.ExtentHeight;
                textBox.Focusable = true;
                textBox.Focus();
                Keyboard.Focus(textBox);
            }
        }

        /// <summary>
        /// Text box key down
        /// </summary>
        /// <param name="sender">
        /// sender
        /// </param>
        /// <param name="e">
        /// e
        /// </param>
        private void TextBoxKeyDown(object sender, KeyEventArgs e)
        {
            // Escape commits rather than discards, because EndTextInput writes the current text
            // back.
            if (e.Key == System.Windows.Input.Key.Escape)
            {
                this.EndTextInput();
                e.Handled = true;
            }
        }

        /// <summary>
        /// Text box text changed
        /// </summary>
        /// <param name="sender">
        /// sender
        /// </param>
        /// <param name="e">
        /// e
        /// </param>
        private void TextBoxTextChanged(object sender, TextChangedEventArgs e)
        {
            // Measures the current text with the label's typeface and font size so the box can be
            // widened to fit.
            FormattedText ft = new FormattedText(
                this.customTextBox.Text,
                System.Globalization.CultureInfo.CurrentUICulture,
                System.Windows.FlowDirection.LeftToRight,
                new Typeface(this.graphicElementText.FontFamily, this.graphicElementText.FontStyle, this.graphicElementText.FontWeight, this.graphicElementText.FontStretch),
                this.graphicElementText.FontSize,
                this.graphicElementText.Foreground);
            ft.Trimming = TextTrimming.None;

            // Free-text boxes only grow: the width becomes the measured width plus one font size
            // whenever that exceeds the current width, so 100 measured at font size 12 gives 112.
            // Aligned boxes keep their fixed width.
            if (this.graphicElementText.PositionType != GraphicElementText.TextPositionType.Align)
            {
                double calculatedWidth = ft.Width + this.graphicElementText.FontSize;
                if (calculatedWidth > this.customTextBox.Width)
                {
                    this.customTextBox.Width = calculatedWidth;
                }
            }

            // When the text gains lines beyond NumberOfLine, the height follows the extent and the
            // new line count is stored on the text element; removing lines leaves both unchanged.
            if (this.graphicElementText.NumberOfLine < this.customTextBox.LineCount)
            {
                this.customTextBox.Height = this.customTextBox.ExtentHeight;
                this.graphicElementText.NumberOfLine = this.customTextBox.LineCount;
            }
        }

        /// <summary>
        /// Text box initialized
        /// </summary>
        /// <param name="sender">
        /// sender
        /// </param>
        /// <param name="e">
        /// e
        /// </param>
        private void TextBoxInitialized(object sender, EventArgs e)
        {
            // Focus is requested only when a Container is set; TextBoxLoaded requests it again
            // once the box is in the tree.
            if (this.parentGraphicElementManipulator.Container != null)
            {
                this.customTextBox.Focus();
            }
        }

        /// <summary>
        /// Text box lost focus
        /// </summary>
        /// <param name="sender">
        /// sender
        /// </param>
        /// <param name="e">
        /// e
        /// </param>
        private void TextBoxLostFocus(object sender, RoutedEventArgs e)
        {
            // Leaving the box commits the edit, the same as a second double-click.
            this.EndTextInput();
        }

        /// <summary>
        /// Transform text Box
        /// </summary>
        /// <param name="transform">
        /// the transform
        /// </param>
        private void TransformTextBox(Transform transform)
        {
            // Nothing is placed without a transform, an open box and a parent element.
            if (transform == null || this.customTextBox == null || this.graphicElementText.ParentGraphicElement == null)
            {
                return;
            }

            // For aligned text, the margin is the top-left of the axis-aligned box around the
            // parent's rotated bounds. For example, a 100×50 rect at (0,0) turned 90° about (0,0)
            // has corners (0,0), (0,100), (-50,100) and (-50,0), giving left -50 and top 0.
            if (this.graphicElementText.PositionType == GraphicElementText.TextPositionType.Align)
            {
                Point topLeftPoint = new Point(this.graphicElementText.ParentGraphicElement.Bounds.Left, this.graphicElementText.ParentGraphicElement.Bounds.Top);
                Point topRightPoint = new Point(this.graphicElementText.ParentGraphicElement.Bounds.Right, this.graphicElementText.ParentGraphicElement.Bounds.Top);
                Point bottomRightPoint = new Point(this.graphicElementText.ParentGraphicElement.Bounds.Right, this.graphicElementText.ParentGraphicElement.Bounds.Bottom);
                Point bottomLeftPoint = new Point(this.graphicElementText.ParentGraphicElement.Bounds.Left, this.graphicElementText.ParentGraphicElement.Bounds.Bottom);

                Point topLeftPointTransformed, topRightPointTransformed, bottomRightPointTransformed, bottomLeftPointTransformed;

                topLeftPointTransformed = transform.Transform(topLeftPoint);
                topRightPointTransformed = transform.Transform(topRightPoint);
                bottomRightPointTransformed = transform.Transform(bottomRightPoint);
                bottomLeftPointTransformed = transform.Transform(bottomLeftPoint);

                double left = Math.Min(topLeftPointTransformed.X, topRightPointTransformed.X);
                left = Math.Min(left, bottomRightPointTransformed.X);
                left = Math.Min(left, bottomLeftPointTransformed.X);

                double top = Math.Min(topLeftPointTransformed.Y, topRightPointTransformed.Y);
                top = Math.Min(top, bottomRightPointTransformed.Y);
                top = Math.Min(top, bottomLeftPointTransformed.Y);

                this.customTextBox.Margin = new Thickness(left, top, 0, 0);
            }
            else
            {
                // For free text, the margin offsets the box's top-left from the position handle by
                // half the rendered size; for example, handle (200,100) with a rendered size of
                // 80×20 gives margin (160,90).
                this.customTextBox.Margin = new Thickness(
                this.graphicElementText.TextPositionHandle.X - (this.graphicElementText.RenderedSize.Width / 2), this.graphicElementText.TextPositionHandle.Y - (this.graphicElementText.RenderedSize.Height / 2), 0, 0);
            }

            // The rotation is applied as a LayoutTransform, so WPF layout accounts for the rotated
            // size of the box.
            this.customTextBox.LayoutTransform = transform;
        }
    }
}
