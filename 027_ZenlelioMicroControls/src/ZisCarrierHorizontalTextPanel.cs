/*
 * Draws a row of numbered labels, one per column, for the carrier grid. Setting Columns rebuilds
 * the children as labels 1 to Columns. ArrangeOverride then splits the width evenly and uses the
 * widest label to work out how many columns each shown label needs. It shows only the labels on
 * that step and centres each one in its column.
 */
using System.Windows.Media;
using System.Windows;
using System.Windows.Controls;

namespace Zenlelio.Micro.Controls
{
    public class ZisCarrierHorizontalTextPanel : System.Windows.Controls.Panel
    {
        private int columns;
        public int Columns
        {
            get
            {
                return columns;
            }
            set
            {
                columns = value;
                MakeColumns();
            }
        }
        /// <summary>
        /// Replaces all children, so anything else in Children is removed on each Columns change.
        /// </summary>
        private void MakeColumns()
        {
            Children.Clear();
            for (int i = 0; i < Columns; i++)
            {
                TextBlock child = new TextBlock();
                child.Foreground = new SolidColorBrush(Colors.LightGray);
                child.FontSize = 18.0;
                child.Text = (i + 1).ToString();

                Children.Add(child);
            }            
        }

        public ZisCarrierHorizontalTextPanel()
        {
           
        }
        protected override Size ArrangeOverride(Size arrangeBounds)
        {

            double x = 0.0;
            double y = 0.0;
            double colWidth = arrangeBounds.Width / Columns;
            // Label step grows through 1, 2, 5, 10 and 50 until a label fits into that many
            // columns, and never shrinks across children, so the widest label decides. For
            // example, with colWidth 10 and a label 25 wide: 25 > 10 gives 2, 25 > 20 gives 5, and
            // 25 > 50 fails, so the step stays 5.
            long numbersDisplay = 1;
            for (int i = 0; i < Children.Count; i++)
            {
                var child = Children[i] as TextBlock;
                child.Measure(arrangeBounds);
                double childWidth = child.DesiredSize.Width;
                double childHeight = child.DesiredSize.Height;
                if (childWidth > colWidth * numbersDisplay)
                {
                    numbersDisplay = 2;
                }
                if (childWidth > colWidth * numbersDisplay)
                {
                    numbersDisplay = 5;
                }
                if (childWidth > colWidth * numbersDisplay)
                {
                    numbersDisplay = 10;
                }
                if (childWidth > colWidth * numbersDisplay)
                {
                    numbersDisplay = 50;
                }
            }

            for (int i = 0; i < Children.Count; i++)
            {
                var child = Children[i] as TextBlock;
                child.Measure(arrangeBounds);
                double childWidth = child.DesiredSize.Width;
                double childHeight = child.DesiredSize.Height;
                // Shows labels whose number is a multiple of the step; label 1 is also shown
                // except at step 2. So step 5 shows 1, 5, 10, 15 and step 2 shows 2, 4, 6.
                if ((i + 1) % numbersDisplay == 0 || (i == 0 && numbersDisplay != 2))
                {
                    child.Visibility = System.Windows.Visibility.Visible;
                }
                else
                {
                    child.Visibility = System.Windows.Visibility.Collapsed;
                }
                y = (arrangeBounds.Height - childHeight) / 2.0;
                // x is the column's left edge; shifting by half the column minus half the label
                // centres the label, and y centres it vertically in the panel.
                child.Arrange(new System.Windows.Rect(x - childWidth / 2.0 + colWidth / 2.0, y, childWidth, childHeight)); 
                x += colWidth;
            }
            return arrangeBounds;
        }
    }
}
