/*
 * Turns Text written in a small inline markup into rows of absolutely placed TextBlocks inside
 * LinePanel. Each change of Text reaches FormatText through StyleChanged and UpdateStyle, and
 * FormatText rebuilds every row from scratch: '\n' closes the current Canvas row, plain characters
 * each get their own TextBlock placed after the previous one, '§n§text' starts a column block
 * indented by n half-font-size units, a following '$n$' fixes the width of the last block, and
 * '@…@c' places the character c with a top offset of 5. FitCanvasToLastText sizes each row from
 * its last block before the row is added.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Zenlelio.Micro.Controls
{
    /// <summary>
    /// Formatted Text Block.
    /// </summary>
    public partial class ZisFormattedTextBlock
    {
        /// <summary>
        /// Text property.
        /// </summary>
        public static readonly DependencyProperty TextProperty = DependencyProperty.Register(
                               "Text",
                               typeof(string),
                               typeof(ZisFormattedTextBlock),
                               new UIPropertyMetadata(new PropertyChangedCallback(StyleChanged)));

        /// <summary>
        /// Constructor.
        /// </summary>
        public ZisFormattedTextBlock()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Gets or sets the Text.
        /// </summary>
        public string Text
        {
            get
            {
                return (string)this.GetValue(TextProperty);
            }

            set
            {
                this.SetValue(TextProperty, value);
            }
        }

        /// <summary>
        /// Triggered when some style property was changed.
        /// </summary>
        /// <param name="d">Control from which the style was changed.</param>
        /// <param name="e">Argument.</param>
        private static void StyleChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // The property is registered under the literal "Text", which must stay equal to
            // nameof(Text) for UpdateStyle to react.
            var thisControl = d as ZisFormattedTextBlock;
            thisControl.UpdateStyle(e.Property.Name);
        }

        /// <summary>
        /// Updates visual style.
        /// </summary>
        /// <param name="Name">Name of property which was modified.</param>
        private void UpdateStyle(string Name)
        {
            if (Name == nameof(this.Text))
            {
                this.FormatText();
            }
        }

        /// <summary>
        /// Formats the Text.
        /// </summary>
        private void FormatText()
        {
            // A null Text returns before clearing, so the rows of the previous Text stay; an empty
            // string clears them and adds none.
            if (this.Text == null)
            {
                return;
            }

            this.LinePanel.Children.Clear();

            Canvas canvas = new Canvas();
            canvas.VerticalAlignment = VerticalAlignment.Top;
            canvas.HorizontalAlignment = HorizontalAlignment.Left;

            TextBlock tb = null;
            long space = 0;
            long indent = 0;
            // Several cases move i forward past the markup they consumed; the loop's i++ then
            // lands on the next unread character.
            for (int i = 0; i < this.Text.Length; i++)
            {
                switch (this.Text[i])
                {
                    // Text after the last '\n' is added as a final line once the loop ends.
                    case '\n':
                        // An empty line, as from two '\n' in a row, adds a Canvas with no children
                        // and no size set here.
                        if (canvas.Children.Count > 0)
                        {
                            FitCanvasToLastText(canvas);
                        }

                        this.LinePanel.Children.Add(canvas);
                        canvas = new Canvas();
                        canvas.VerticalAlignment = VerticalAlignment.Top;
                        canvas.HorizontalAlignment = HorizontalAlignment.Left;
                        break;

                    case '§':
                        // Expects '§n§text$': n lies between the two '§' and the column text runs
                        // to the next '$'. If either delimiter is missing, IndexOf returns −1 and
                        // Substring throws; a non-numeric n makes double.Parse throw.
                        var spacenum = this.Text.IndexOf('§', i + 1);
                        var st = this.Text.Substring(i + 1, spacenum - i - 1);
                        // en-US parsing takes '.' as the decimal point and the cast truncates, so
                        // "2.7" gives an indent of 2.
                        indent = (long)double.Parse(st, new CultureInfo("en-US"));
                        tb = new TextBlock();
                        tb.FontFamily = this.FontFamily;
                        tb.HorizontalAlignment = HorizontalAlignment.Left;
                        tb.FontSize = this.FontSize;
                        double left = 0;

                        if (canvas.Children.Count > 0)
                        {
                            var t = canvas.Children[canvas.Children.Count - 1] as TextBlock;
                            if (t != null)
                            {
                                // Uses the Width set by an earlier '$' segment; an unset Width is
                                // NaN, so the measured width is used instead.
                                t.Measure(new Size(10000, 10000));
                                left = Canvas.GetLeft(t) + (double.IsNaN(t.Width) ? t.DesiredSize.Width : t.Width);
                            }
                        }

                        // Example: with FontSize 12 and indent 2 the column starts 12 units after
                        // the end of the previous block.
                        Canvas.SetLeft(tb, left + (indent * (this.FontSize / 2)));
                        Canvas.SetTop(tb, 0);

                        var endposi = this.Text.IndexOf('$', i + 1);
                        var columnText = this.Text.Substring(spacenum + 1, endposi - spacenum - 1);
                        tb.Text = columnText;

                        canvas.Children.Add(tb);
                        // Setting i to the '$' position minus one makes the next loop step read
                        // that '$' in the '$' case, so a column can be followed by '$n$' to set
                        // its width.
                        i = endposi - 1;
                        break;

                    case '$':
                        spacenum = this.Text.IndexOf('$', i + 1);
                        // A '$' without a closing '$', or one at the start of a row, is shown as a
                        // literal character.
                        if (spacenum < 0 || canvas.Children.Count == 0)
                        {
                            goto default;
                        }

                        var spaceText = this.Text.Substring(i + 1, spacenum - i - 1);
                        space = (long)double.Parse(spaceText, new CultureInfo("en-US"));
                        {
                            var last = canvas.Children[canvas.Children.Count - 1] as TextBlock;
                            var size = new Size(10000, 10000);
                            last.Measure(size);

                            // n counts, like indent, in half-font units, so the width is measured
                            // from the current indent. Example with FontSize 12, indent 2 and n
                            // 10: the target is (10 − 2) × 6 = 48; text measured at 30 gets Width
                            // 48.5, while text measured at 60 overflows and gets Width 65, its
                            // width rounded plus 5.
                            if ((space - indent) * (this.FontSize / 2) < last.DesiredSize.Width)
                            {
                                space = (long)(last.DesiredSize.Width + 0.5);
                                last.Width = space + 5;
                            }
                            else
                            {
                                last.Width = (space * (this.FontSize / 2)) - (indent * (this.FontSize / 2)) + 0.5;
                            }

                            // Fixes the block to its measured height and makes the row 1 taller;
                            // FitCanvasToLastText later sets the row height again from the last
                            // block.
                            last.Height = last.DesiredSize.Height;
                            canvas.Height = last.Height + 1;
                        }

                        // Jumps to the closing '$'; the loop step then moves past it.
                        i = spacenum;
                        break;

                    case '@':
                        spacenum = this.Text.IndexOf('@', i + 1);
                        if (spacenum < 0)
                        {
                            goto default;
                        }

                        // Only the character right after the closing '@' is shown and whatever
                        // lies between the two '@' is skipped, so "@x@2" shows just "2"; if the
                        // closing '@' is the last character, Substring throws.
                        var raisedCharacter = this.Text.Substring(spacenum + 1, 1);

                        tb = new TextBlock();
                        tb.FontFamily = this.FontFamily;
                        tb.HorizontalAlignment = HorizontalAlignment.Left;
                        tb.FontSize = this.FontSize;
                        left = 0;

                        if (canvas.Children.Count > 0)
                        {
                            var t = canvas.Children[canvas.Children.Count - 1] as TextBlock;
                            if (t != null)
                            {
                                t.Measure(new Size(10000, 10000));
                                left = Canvas.GetLeft(t) + t.DesiredSize.Width;
                            }
                        }

                        Canvas.SetLeft(tb, left);
                        // Top 5 and Height 20 place this character lower than the blocks at top 0
                        // around it.
                        Canvas.SetTop(tb, 5);
                        tb.Height = 20;
                        tb.Text = raisedCharacter;

                        canvas.Children.Add(tb);
                        // Skips the closing '@' and the character just shown.
                        i = spacenum + 1;
                        break;

                    default:
                        tb = new TextBlock();
                        tb.FontFamily = this.FontFamily;
                        tb.HorizontalAlignment = HorizontalAlignment.Left;
                        tb.FontSize = this.FontSize;
                        left = 0;

                        if (canvas.Children.Count > 0)
                        {
                            var t = canvas.Children[canvas.Children.Count - 1] as TextBlock;
                            if (t != null)
                            {
                                t.Measure(new Size(10000, 10000));
                                // Placement uses the measured width, not Width, so plain text
                                // after a block widened by '$' follows its text width, unlike a
                                // '§' column.
                                left = Canvas.GetLeft(t) + t.DesiredSize.Width;
                            }
                        }

                        Canvas.SetLeft(tb, left);

                        Canvas.SetTop(tb, 0);
                        tb.Text = this.Text.Substring(i, 1);
                        // Background and Height 20 are set again for every plain character;
                        // FitCanvasToLastText replaces the height when the row is closed.
                        canvas.Background = new SolidColorBrush(Colors.Transparent);
                        canvas.Children.Add(tb);
                        canvas.Height = 20;
                        break;
                }
            }

            // The last row has no closing '\n', so it is added here, but only if it holds any
            // block.
            if (canvas.Children.Count > 0)
            {
                FitCanvasToLastText(canvas);
                this.LinePanel.Children.Add(canvas);
            }
        }

        /// <summary>
        /// Sizes the row to end at the right edge of its last block and to that block's height,
        /// ignoring earlier blocks; the caller must ensure the row is not empty, and the cast
        /// relies on every child being a TextBlock, as FormatText builds them.
        /// </summary>
        private static void FitCanvasToLastText(Canvas canvas)
        {
            var text = canvas.Children[canvas.Children.Count - 1] as TextBlock;
            text.Measure(new Size(10000000, 10000000));
            canvas.Width = text.DesiredSize.Width + Canvas.GetLeft(text);
            canvas.Height = text.DesiredSize.Height;
        }
    }
}
