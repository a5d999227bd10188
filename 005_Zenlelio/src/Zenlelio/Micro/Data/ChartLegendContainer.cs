/*
 * Lays out and draws a chart legend from a list of names and matching brushes. Init builds each
 * entry as a ChartLegendItem and packs the items into ChartLegendLine rows inside the container
 * area, less its margins, and returns the extent the legend needs. A horizontal legend wraps items
 * across the width, and a vertical legend puts one item per row. Draw then places those rows by
 * vertical alignment, draws them, and gives the resulting width and height to the
 * ChartLegendManipulator; in CustomMove position it also moves and resizes the container around
 * the drawn items. Init must run before Draw, because Draw only lays out the lines Init built, and
 * SetMaxLegendSize shrinks the font and reruns Init through Refresh.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows;
using System.Windows.Media;
using Zenlelio.Micro.Utilities;


namespace Zenlelio.Micro.Data
{
    /// <summary>
    /// The ChartLegend is the panel where the different time data are 
    /// represented with different colors. It's positioned to the right side
    /// of the chart.
    /// </summary>
    public class ChartLegendContainer : ICloneable, IXPersistable
    {
        #region private member

        /// <summary>
        /// Rectangle the legend is laid out in and drawn into; the LegendContainerArea setter also
        /// copies it to the manipulator's BoundingRect.
        /// </summary>
        private Rect legendContainerArea = new Rect();
        /// <summary>
        /// Area used by Init in CustomMove before items are rearranged. It only accepts a value
        /// while it equals new Rect() (0,0,0,0), and Draw resets it to that value whenever the
        /// position is not CustomMove.
        /// </summary>
        private Rect completeAvailableLegendArea = new Rect();

        /// <summary>
        /// Rows of legend items; Init clears and rebuilds them on each call, and Draw positions and
        /// draws them.
        /// </summary>
        private List<ChartLegendLine> legendLines = new List<ChartLegendLine>();

        private LegendOrientation orientation = LegendOrientation.Horizontal;
        private HorizontalAlignment horizontalContentAlignment;
        private VerticalAlignment verticalContentAlignment;
        private TypefaceFont legendTypefaceFont;

        private Thickness margins;
        private ChartLegendManipulator legendManipulator;

        LegendPosition legendPosition;
        private double maxLegendWidth;
        /// <summary>
        /// In CustomMove, switches Init from the full available area to the container area shrunk
        /// to the text of the existing lines.
        /// </summary>
        private bool legendCustomMoveItemRearranged;
        #endregion

        #region .ctor
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="rc">Rectangle of the legend</param>
        public ChartLegendContainer(Rect rc)
        {
            legendContainerArea = rc;
            margins = new Thickness(0, 0, 0, 0);

            // TryFindResource returns null when the resource is missing, so a fixed grey brush is
            // used instead.
            Brush scaleTextBrush = System.Windows.Application.Current.TryFindResource("Chart_ScaleText") as Brush;
            if (scaleTextBrush == null)
            {
                scaleTextBrush = new SolidColorBrush(Color.FromRgb(161, 166, 179));
            }
            legendTypefaceFont = new TypefaceFont(new Typeface(Chart.FontFamily), 10, scaleTextBrush);

            Brush marginSelectedFillBrush = Brushes.Blue;
            Pen marginSelectedPen = new Pen(Brushes.DarkGray, 1);

            // The manipulator starts with the same rectangle as the container and is kept in sync
            // through the LegendContainerArea setter.
            legendManipulator = new ChartLegendManipulator(legendContainerArea, 3, marginSelectedFillBrush, marginSelectedPen);
        }
        #endregion

        #region public members
        /// <summary>
        ///  The legend is displayed horizontally or vertically 
        /// </summary>
        public LegendOrientation Orientation
        {
            get { return orientation; }
            set { orientation = value; }
        }

        public List<ChartLegendLine> LegendLines
        {
            get
            {
                // Recreates the list if it was ever set to null, so callers always get a usable
                // list.
                if (legendLines == null)
                {
                    legendLines = new List<ChartLegendLine>();
                }
                return legendLines;
            }
        }
        public ChartLegendManipulator LegendManipulator
        {
            get { return legendManipulator; }
        }
        /// <summary>
        /// Area of the legend
        /// </summary>
        public Rect LegendContainerArea
        {
            get
            {
                return legendContainerArea;
            }
            set
            {
                legendContainerArea = value;

                if (LegendManipulator != null)
                {
                    LegendManipulator.BoundingRect = legendContainerArea;
                }
            }
        }
        /// <summary>
        /// Completely available Area for Legend
        /// </summary>
        public Rect CompleteAvailableLegendArea
        {
            get
            {
                return completeAvailableLegendArea;
            }
            set
            {
                // Later assignments are ignored until the area is back at new Rect(), which Draw
                // does for every position other than CustomMove; Rect.Empty is not equal to new
                // Rect(), so it does not reopen the setter.
                if (completeAvailableLegendArea == new Rect())
                {
                    completeAvailableLegendArea = value;
                }
            }
        }
        public LegendPosition LegendPosition
        {
            get { return legendPosition; }
            set
            {
                if (legendPosition != value)
                {
                    legendPosition = value;
                }
            }
        }
        public bool LegendCustomMoveItemRearranged
        {
            get { return legendCustomMoveItemRearranged; }
            set { legendCustomMoveItemRearranged = value; }
        }
        /// <summary>
        /// The horizontal alignment of the legend.
        /// </summary>
        public HorizontalAlignment HorizontalContentAlignment
        {
            get { return horizontalContentAlignment; }
            set { horizontalContentAlignment = value; }
        }
        /// <summary>
        /// The vertical alignment of the legend.
        /// </summary>
        public VerticalAlignment VerticalContentAlignment
        {
            get { return verticalContentAlignment; }
            set { verticalContentAlignment = value; }
        }
        public TypefaceFont LegendTypefaceFont
        {
            get { return legendTypefaceFont; }
            set { legendTypefaceFont = value; }
        }
        /// <summary>
        /// Legend margins
        /// </summary>
        public Thickness Margins
        {
            get
            {
                return margins;
            }
            set
            {
                if (margins != value)
                {
                    margins = value;
                }
            }
        }


        /// <summary>
        /// Initializes the ChartLegend content.
        /// </summary>
        /// <param name="names">List of legend entries.</param>
        /// <param name="brush">List of legend Brushes.</param>
        /// <returns>Extent of all legends including margins.</returns>
        public double Init(List<string> names, List<Brush> brush)
        {
            // Measuring a single "A" gives the row height used throughout; the font size is
            // clamped to at least 1 so FormattedText always gets a positive size.
            FormattedText text = new FormattedText("A", CultureInfo.CurrentCulture, FlowDirection.LeftToRight, legendTypefaceFont.Typeface, Math.Max(legendTypefaceFont.FontSize, 1), Brushes.Black);

            double sum = 0;
            double longest = 0;
            // Only CustomMove that has not been rearranged uses the full available area; every
            // other case uses the container area.
            Rect rect = (legendPosition == LegendPosition.CustomMove && !legendCustomMoveItemRearranged) ? completeAvailableLegendArea : LegendContainerArea;

            // Falls back to the container area when the CustomMove area was never set.
            if (rect == new Rect())
                rect = LegendContainerArea;

            // An empty container means there is nothing to lay out, and the extent is 0.
            if (rect == Rect.Empty)
                return 0;

            // Shrinks the rectangle by the margins, for example a 200x100 area with margins of 10
            // on each side becomes 180x80 at (10,10); the margins must not add up to more than the
            // area, because a WPF Rect rejects a negative width or height.
            rect.X += margins.Left;
            rect.Y += margins.Top;
            rect.Width -= margins.Left + margins.Right;
            rect.Height -= margins.Top + margins.Bottom;

            // Must run before the lines are cleared below, because it measures the previous lines
            // to size the rectangle.
            if (legendCustomMoveItemRearranged && legendLines.Count > 0)
            {
                ResizeLegendAreaBoundingRect(ref rect);
            }
            // legend lines must be created here to have the right test bounds 
            // if not a horizonatal legend is created only one legend per time will be displayed 
            legendLines.Clear();

            if (Orientation == LegendOrientation.Horizontal)
            {
                // The first line is added only when there are names, so an empty name list leaves
                // no lines.
                ChartLegendLine line = new ChartLegendLine();
                var height = text.Height;
                if (names.Count > 0)
                {
                    line.Alignment = horizontalContentAlignment;
                    legendLines.Add(line);
                }

                // names and brush are read at the same index, so brush needs at least as many
                // entries as names.
                for (int i = 0; i < names.Count; i++)
                {
                    ChartLegendItem l = new ChartLegendItem(names[i], brush[i], legendTypefaceFont, legendContainerArea);

                    // adds the legend to the current line..
                    sum += l.Rect.Width;
                    // if the new legend exceeds the width, finish the line directly
                    if (Math.Round(sum) > Math.Round(rect.Width))
                    {
                        line = new ChartLegendLine();
                        line.Alignment = horizontalContentAlignment;
                        legendLines.Add(line);
                        sum = l.Rect.Width;
                        height += text.Height;
                    }

                    // The current line sits at row (line count - 1), stepping down by the item
                    // height.
                    line.LineRect = new Rect(new Point(rect.Left, rect.Top + l.Rect.Height * (legendLines.Count - 1)), new Size(rect.Width, l.Rect.Height));

                    // Outside CustomMove, filling stops once the current line leaves the
                    // rectangle; the item that caused this is not added, so the newest line can
                    // stay empty.
                    if (rect.Contains(line.LineRect) == false && legendPosition != LegendPosition.CustomMove)
                    {
                        break;
                    }
                    line.AddLegend(l);
                }
                // For a horizontal legend the returned extent is a height: rows of text height
                // plus the top and bottom margins.
                longest = height + margins.Top + margins.Bottom;

                // exclude empty lines
                for (int l = legendLines.Count - 1; l >= 0; l--)
                {
                    if (legendLines[l].Legends.Count == 0)
                    {
                        legendLines.RemoveAt(l);
                    }
                }

            }
            else if (Orientation == LegendOrientation.Vertical)
            {
                double maxwidth = 0; // keeping track of the longest text in all lines
                ChartLegendLine vertLine = new ChartLegendLine();
                for (int i = 0; i < names.Count; i++)
                {
                    ChartLegendItem l = new ChartLegendItem(names[i], brush[i], legendTypefaceFont, legendContainerArea);

                    // Outside CustomMove, items stop once i + 1 rows of this item's height no longer
                    // fit in the area height.
                    if (rect.Height < l.Rect.Height * (i + 1) && legendPosition != LegendPosition.CustomMove)
                    {
                        break;
                    }

                    // Outside CustomMove a name wider than the area is split over two rows: a
                    // cut-down first part with the brush, and the rest below it.
                    if (l.MaxTextWidth > rect.Width && legendPosition != LegendPosition.CustomMove)
                    {
                        int i1 = 1;
                        double textwidth = l.MaxTextWidth;
                        // Drops one more trailing character on each pass until the measured prefix
                        // fits. For "ABCDEFGH" where "ABCDEFG" fits, i1 ends at 2, so the first
                        // row gets "ABCDEF" and the second row "GH".
                        while (textwidth > rect.Width)
                        {
                            String s = names[i].Substring(0, names[i].Length - i1);
                            FormattedText formatText = new FormattedText(s, CultureInfo.CurrentCulture, FlowDirection.LeftToRight, legendTypefaceFont.Typeface, legendTypefaceFont.FontSize, brush[i]);
                            textwidth = formatText.WidthIncludingTrailingWhitespace;
                            i1++;
                        }
                        // Clamps the split index so Substring never gets a negative length.
                        int indexOfFirstCharacterForNextLine = Math.Max(names[i].Length - i1, 0);
                        l = new ChartLegendItem(names[i].Substring(0, indexOfFirstCharacterForNextLine), brush[i], legendTypefaceFont, legendContainerArea);
                        vertLine.AddLegend(l);
                        vertLine.Alignment = horizontalContentAlignment;
                        legendLines.Add(vertLine);

                        if (maxwidth < l.Rect.Width)
                        {
                            maxwidth = l.Rect.Width;
                        }

                        String s2 = names[i].Substring(indexOfFirstCharacterForNextLine);
                        // The remainder is built with a null brush and gets its own line.
                        ChartLegendItem l2 = new ChartLegendItem(s2, null, legendTypefaceFont, legendContainerArea);
                        ChartLegendLine newLine = new ChartLegendLine();
                        newLine.AddLegend(l2);
                        newLine.Alignment = horizontalContentAlignment;
                        legendLines.Add(newLine);
                        if (maxwidth < l2.Rect.Width)
                        {
                            maxwidth = l2.Rect.Width;
                        }
                    }
                    else
                    {
                        // Except for rearranged CustomMove, each item fills one line and a fresh
                        // line is started for the next item.
                        if (legendPosition != LegendPosition.CustomMove || !legendCustomMoveItemRearranged)
                        {
                            vertLine.AddLegend(l);
                            vertLine.Alignment = horizontalContentAlignment;
                            legendLines.Add(vertLine);
                            if (maxwidth < l.Rect.Width)
                            {
                                maxwidth = l.Rect.Width;
                            }

                            vertLine = new ChartLegendLine();
                        }
                        else
                        {

                            //sum is length of all items
                            sum += l.MaxTextWidth + text.Height + 15;
                            // Same measure as the amount added to sum, used as the step between
                            // rows for this line's rectangle.
                            double defaultWidth = l.MaxTextWidth + text.Height + 15;
                            //analog to horizontal view, item fit in one line
                            if (sum <= rect.Width)
                            {

                                vertLine.LineRect = new Rect(new Point(rect.Left, rect.Top + defaultWidth * i), new Size(rect.Width, l.Rect.Height));

                                vertLine.Alignment = horizontalContentAlignment;
                                vertLine.AddLegend(l);
                                // Several items can share vertLine here, so the line is added only
                                // the first time.
                                if (legendLines.Contains(vertLine) == false)
                                    legendLines.Add(vertLine);
                                // maxwidth tracks the packed width of the current row rather than
                                // a single item's width.
                                if (maxwidth < sum)
                                {
                                    maxwidth = sum;
                                }

                            }
                            //create new line for next items
                            else
                            {
                                // An item that overflows the width starts a new line; sum restarts
                                // from the item's Rect.Width, not from the text-based measure used
                                // above.
                                vertLine = new ChartLegendLine();
                                vertLine.Alignment = horizontalContentAlignment;
                                legendLines.Add(vertLine);
                                vertLine.AddLegend(l);
                                sum = l.Rect.Width;
                            }
                        }
                    }
                }
                // For a vertical legend the returned extent is a width: the widest row plus the
                // left and right margins.
                longest = maxwidth + margins.Left + margins.Right;
            }

            // Stays 0 when the orientation is neither horizontal nor vertical.
            return longest;
        }
        /// <summary>
        /// Calulates size of the legend texts and changes the 
        /// Font-size which should be displayed.
        /// It prevents overlapping of text elements
        /// </summary>
        /// <param name="size">The size.</param>
        public void SetMaxLegendSize(double size)
        {
            // Finds the widest text over all lines; because of the strict comparison, the first
            // item found wins a tie.
            int maxLine = 0;
            int maxItem = 0;
            double maxWidth = 0;
            for (int x = 0; x < legendLines.Count; x++)
            {
                ChartLegendLine line = legendLines[x];

                for (int y = 0; y < line.Legends.Count; y++)
                {
                    ChartLegendItem item = line.Legends[y];
                    if (item.MaxTextWidth > maxWidth)
                    {
                        maxLine = x;
                        maxItem = y;
                        maxWidth = item.MaxTextWidth;
                    }
                }
            }
            // Nothing changes when the widest text already fits in size.
            if (maxWidth > size)
            {
                ChartLegendItem item = legendLines[maxLine].Legends[maxItem];
                double fontsize = item.TypefaceFont.FontSize;
                // The font shrinks by one point per step until the widest text fits or no smaller
                // positive size remains. The stored size is the size that was last measured.
                while (maxWidth > size && fontsize > 0)
                {
                    // Only the widest item is measured, and it uses the container font's typeface
                    // at the trial size.
                    FormattedText formatText = new FormattedText(item.Text, CultureInfo.CurrentCulture, FlowDirection.LeftToRight, legendTypefaceFont.Typeface, fontsize, Brushes.Black);
                    maxWidth = formatText.WidthIncludingTrailingWhitespace;
                    fontsize--;
                }
                // The font object changed here is the container's own, which Init hands to every
                // item it builds.
                legendTypefaceFont.FontSize = fontsize + 1;
                // if this change is saved it must call init to refresh the legendtextheight also!
                Refresh();
            }
        }

        /// <summary>
        /// Draws the ChartLegend to the DrawingContext
        /// </summary>
        /// <param name="dc">DrawingContext</param>
        public void Draw(DrawingContext dc)
        {
            // Becomes the vertical offset passed to each line's UpdateLineRect; it stays 0 for top
            // alignment.
            double height = 0;
            Rect rect = LegendContainerArea;
            rect.X += margins.Left;
            rect.Y += margins.Top;
            rect.Width -= margins.Left + margins.Right;
            rect.Height -= margins.Top + margins.Bottom;

            if (verticalContentAlignment == VerticalAlignment.Center)
            {
                for (int i = 0; i < legendLines.Count; i++)
                {
                    height += legendLines[i].Legends[0].Rect.Height;
                }
                height = (rect.Height - height) / 2;
            }
            else if (verticalContentAlignment == VerticalAlignment.Bottom)
            {
                for (int i = 0; i < legendLines.Count; i++)
                {
                    height += legendLines[i].Legends[0].Rect.Height;
                }
                height = (rect.Height - height);
            }

            FormattedText text = new FormattedText("A", CultureInfo.CurrentCulture, FlowDirection.LeftToRight,
                                                   legendTypefaceFont.Typeface,
                                                   Math.Max(legendTypefaceFont.FontSize, 1), Brushes.Black);
            // In CustomMove, when rearranged or when the rows do not exactly fill the area height,
            // the line rectangles are reset, the lines are left-aligned and the alignment offset
            // is dropped.
            if ((this.LegendPosition == LegendPosition.CustomMove && legendCustomMoveItemRearranged) || ((this.LegendPosition == LegendPosition.CustomMove) && (legendLines.Count * text.Height) != rect.Height))
            {
                for (int x = 0; x < legendLines.Count; x++)
                {
                    legendLines[x].LineRect = new Rect();
                    legendLines[x].Alignment = HorizontalAlignment.Left;
                }
                height = 0;
            }

            // Line x is placed at x times its first item's height; a line without items gets zero
            // height.
            for (int x = 0; x < legendLines.Count; x++)
            {
                double h;
                if (legendLines[x].Legends.Count == 0)
                {
                    h = 0;
                }
                else
                {
                    h = legendLines[x].Legends[0].Rect.Height;
                }
                legendLines[x].LineRect = new Rect(new Point(rect.Left, rect.Top + h * x), new Size(rect.Width, h));
                legendLines[x].UpdateLineRect(height);
            }

            // Reset on each draw so it reflects only the lines just drawn.
            maxLegendWidth = 0;

            foreach (ChartLegendLine legend in legendLines)
            {
                legend.Draw(dc);
                if (maxLegendWidth < legend.MaxLegendWidth)
                {
                    maxLegendWidth = legend.MaxLegendWidth;
                }
            }

            this.legendManipulator.LegendAreaWidth = maxLegendWidth;

            FormattedText formatText = new FormattedText("A", CultureInfo.CurrentCulture, FlowDirection.LeftToRight, LegendTypefaceFont.Typeface, LegendTypefaceFont.FontSize, LegendTypefaceFont.Color);
            // Height is one text height plus 5 per line, for example 3 lines of 13 give 54.
            this.legendManipulator.LegendAreaHeight = formatText.Height * legendLines.Count + legendLines.Count * 5;

            // Finds the top-left corner over the first item of each line, so the container can be
            // moved onto the drawn items.
            if (legendPosition == LegendPosition.CustomMove && legendLines.Count > 0)
            {
                double legendLeft = legendLines[0].LineRect.Left;
                double legendTop = legendLines[0].LineRect.Top;
                for (int y = 0; y < legendLines.Count; y++)
                {
                    ChartLegendLine line = legendLines[y];
                    if (line.Legends.Count > 0)
                    {
                        legendLeft = (line.Legends[0].Rect.Left < legendLeft) ? line.Legends[0].Rect.Left : legendLeft;
                        legendTop = (line.Legends[0].Rect.Top < legendTop) ? line.Legends[0].Rect.Top : legendTop;

                    }

                    foreach (ChartLegendItem item in line.Legends)
                    {
                        // Each item keeps its position but takes the manipulator's current width
                        // and height.
                        item.LegendAreaRect = new Rect(item.LegendAreaRect.Left, item.LegendAreaRect.Top, legendManipulator.LegendAreaWidth, legendManipulator.LegendAreaHeight);

                    }
                }
                bool forceRedraw = false;
                // Compared before the setter below replaces the area, since that setter also
                // updates the manipulator's BoundingRect.
                if (LegendContainerArea.Width != legendManipulator.LegendAreaWidth || LegendContainerArea.Height != legendManipulator.LegendAreaHeight)
                {
                    forceRedraw = true;
                }

                LegendContainerArea = new Rect(legendLeft, legendTop, this.legendManipulator.LegendAreaWidth, this.legendManipulator.LegendAreaHeight);
                // When the size changed, the lines are drawn a second time after the area has been
                // moved.
                if (forceRedraw)
                {
                    foreach (var legend in legendLines)
                    {
                        legend.Draw(dc);
                    }
                }
            }
            else if (legendPosition != LegendPosition.CustomMove)
            {
                // Clearing it lets the CompleteAvailableLegendArea setter take a new value later.
                completeAvailableLegendArea = new Rect();
            }
        }

        /// <summary>
        /// Sets the margins.
        /// </summary>
        /// <param name="left">The left margin.</param>
        /// <param name="top">The top margin.</param>
        /// <param name="right">The right margin.</param>
        /// <param name="bottom">The bottom margin.</param>
        public void SetMargins(double left, double top, double right, double bottom)
        {
            // Changes the Thickness field in place and does not go through the Margins setter.
            margins.Left = left;
            margins.Right = right;
            margins.Top = top;
            margins.Bottom = bottom;
        }

        /// <summary>
        /// The constructor builds a fresh manipulator and font, then the settings are copied over
        /// and each line is copied with its own Clone.
        /// </summary>
        public object Clone()
        {
            ChartLegendContainer clone = new ChartLegendContainer(this.legendContainerArea);
            clone.completeAvailableLegendArea = new Rect(new Point(this.completeAvailableLegendArea.X, this.completeAvailableLegendArea.Y), this.completeAvailableLegendArea.Size);
            clone.horizontalContentAlignment = this.horizontalContentAlignment;
            clone.verticalContentAlignment = this.verticalContentAlignment;
            // The font is copied through the TypefaceFont copy constructor, so the clone does not
            // change this container's font.
            clone.legendTypefaceFont = new TypefaceFont(this.legendTypefaceFont);
            clone.orientation = this.orientation;
            clone.margins = new Thickness(this.margins.Left, this.margins.Top, this.margins.Right, this.margins.Bottom);
            clone.legendPosition = this.legendPosition;

            clone.maxLegendWidth = this.maxLegendWidth;
            clone.legendCustomMoveItemRearranged = this.legendCustomMoveItemRearranged;

            clone.legendLines = new List<ChartLegendLine>();
            foreach (ChartLegendLine legendLine in legendLines)
            {
                ChartLegendLine legendLineCopy = legendLine.Clone() as ChartLegendLine;
                clone.legendLines.Add(legendLineCopy);
            }

            return clone;
        }

        /// <summary>
        /// Each element is optional. Missing values fall back to Center alignment, Vertical
        /// orientation, Bottom position and a rearranged flag of true.
        /// </summary>
        public void LoadFromXml(IXStorage st)
        {
            IXStorage completeAvailableLegendAreaStorage = st.GetElement("CompleteAvailableLegendArea");
            if (completeAvailableLegendAreaStorage != null)
            {
                double left = PropertyConverter.GetDoubleFromInvariantString(completeAvailableLegendAreaStorage.GetElementValue("Left", "0"), 0);
                double top = PropertyConverter.GetDoubleFromInvariantString(completeAvailableLegendAreaStorage.GetElementValue("Top", "0"), 0);
                double width = PropertyConverter.GetDoubleFromInvariantString(completeAvailableLegendAreaStorage.GetElementValue("Width", "0"), 0);
                double height = PropertyConverter.GetDoubleFromInvariantString(completeAvailableLegendAreaStorage.GetElementValue("Height", "0"), 0);

                // Goes through the setter, so it only takes effect while the current area is still
                // at new Rect().
                this.CompleteAvailableLegendArea = new Rect(left, top, width, height);
            }
            HorizontalContentAlignment = PropertyConverter.GetEnumFromString(st.GetElementValue("HorizontalContentAlignment", "Center"), HorizontalAlignment.Center);
            VerticalContentAlignment = PropertyConverter.GetEnumFromString(st.GetElementValue("VerticalContentAlignment", "Center"), VerticalAlignment.Center);
            IXStorage fontStorageStorage = st.GetElement("LegendTypefaceFont");
            if (fontStorageStorage != null)
            {
                // Loads into the existing font object instead of replacing it.
                this.LegendTypefaceFont.LoadFromXml(fontStorageStorage);
            }
            Orientation = PropertyConverter.GetEnumFromString(st.GetElementValue("Orientation", "Vertical"), LegendOrientation.Vertical);

            IXStorage marginStorage = st.GetElement("Margins");
            if (marginStorage != null)
            {
                double left = PropertyConverter.GetDoubleFromInvariantString(marginStorage.GetElementValue("Left", "0"), 0);
                double top = PropertyConverter.GetDoubleFromInvariantString(marginStorage.GetElementValue("Top", "0"), 0);
                double right = PropertyConverter.GetDoubleFromInvariantString(marginStorage.GetElementValue("Right", "0"), 0);
                double bottom = PropertyConverter.GetDoubleFromInvariantString(marginStorage.GetElementValue("Bottom", "0"), 0);

                this.Margins = new Thickness(left, top, right, bottom);
            }
            this.LegendPosition = PropertyConverter.GetEnumFromString(st.GetElementValue("LegendPosition", LegendPosition.Bottom.ToString()), LegendPosition.Bottom);
            LegendCustomMoveItemRearranged = st.GetElementValue("LegendCustomMoveItemRearranged", true);
            IXStorage lineStorage = st.GetElement("LegendLines");
            // Only lines that already exist are loaded, and each of them reads from the same
            // LegendLines element.
            foreach (var legendLine in LegendLines)
            {
                legendLine.LoadFromXml(lineStorage);
            }
        }

        /// <summary>
        /// Writes the same element names LoadFromXml reads, with the area values taken from
        /// CompleteAvailableLegendArea.
        /// </summary>
        public void SaveToXml(IXStorage st)
        {
            IXStorage areaStorageStorage = st.AddElement("CompleteAvailableLegendArea");
            areaStorageStorage.SetElementValue("Left", CompleteAvailableLegendArea.Left);
            areaStorageStorage.SetElementValue("Top", CompleteAvailableLegendArea.Top);
            areaStorageStorage.SetElementValue("Width", CompleteAvailableLegendArea.Width);
            areaStorageStorage.SetElementValue("Height", CompleteAvailableLegendArea.Height);
            st.SetElementValue("HorizontalContentAlignment", HorizontalContentAlignment);
            st.SetElementValue("VerticalContentAlignment", VerticalContentAlignment);

            IXStorage fontStorage = st.AddElement("LegendTypefaceFont");
            if (fontStorage != null)
            {
                fontStorage.SaveElementData(LegendTypefaceFont);
            }
            st.SetElementValue("Orientation", Orientation);

            IXStorage marginStorage = st.AddElement("Margins");
            marginStorage.SetElementValue("Left", Margins.Left);
            marginStorage.SetElementValue("Top", Margins.Top);
            marginStorage.SetElementValue("Right", Margins.Right);
            marginStorage.SetElementValue("Bottom", Margins.Bottom);
            st.SetElementValue("LegendPosition", this.LegendPosition);
            st.SetElementValue("LegendCustomMoveItemRearranged", LegendCustomMoveItemRearranged);
            // All lines are written under one LegendLines element.
            IXStorage lineStorage = st.AddElement("LegendLines");
            foreach (var legendLine in LegendLines)
            {
                legendLine.SaveToXml(lineStorage);
            }
        }

        #endregion

        #region private member
        /// <summary>
        /// Collects the text and colour of every item in line order and reruns Init with them.
        /// After a vertical split, the two parts of a name come back as two entries, and the second
        /// part has a null colour.
        /// </summary>
        private void Refresh()
        {
            List<string> names = new List<string>();
            List<Brush> brush = new List<Brush>();
            foreach (ChartLegendLine item in legendLines)
            {
                foreach (ChartLegendItem legendItem in item.Legends)
                {
                    names.Add(legendItem.Text);
                    brush.Add(legendItem.Color);
                }
            }
            Init(names, brush);
        }
        /// <summary>
        /// Needs at least one line, which Init checks before calling. The rectangle is left as it
        /// is when the first line is already one text height plus 5 high.
        /// </summary>
        private void ResizeLegendAreaBoundingRect(ref Rect rc)
        {
            FormattedText text = new FormattedText("A", CultureInfo.CurrentCulture, FlowDirection.LeftToRight,
                                       legendTypefaceFont.Typeface,
                                       Math.Max(legendTypefaceFont.FontSize, 1), Brushes.Black);
            if (legendLines[0].LineRect.Height != text.Height + 5)
            {
                double legendHeight = text.Height + 5;
                double legendWidth = 0;
                double legendMaxItemWidth = 0;
                for (int line = 0; line < legendLines.Count; line++)
                {
                    legendWidth = 0;
                    for (int item = 0; item < legendLines[line].Legends.Count; item++)
                    {
                        FormattedText formatText = new FormattedText(legendLines[line].Legends[item].Text, CultureInfo.CurrentCulture, FlowDirection.LeftToRight, legendTypefaceFont.Typeface, legendTypefaceFont.FontSize, legendTypefaceFont.Color);
                        // Each item counts text width + 15 + font size. The running width is
                        // reset for each line, so the widest line gives the bound.
                        legendWidth += formatText.WidthIncludingTrailingWhitespace + 15 + legendTypefaceFont.FontSize;
                    }
                    legendMaxItemWidth = (legendMaxItemWidth < legendWidth) ? legendWidth : legendMaxItemWidth;
                }
                rc = new Rect(rc.Left, rc.Top, Math.Max(legendMaxItemWidth - 15, 0), legendHeight * legendLines.Count);
            }
        }

        #endregion
    }
}
