/*
 * Groups detected regions into a row and column grid and renumbers them in reading order.
 * SortGraphicElements wraps each element of an annotation layer in a GridItem, asks Calculate for
 * a grid, then empties the layer and re-adds the elements row by row, left to right, stamping each
 * with a running number. Both Calculate variants follow the same scheme. They take the median
 * region width and height, sort the items along each axis, and start a new row or column wherever
 * the gap to the next item exceeds a fraction of that median. Each grid cell holds the IDs of its
 * items, each followed by '#'.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Text;
using System.Windows;
using Zenlelio.Micro.Graphics;

// ReSharper disable once CheckNamespace
namespace Zenlelio.Micro.Acquisition
{
    public class RegionGridder
    {
        private static readonly Diagnostics.ILog2 log = Diagnostics.Log4NetWrapper.GetLogger(typeof(SlideItem));

        /// <summary>
        /// Working copy of a grid item that carries the gap to its successor along each axis and
        /// the row and column derived from those gaps.
        /// </summary>
        internal class ExtendedGridItem : GridItem
        {
            /// <summary>
            /// Gap to the next item in sorted X or Y order. The last item gets -1, which cannot be
            /// a real gap because gaps between sorted values are never negative.
            /// </summary>
            public double DistX, DistY;
            public int GridRow, GridColumn;

            internal ExtendedGridItem(Rect rect, Point centerOfGravity, long id, double distX, double distY)
            {
                this.Rect = rect;
                this.CenterOfGravity = centerOfGravity;
                this.ID = id;
                this.DistX = distX;
                this.DistY = distY;
            }

            internal ExtendedGridItem(Rect rect, Point centerOfGravity, long id)
            {
                this.Rect = rect;
                this.CenterOfGravity = centerOfGravity;
                this.ID = id;
            }

            internal ExtendedGridItem()
            {
                this.Rect = new Rect();
                this.CenterOfGravity = new Point();
            }
        }

        /// <summary>
        /// The layer is regridded only when it holds two or more elements; otherwise its order and
        /// names stay as they are.
        /// </summary>
        public void SortGraphicElements(ref GraphicLayer annotationLayer)
        {
            if (annotationLayer.Elements.Count > 1)
            {
                int entryCount = 0;
                GridItem[] gItems = new GridItem[annotationLayer.Elements.Count];

                foreach (GraphicElement g in annotationLayer.Elements)
                {
                    gItems[entryCount++] = new GridItem(g);
                }

                // ReSharper disable once RedundantAssignment
                string[,] ret = this.Calculate(gItems);

                if (log.IsDebugEnabled)
                {
                    log.DebugFormat("RegionGridder: Result array has {0} elements in {1} dimensions: Array has {2} row(s) with {3} columns!",
                        ret.Length, ret.Rank, ret.GetLength(1), ret.GetLength(0));
                }
                // The layer is emptied before refilling so that each element reappears once, in
                // grid order. An element is re-added only if its ID is found in a cell.
                annotationLayer.Elements.Clear();

                StringBuilder retOut = new StringBuilder("Result array:\n");
                int counter = 1;
                // Rows form the outer loop and columns the inner one because the grid is indexed
                // [column, row], so numbering runs across a row before moving down. Example: a 2x2
                // grid numbers top-left 1, top-right 2, bottom-left 3, bottom-right 4.
                for (int y = 0; y < ret.GetLength(1); y++)
                {
                    string row = string.Empty;
                    for (entryCount = 0; entryCount < ret.GetLength(0); entryCount++)
                    {
                        string entry = ret[entryCount, y];
                        row += entry.Equals(string.Empty) ? "#####;" : entry + ";";

                        // Splits a cell such as "12#7#" into the IDs "12" and "7". pos marks the
                        // previous '#', so the first ID runs from index 0 to the first '#'.
                        // Several items in one cell get consecutive numbers in the order their IDs
                        // appear.
                        int pos = -1;
                        int end = entry.IndexOf("#", pos + 1, StringComparison.Ordinal);
                        while (end != -1)
                        {
                            string id = entry.Substring(pos + 1, end - pos - 1);
                            pos = end;
                            end = entry.IndexOf("#", pos + 1, StringComparison.Ordinal);

                            // IDs are compared as invariant-culture strings, the same form in
                            // which Calculate wrote them. With duplicate IDs, Array.Find returns
                            // the first match each time.
                            GridItem graphicElement = Array.Find(gItems, x => x.ID.ToString(CultureInfo.InvariantCulture).Equals(id));
                            if (graphicElement != null)
                            {
                                // The custom text gets the number alone, while "-number" is appended to
                                // the existing Name, so a region named "A" in third place becomes
                                // "A-3".
                                graphicElement.graphicElement.EnableAndReturnCustomText(true).TextFormat = counter.ToString();
                                graphicElement.graphicElement.Name += "-" + counter.ToString();
                                annotationLayer.Elements.Add(graphicElement.graphicElement);
                                counter++;
                            }
                        }
                    }
                    retOut.AppendLine(row);
                }
                if (log.IsDebugEnabled)
                    log.Debug(retOut);
            }
        }

        /// <summary>
        /// Uses the center-of-gravity method with the wider 0.5 gap factor. Needs at least one
        /// item: with an empty array, mList[Count / 2] throws.
        /// </summary>
        public string[,] Calculate(GridItem[] GridItems)
        {
            return this.CalculateviaCenterOfGravity(GridItems, true);
        }

        public string[,] CalculateviaCenterOfGravity(GridItem[] GridItems, bool Smart)
        {
            List<ExtendedGridItem> mList = new List<ExtendedGridItem>();
            int i;
            double maxWidth = 0.0;
            double maxHeight = 0.0;
            // A new row or column starts only where the gap to the next item exceeds this fraction
            // of the median size: half of it in smart mode, a tenth otherwise.
            double gapDetector = 0.5;
            if (!Smart)
                gapDetector = 0.1;
            for (i = 0; i < GridItems.GetLength(0); i++)
            {
                mList.Add(new ExtendedGridItem(GridItems[i].Rect, GridItems[i].CenterOfGravity, GridItems[i].ID));
            }
            // After sorting by width, index Count / 2 gives the median, or the upper middle value
            // for an even count. Example: widths 10, 12, 14, 40 give 14, so one oversized region
            // does not set the threshold. The same index is reused after the height sort.
            mList.Sort((g1, g2) => g1.Rect.Width.CompareTo(g2.Rect.Width));
            i = mList.Count/2;
            maxWidth = mList[i].Rect.Width;
            mList.Sort((g1, g2) => g1.Rect.Height.CompareTo(g2.Rect.Height));
            maxHeight = mList[i].Rect.Height;
            // Each item stores its distance to the item after it in X order, and the last item
            // gets the -1 marker.
            mList.Sort((g1, g2) => g1.CenterOfGravity.X.CompareTo(g2.CenterOfGravity.X));
            for (i = 0; i < mList.Count - 1; i++)
            {
                mList[i].DistX = mList[i + 1].CenterOfGravity.X - mList[i].CenterOfGravity.X;
            }
            mList[i].DistX = -1;
            mList.Sort((g1, g2) => g1.CenterOfGravity.Y.CompareTo(g2.CenterOfGravity.Y));
            for (i = 0; i < mList.Count - 1; i++)
            {
                mList[i].DistY = mList[i + 1].CenterOfGravity.Y - mList[i].CenterOfGravity.Y;
            }
            mList[i].DistY = -1;
            int xmax, ymax;
            xmax = 0;
            ymax = 0;
            // The list is still sorted by Y here, so rows are assigned top to bottom. Each item
            // takes the current row, and a large gap below it advances the row for the items that
            // follow. Example: Y centers 10, 12, 50, 53 with median height 20 give a threshold of
            // 10, gaps of 2, 38 and 3, and rows 0, 0, 1, 1.
            for (i = 0; i < mList.Count; i++)
            {
                if (mList[i].DistY != -1)
                {
                    if (mList[i].DistY > (maxHeight*gapDetector))
                    {
                        mList[i].GridRow = ymax;
                        ymax++;
                    }
                    else
                    {
                        mList[i].GridRow = ymax;
                    }
                }
                else
                {
                    mList[i].GridRow = ymax;
                }
            }
            // The list is sorted by X again because DistX was computed in X order; columns are
            // then counted the same way as rows.
            mList.Sort((g1, g2) => g1.CenterOfGravity.X.CompareTo(g2.CenterOfGravity.X));
            for (i = 0; i < mList.Count; i++)
            {
                if (mList[i].DistX != -1)
                {
                    if (mList[i].DistX > (maxWidth*gapDetector))
                    {
                        mList[i].GridColumn = xmax;
                        xmax++;
                    }
                    else
                    {
                        mList[i].GridColumn = xmax;
                    }
                }
                else
                {
                    mList[i].GridColumn = xmax;
                }
            }
            // ymax and xmax end as the last row and column index, hence the +1. Every cell starts
            // as an empty string so that SortGraphicElements can call Equals and IndexOf on any
            // cell.
            string[,] Array = new string[xmax + 1, ymax + 1];
            for (ymax = 0; ymax < Array.GetLength(1); ymax++)
                for (xmax = 0; xmax < Array.GetLength(0); xmax++)
                    Array[xmax, ymax] = "";
            // Rows and columns come from separate axes, so two items can share a cell and some
            // cells stay empty. A failure while adding an ID goes to debug output, and the
            // remaining items are still placed.
            mList.ForEach(item => { try { Array[item.GridColumn, item.GridRow] += (item.ID.ToString(CultureInfo.InvariantCulture) + "#"); } catch (Exception ex) { Debug.WriteLine("Exception: " + ex.Message); } });
            return Array;
        }

        /// <summary>
        /// Same gap scheme as the center-of-gravity method, but the gaps are measured between the
        /// top-left corners of the rectangles and the gap factor is fixed at 0.5.
        /// </summary>
        public string[,] CalculateviaTopLeft(GridItem[] GridItems)
        {
            List<ExtendedGridItem> mList = new List<ExtendedGridItem>();
            int i;
            double maxWidth = 0.0;
            double maxHeight = 0.0;
            double gapDetector = 0.5;

            for (i = 0; i < GridItems.GetLength(0); i++)
            {
                mList.Add(new ExtendedGridItem(GridItems[i].Rect, GridItems[i].CenterOfGravity, GridItems[i].ID));
            }
            mList.Sort((g1, g2) => g1.Rect.Width.CompareTo(g2.Rect.Width));
            i = mList.Count / 2;
            maxWidth = mList[i].Rect.Width;
            mList.Sort((g1, g2) => g1.Rect.Height.CompareTo(g2.Rect.Height));
            maxHeight = mList[i].Rect.Height;
            mList.Sort((g1, g2) => g1.Rect.X.CompareTo(g2.Rect.X));
            for (i = 0; i < mList.Count - 1; i++)
            {
                mList[i].DistX = mList[i + 1].Rect.X - mList[i].Rect.X;
            }
            mList[i].DistX = -1;
            mList.Sort((g1, g2) => g1.Rect.Y.CompareTo(g2.Rect.Y));
            for (i = 0; i < mList.Count - 1; i++)
            {
                mList[i].DistY = mList[i + 1].Rect.Y - mList[i].Rect.Y;
            }
            mList[i].DistY = -1;
            int xmax, ymax;
            xmax = 0;
            ymax = 0;
            for (i = 0; i < mList.Count; i++)
            {
                if (mList[i].DistY != -1)
                {
                    if (mList[i].DistY > (maxHeight * gapDetector))
                    {
                        mList[i].GridRow = ymax;
                        ymax++;
                    }
                    else
                    {
                        mList[i].GridRow = ymax;
                    }
                }
                else
                {
                    mList[i].GridRow = ymax;
                }
            }
            mList.Sort((g1, g2) => g1.Rect.X.CompareTo(g2.Rect.X));
            for (i = 0; i < mList.Count; i++)
            {
                if (mList[i].DistX != -1)
                {
                    if (mList[i].DistX > (maxWidth * gapDetector))
                    {
                        mList[i].GridColumn = xmax;
                        xmax++;
                    }
                    else
                    {
                        mList[i].GridColumn = xmax;
                    }
                }
                else
                {
                    mList[i].GridColumn = xmax;
                }
            }
            string[,] Array = new string[xmax + 1, ymax + 1];
            for (ymax = 0; ymax < Array.GetLength(1); ymax++)
                for (xmax = 0; xmax < Array.GetLength(0); xmax++)
                    Array[xmax, ymax] = "";
            mList.ForEach(item => { try { Array[item.GridColumn, item.GridRow] += (item.ID.ToString(CultureInfo.InvariantCulture) + "#"); } catch (Exception ex) { Debug.WriteLine("Exception: " + ex.Message); } ; });
            return Array;
        }
    }
}
