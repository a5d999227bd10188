/*
 * Holds one row of legend entries and places them side by side inside the row's rectangle. Entries
 * are appended with AddLegend. UpdateLineRect shifts the row vertically by an offset, then
 * UpdateLegends lines the entries up left to right from a start point chosen by Alignment. Draw
 * makes each entry draw itself and adds up the widths they report into MaxLegendWidth, so that
 * value is only current after a Draw. Clone builds fresh entries from each entry's text, colour,
 * font and area. The XML methods persist the alignment, the entries, the row rectangle and the
 * total width.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;

using Zenlelio.Micro.Utilities;

namespace Zenlelio.Micro.Data
{
    /// <summary>
    /// ChartLegendLine: 图例的一行
    /// </summary>
    public class ChartLegendLine : ICloneable, IXPersistable
    {
        /// <summary>
        /// ChartLegendLine: 图例的一行
        /// </summary>
        public ChartLegendLine()
        {

        }

        /// <summary>
        /// Entries in both layout and drawing order. The list itself is exposed through Legends, so
        /// callers can also add to it directly.
        /// </summary>
        private List<ChartLegendItem> legends = new List<ChartLegendItem>(); //绘制图例的集合
        private HorizontalAlignment alignment;//图例行的水平对齐方式
        private Rect rect;//本行包含图例的区域
        /// <summary>
        /// Total of the entries' MaxLegendItemWidth values, rebuilt from zero on every Draw.
        /// </summary>
        private double maxLegendWidth;//本行图例的总长度

        /// <summary>
        /// Legends:本行图例的集合
        /// </summary>
        public List<ChartLegendItem> Legends
        {
            get { return legends; }
            set { legends = value; }
        }

        /// <summary>
        /// LineRect：包围本行的区域
        /// </summary>
        public Rect LineRect
        {
            get { return rect; }
            set { rect = value; }
        }

        /// <summary>
        /// 对齐方式
        /// </summary>
        public HorizontalAlignment Alignment
        {
            get { return alignment; }
            set { alignment = value; }
        }

        /// <summary>
        /// 本行图例的总长度
        /// </summary>
        public double MaxLegendWidth
        {
            get { return maxLegendWidth; }
            set { maxLegendWidth = value; }
        }

        /// <summary>
        /// AddLegend: 添加图例
        /// </summary>
        /// <param name="newchartLegend">传进去的图例子</param>
        public void AddLegend(ChartLegendItem newchartLegend)
        {
            legends.Add(newchartLegend);
        }

        /// <summary>
        /// Draw:　绘制函数
        /// </summary>
        /// <param name="dc"></param>
        public void Draw(DrawingContext dc)
        {
            // Reset first so that repeated draws do not keep adding up widths.
            this.maxLegendWidth = 0;
            foreach (ChartLegendItem line in legends)
            {
                line.Draw(dc);
                // Read after the entry's Draw, because that call is what sets MaxLegendItemWidth.
                this.maxLegendWidth += line.MaxLegendItemWidth;
            }
        }

        /// <summary>
        /// 更新所有图例y坐标
        /// </summary>
        /// <param name="y"></param>
        public void UpdateLineRect(double y)
        {
            // y is added to the current Top, so it is an offset rather than a position. For
            // example, Top 20 with y 30 moves the row to 50; Left, width and height stay the same.
            LineRect = new Rect(new Point(LineRect.Left, LineRect.Top + y), new Size(LineRect.Width, LineRect.Height));
            UpdateLegends();
        }

        #region ICloneable 成员

        /// <summary>
        /// The cloned entries are built new, so InitText gives each one a Rect at the origin
        /// instead of the original entry's position. The same Color brush and TypefaceFont values
        /// are passed on to the new entries.
        /// </summary>
        public object Clone()
        {
            ChartLegendLine newLine = new ChartLegendLine();
            newLine.alignment = this.alignment;
            newLine.rect = new Rect(this.rect.Left, this.rect.Top, this.rect.Width, this.rect.Height);
            newLine.maxLegendWidth = this.maxLegendWidth;
            newLine.legends = new List<ChartLegendItem>();

            foreach (ChartLegendItem item in this.legends)
            {
                ChartLegendItem chartLegend = new ChartLegendItem(item.Text, item.Color, item.TypefaceFont, item.LegendAreaRect);
                newLine.legends.Add(chartLegend);
            }

            return newLine;
        }

        #endregion

        /// <summary>
        /// 按照对齐方式更新图例
        /// </summary>
        private void UpdateLegends()
        {
            double left = 0;
            // Each branch only moves entries and keeps their sizes. Entries sit edge to edge with
            // no gap, and their tops align with the row's top.
            switch (alignment)
            {
                case HorizontalAlignment.Left:
                    for (int i = 0; i < legends.Count; i++)
                    {
                        legends[i].Rect = new Rect(new Point(LineRect.Left + left, LineRect.Top),
                            new Size(Legends[i].Rect.Width, Legends[i].Rect.Height));
                        left += legends[i].Rect.Width;
                    }
                    break;
                case HorizontalAlignment.Center:
                    for (int i = 0; i < legends.Count; i++)
                        left += legends[i].Rect.Width;
                    // The centred start is half the unused width. For example, a row 300 wide
                    // holding entries 200 wide in total starts 50 in from Left.
                    left = (this.LineRect.Width - left) / 2;
                    for (int i = 0; i < legends.Count; i++)
                    {
                        legends[i].Rect = new Rect(new Point(LineRect.Left + left, LineRect.Top),
                        new Size(Legends[i].Rect.Width, Legends[i].Rect.Height));
                        left += legends[i].Rect.Width;
                    }
                    break;
                case HorizontalAlignment.Right:
                    for (int i = 0; i < legends.Count; i++)
                        left += legends[i].Rect.Width;
                    // The right-aligned start makes the entries end at the row's right edge. If
                    // they are wider than the row, the start is negative and they reach past Left.
                    left = this.LineRect.Width - left;
                    for (int i = 0; i < legends.Count; i++)
                    {
                        legends[i].Rect = new Rect(new Point(LineRect.Left + left, LineRect.Top),
                        new Size(Legends[i].Rect.Width, Legends[i].Rect.Height));
                        left += legends[i].Rect.Width;
                    }
                    break;
                // Stretch, and any other value, leave the entries where they are.
                default:
                    break;
            }
        }

        public void LoadFromXml(IXStorage st)
        {
            // Alignment falls back to Center when the value is missing or not a valid name. An
            // absent LineRect element keeps the current rectangle.
            this.Alignment = PropertyConverter.GetEnumFromString(st.GetElementValue("Alignment", "Center"), HorizontalAlignment.Center);

            IXStorage chartLegendsStorage = st.GetElement("Legends");       //取得所有的图例
            foreach (ChartLegendItem chartLegend in this.Legends)
                chartLegend.LoadFromXml(chartLegendsStorage);

            {
                IXStorage rectStorage = st.GetElement("LineRect");       //取得包围此行图例的矩形
                if (rectStorage != null)
                {
                    double left = PropertyConverter.GetDoubleFromInvariantString(rectStorage.GetElementValue("Left", "0"), 0);
                    double top = PropertyConverter.GetDoubleFromInvariantString(rectStorage.GetElementValue("Top", "0"), 0);
                    double width = PropertyConverter.GetDoubleFromInvariantString(rectStorage.GetElementValue("Width", "0"), 0);
                    double height = PropertyConverter.GetDoubleFromInvariantString(rectStorage.GetElementValue("Height", "0"), 0);
                    this.LineRect = new Rect(left, top, width, height);
                }

                this.MaxLegendWidth = st.GetElementValue("MaxLegendWidth", 0.0);
            }
        }

        public void SaveToXml(IXStorage st)
        {
            st.SetElementValue("Alignment", this.Alignment);

            // Every entry writes its values into this one Legends element.
            IXStorage chartLegendsStorage = st.AddElement("Legends");       //取得所有的图例
            foreach (ChartLegendItem chartLegend in this.Legends)
                chartLegend.SaveToXml(chartLegendsStorage);

            {
                IXStorage rectStorage = st.AddElement("LineRect");       //取得包围此行图例的矩形
                rectStorage.SetElementValue("Left", this.LineRect.Left);
                rectStorage.SetElementValue("Top", this.LineRect.Top);
                rectStorage.SetElementValue("Width", this.LineRect.Width);
                rectStorage.SetElementValue("Height", this.LineRect.Height);

                st.SetElementValue("MaxLegendWidth", this.MaxLegendWidth);
            }
        }
    }
}
