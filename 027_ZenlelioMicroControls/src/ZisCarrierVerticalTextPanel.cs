/*
 * Draws a column of row labels beside the carrier grid. Setting Rows rebuilds the children as
 * letters from A for up to 16 rows, and otherwise as numbers from 1. ArrangeOverride splits the
 * height evenly and picks a label step from the label heights. It hides labels that are off the
 * step and centres each label in its row band.
 */
using System.Windows.Media;
using System.Windows;
using System.Windows.Controls;

namespace Zenlelio.Micro.Controls
{
    public class ZisCarrierVerticalTextPanel : System.Windows.Controls.Panel
    {
        private int rows;
        public int Rows
        {
            get
            {
                return rows;
            }
            set
            {
                rows = value;
                MakeRows();
            }
        }
        private string[] rowNameArr = new string[] { "A", "B", "C", "D", "E", "F", "G", "H", "I","J","K","L","M","N","O","P","Q","R","S","T","U","V","W","X","Y","Z" };

        /// <summary>
        /// Clears all children first. The letter branch stays within the 26 names because it runs
        /// only for 16 rows or fewer.
        /// </summary>
        private void MakeRows()
        {
            Children.Clear();
            if (Rows <= 16)
            {
                for (int i = 0; i < Rows; i++)
                {
                    TextBlock child = new TextBlock();
                    child.Foreground = new SolidColorBrush(Colors.LightGray);
                    child.FontSize = 18.0;
                    child.Text = rowNameArr[i];

                    Children.Add(child);
                }                
            }
            else
            {
                for (int i = 0; i < Rows; i++)
                {
                    TextBlock child = new TextBlock();
                    child.Foreground = new SolidColorBrush(Colors.LightGray);
                    child.FontSize = 18.0;
                    child.Text = (i + 1).ToString();

                    Children.Add(child);
                }
            }
            
            
        }

        public ZisCarrierVerticalTextPanel()
        {
          
        }
        protected override Size ArrangeOverride(Size arrangeBounds)
        {

            double x = 0.0;
            double y = 0.0;
            double rowHeight = arrangeBounds.Height / Rows;
            // Step grows through 1, 2, 5, 10 and 50 until a label fits into that many rows. Here
            // the step is settled in the same loop that sets visibility, so each label is judged
            // with the step reached by it and the labels before it. For example, rowHeight 8 with
            // labels 18 high gives 2, then 5, since 18 > 16.
            long numbersDisplay = 1;

            for (int i = 0; i < Children.Count; i++)
            {
                var child = Children[i] as TextBlock;
                child.Measure(arrangeBounds);
                double childWidth = child.DesiredSize.Width;
                double childHeight = child.DesiredSize.Height;
                if (childHeight > rowHeight * numbersDisplay)
                {
                    numbersDisplay = 2;
                }
                if (childHeight > rowHeight * numbersDisplay)
                {
                    numbersDisplay = 5;
                }
                if (childHeight > rowHeight * numbersDisplay)
                {
                    numbersDisplay = 10;
                }
                if (childHeight > rowHeight * numbersDisplay)
                {
                    numbersDisplay = 50;
                }
                // Same rule as the horizontal panel: multiples of the step, plus the first label
                // except at step 2.
                if ((i + 1) % numbersDisplay == 0 || (i == 0 && numbersDisplay != 2))
                {
                    child.Visibility = System.Windows.Visibility.Visible;
                }
                else
                {
                    // Hidden rather than collapsed; the label is still arranged in its slot below.
                    child.Visibility = System.Windows.Visibility.Hidden;
                }
                x = (arrangeBounds.Width - childWidth) / 2.0;
                // y is the band's top; the label is centred in the band and horizontally in the
                // panel.
                child.Arrange(new System.Windows.Rect(x, y - childHeight / 2.0 + rowHeight / 2.0, childWidth, childHeight));
                y += rowHeight;
            }
            return arrangeBounds;
        }
}
}
