/*
 * Models one legend entry: an optional coloured box followed by one line of text. The entry is
 * sized from the text's measured size and kept within the area that holds all entries. The
 * constructor and the TypefaceFont setter call InitText, which measures the text with WPF
 * FormattedText and sizes Rect; a row layout can then move Rect. Draw clamps the cached text
 * limits to LegendAreaRect, trims the text with an ellipsis to the space left beside the box, and
 * records the width it used in MaxLegendItemWidth. LoadFromXml and SaveToXml persist the colour,
 * font, text, both rectangles and the cached sizes through IXStorage.
 */
using System;
using System.Windows;
using System.Windows.Media;

using Zenlelio.Micro.Utilities;

namespace Zenlelio.Micro.Data
{
    /// <summary>
    /// Line代表绘制图例行中的一个
    /// </summary>
    public class ChartLegendItem : IXPersistable
    {
        /// <summary>
        /// Default fill for the colour box. The constructor replaces it with its argument, which
        /// may be null; Draw then skips the box and starts the text at the left edge.
        /// </summary>
        private Brush color = Brushes.Green;
        private string text = string.Empty;
        /// <summary>
        /// Supplies the typeface, size and text colour for every FormattedText built here. InitText
        /// reads it during construction, so it must be set before any measuring happens.
        /// </summary>
        private TypefaceFont typefaceFont;
        /// <summary>
        /// Bounds of this entry. InitText sets its size, the owning row's layout sets its position,
        /// and Draw places the box at its top-left corner.
        /// </summary>
        private Rect rect;
        /// <summary>
        /// Text limits taken from LegendAreaRect. A value of zero makes the matching getter measure
        /// the text and cache that result instead.
        /// </summary>
        private double maxTextWidth;
        private double maxTextHeight;
        /// <summary>
        /// Width taken up by the last Draw: the untrimmed text width plus the box width plus 15. It
        /// stays zero until Draw runs or a value is assigned.
        /// </summary>
        private double maxLegendItemWidth;
        private Rect legendAreaRect;

        public ChartLegendItem(string text, Brush color, TypefaceFont typefaceFont, Rect legendAreaRect)
        {
            this.color = color;
            // CanFreeze guards the call, because Freeze throws on a brush that cannot be frozen.
            // Once frozen, the brush can no longer be modified.
            if (this.color != null && this.color.CanFreeze)
                this.color.Freeze();

            this.text = text;
            this.typefaceFont = typefaceFont;
            this.legendAreaRect = legendAreaRect;
            // Both limits start as the full legend area. The measuring getters therefore run only
            // after a limit has been set to zero.
            this.maxTextHeight = legendAreaRect.Height;
            this.maxTextWidth = legendAreaRect.Width;
            // Must come after typefaceFont is assigned, because InitText measures the text with
            // that font.
            InitText();
        }

        /// <summary>
        /// Text: 绘制的文字
        /// </summary>
        public string Text
        {
            get { return text; }
            set { text = value; }
        }

        /// <summary>
        /// Rect: 包围图例的区域
        /// </summary>
        public Rect Rect
        {
            get { return rect; }
            set { rect = value; }
        }

        /// <summary>
        /// MaxTextWidth: 文本宽度
        /// </summary>
        public double MaxTextWidth
        {
            get
            {
                // Zero means no limit is known yet. The text's own width, including trailing
                // spaces, is measured once and cached; later reads return that cached value.
                if (maxTextWidth == 0)
                {
                    FormattedText formatedText = new FormattedText(this.Text, System.Globalization.CultureInfo.CurrentCulture, FlowDirection.LeftToRight, this.typefaceFont.Typeface, this.typefaceFont.FontSize, this.typefaceFont.Color);
                    this.maxTextWidth = formatedText.WidthIncludingTrailingWhitespace;
                }

                return this.maxTextWidth;
            }
            set
            {
                this.maxTextWidth = value;
            }
        }

        /// <summary>
        /// MaxTextHeight: 文本高度
        /// </summary>
        public double MaxTextHeight
        {
            get
            {
                if (this.maxTextHeight == 0)
                {
                    FormattedText formatedText = new FormattedText(this.Text, System.Globalization.CultureInfo.CurrentCulture, FlowDirection.LeftToRight, this.typefaceFont.Typeface, this.typefaceFont.FontSize, this.typefaceFont.Color);
                    this.maxTextHeight = formatedText.Height;
                }
                return this.maxTextHeight;
            }
            set
            {
                this.maxTextHeight = value;
                // Setting the height also sets the font size.
                this.typefaceFont.FontSize = value;
            }
        }

        /// <summary>
        /// MaxLegendItemWidth: 整个图例宽度
        /// </summary>
        public double MaxLegendItemWidth
        {
            get { return maxLegendItemWidth; }
            set
            {
                if (maxLegendItemWidth != value)
                    maxLegendItemWidth = value;
            }
        }

        /// <summary>
        /// Font: 文字字体
        /// </summary>
        public TypefaceFont TypefaceFont
        {
            get { return typefaceFont; }
            set
            {
                // Only a different font value re-runs InitText, which recomputes Rect's size from
                // the new font while keeping its position.
                if (typefaceFont != value)
                {
                    typefaceFont = value;
                    InitText();
                }
            }
        }

        /// <summary>
        /// Color
        /// </summary>
        public Brush Color
        {
            get { return color; }
            set
            {
                color = value;

                // Null is allowed here, because Draw checks Color for null.
                if (color != null && color.CanFreeze)
                    color.Freeze();
            }
        }

        /// <summary>
        /// LegendAreaRect: 包围全部图例的区域
        /// </summary>
        public Rect LegendAreaRect
        {
            get { return legendAreaRect; }
            set
            {
                // Replacing the area also resets both text limits to the area's size. This
                // discards any measured or assigned limit.
                legendAreaRect = value;
                maxTextHeight = legendAreaRect.Height;
                maxTextWidth = legendAreaRect.Width;
            }
        }

        /// <summary>
        /// Draws the box and the single trimmed text line at Rect's top-left corner. Font sizes
        /// below 1 are drawn at size 1.
        /// </summary>
        public void Draw(DrawingContext dc)
        {
            // Keeps the cached limits within the current area. For example, a 300-wide limit in a
            // 200-wide area becomes 200.
            maxTextHeight = Math.Min(maxTextHeight, this.legendAreaRect.Height);
            this.maxTextWidth = Math.Min(this.maxTextWidth, this.legendAreaRect.Width);

            FormattedText formatedText = new FormattedText(this.Text, System.Globalization.CultureInfo.CurrentCulture, FlowDirection.LeftToRight, this.typefaceFont.Typeface, Math.Max(this.typefaceFont.FontSize, 1), this.typefaceFont.Color);
            // One character plus "..." is the narrowest form worth drawing, and its height also
            // sets the colour box size. Empty text uses "..." alone.
            FormattedText maxEllipsisText = new FormattedText((this.Text.Length > 0 ? this.Text.Substring(0, 1) : string.Empty) + "...", System.Globalization.CultureInfo.CurrentCulture, FlowDirection.LeftToRight, this.typefaceFont.Typeface, Math.Max(this.typefaceFont.FontSize, 1), this.typefaceFont.Color);
            FormattedText ellipsisText = new FormattedText("...", System.Globalization.CultureInfo.CurrentCulture, FlowDirection.LeftToRight, this.typefaceFont.Typeface, Math.Max(this.typefaceFont.FontSize, 1), this.typefaceFont.Color);
            formatedText.Trimming = TextTrimming.CharacterEllipsis;
            formatedText.MaxLineCount = 1;

            // The box is a square whose side equals the height of "first character + ...". This
            // makes it match the height of a text line.
            Rect boxRect = new Rect(this.Rect.X, this.Rect.Y, maxEllipsisText.Height, maxEllipsisText.Height);
            // The text starts 10 units right of the box. When there is no colour, no box is drawn
            // and the text starts at the left edge.
            Point textLoaction = new Point(this.Rect.TopLeft.X + ((this.Color != null) ? boxRect.Width + 10 : 0), this.Rect.TopLeft.Y);
            // Set before any trimming, so it reflects the full text width. ChartLegendLine adds
            // these values up into its row width.
            this.maxLegendItemWidth = formatedText.WidthIncludingTrailingWhitespace + boxRect.Width + 15;
            // Local width left for text after the box and its 10-unit gap; it hides the field of
            // the same name. For example, an area 200 wide with a 16-unit box leaves 174.
            double maxTextWidth = this.legendAreaRect.Width - (boxRect.Width + 10);
            // If not even one character plus the ellipsis fits, the text is squeezed to width 1,
            // which leaves almost nothing visible after trimming.
            if (maxTextWidth < maxEllipsisText.WidthIncludingTrailingWhitespace)
            {
                formatedText.MaxTextWidth = 1;
            }
            else
            {
                formatedText.MaxTextWidth = maxTextWidth;
            }

            // Text taller than the entry's own Rect is cut off at that height.
            formatedText.MaxTextHeight = this.rect.Height;
            // When the space is narrower than the bare ellipsis, the method returns early and
            // draws nothing, not even the box.
            if (formatedText.MaxTextWidth == 1 && maxTextWidth < ellipsisText.WidthIncludingTrailingWhitespace)
                return;
            // The box is outlined in the text colour with a 1-unit pen.
            if (this.Color != null)
                dc.DrawRectangle(this.Color, new Pen(this.typefaceFont.Color, 1), boxRect);
            dc.DrawText(formatedText, textLoaction);
        }


        /// <summary>
        /// 初始化图例文字的宽高
        /// </summary>
        private void InitText()
        {
            FormattedText formatedText = new FormattedText(this.text, System.Globalization.CultureInfo.CurrentCulture, FlowDirection.LeftToRight, this.typefaceFont.Typeface, Math.Max(this.typefaceFont.FontSize, 1), this.typefaceFont.Color);
            // Rect keeps its position and gets width = text height (the box side) + 10 gap + text
            // width + 5, and height = text height + 5. For example, text 16 high and 60 wide gives
            // a 91 by 21 rect.
            this.Rect = new Rect(this.Rect.TopLeft.X, this.Rect.TopLeft.Y, formatedText.Height + 10 + formatedText.WidthIncludingTrailingWhitespace + 5, formatedText.Height + 5);
            this.Text = text;
        }


        /// <summary>
        /// Restores the entry from st. Missing values fall back to green, empty text or zero. If
        /// the Rect or LegendAreaRect element is absent, that rectangle keeps its current value.
        /// </summary>
        public void LoadFromXml(IXStorage st)
        {
            this.Color = PropertyConverter.GetBrushFromInvariantString(st.GetElementValue("Color", "Green"), Brushes.Green);

            IXStorage typefaceFontStorage = st.GetElement("TypefaceFont");       //取得文字字体
            // Loads into the object returned by the TypefaceFont getter, so the setter and its
            // InitText call do not run here. Rect is only changed later, by the stored Rect.
            if (typefaceFontStorage != null)
                this.TypefaceFont.LoadFromXml(typefaceFontStorage);

            this.Text = st.GetElementValue("Text", string.Empty);
            {
                IXStorage rectStorage = st.GetElement("Rect");       //取得包围图例的区域
                if (rectStorage != null)
                {
                    double left = PropertyConverter.GetDoubleFromInvariantString(rectStorage.GetElementValue("Left", "0"), 0);
                    double top = PropertyConverter.GetDoubleFromInvariantString(rectStorage.GetElementValue("Top", "0"), 0);
                    double width = PropertyConverter.GetDoubleFromInvariantString(rectStorage.GetElementValue("Width", "0"), 0);
                    double height = PropertyConverter.GetDoubleFromInvariantString(rectStorage.GetElementValue("Height", "0"), 0);
                    // Restores both the position and the size saved for this entry, replacing
                    // whatever InitText computed earlier.
                    this.Rect = new Rect(left, top, width, height);
                }
            }

            this.MaxLegendItemWidth = st.GetElementValue("MaxLegendItemWidth", 0.0);
            // Restored into the field directly, so the font size loaded above is kept.
            this.maxTextHeight = st.GetElementValue("MaxTextHeight", 0.0);
            this.MaxLegendItemWidth = st.GetElementValue("MaxLegendItemWidth", 0.0);

            {
                IXStorage legendAreaRectStorage = st.GetElement("LegendAreaRect");       //包围全部图例的区域
                if (legendAreaRectStorage != null)
                {
                    double left = PropertyConverter.GetDoubleFromInvariantString(legendAreaRectStorage.GetElementValue("Left", "0"), 0);
                    double top = PropertyConverter.GetDoubleFromInvariantString(legendAreaRectStorage.GetElementValue("Top", "0"), 0);
                    double width = PropertyConverter.GetDoubleFromInvariantString(legendAreaRectStorage.GetElementValue("Width", "0"), 0);
                    double height = PropertyConverter.GetDoubleFromInvariantString(legendAreaRectStorage.GetElementValue("Height", "0"), 0);
                    // Goes through the LegendAreaRect setter, which overwrites both text limits
                    // with the area's size. When this element is present, it replaces the
                    // MaxTextHeight read above.
                    this.LegendAreaRect = new Rect(left, top, width, height);

                }
            }
        }

        /// <summary>
        /// Writes the same element names that LoadFromXml reads. MaxTextHeight is read through its
        /// getter, so a zero limit is saved as the measured text height.
        /// </summary>
        public void SaveToXml(IXStorage st)
        {
            st.SetElementValue("Color", this.Color);

            IXStorage typefaceFontStorage = st.AddElement("TypefaceFont");       //取得文字字体
            if (typefaceFontStorage != null)
                typefaceFontStorage.SaveElementData(this.TypefaceFont);

            st.SetElementValue("Text", this.Text);

            IXStorage rectStorage = st.AddElement("Rect");       //取得包围图例的区域
            rectStorage.SetElementValue("Left", this.Rect.Left);
            rectStorage.SetElementValue("Top", this.Rect.Top);
            rectStorage.SetElementValue("Width", this.Rect.Width);
            rectStorage.SetElementValue("Height", this.Rect.Height);

            st.SetElementValue("MaxLegendItemWidth", this.MaxLegendItemWidth);
            st.SetElementValue("MaxTextHeight", this.MaxTextHeight);
            st.SetElementValue("MaxLegendItemWidth", this.MaxLegendItemWidth);

            IXStorage legendAreaRectStorage = st.AddElement("LegendAreaRect");       //取得包围全部图例的区域
            legendAreaRectStorage.SetElementValue("Left", this.LegendAreaRect.Left);
            legendAreaRectStorage.SetElementValue("Top", this.LegendAreaRect.Top);
            legendAreaRectStorage.SetElementValue("Width", this.LegendAreaRect.Width);
            legendAreaRectStorage.SetElementValue("Height", this.LegendAreaRect.Height);
        }
    }
}
