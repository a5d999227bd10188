using System;
using System.Windows;
using System.Windows.Controls;

namespace Zenlelio.Micro.Controls
{
    /// <summary>
    /// implements a Panel which distributes its child elements to multiple columns
    /// </summary>
    public class AutoMultiColumnPanel : Grid
    {
        /// <summary>
        /// set default style key of this panel so that we can override its template in the theme.xaml
        /// </summary>
        static AutoMultiColumnPanel()
        {
            // Lets a theme give this panel its own default style.
            AutoMultiColumnPanel.DefaultStyleKeyProperty.OverrideMetadata(typeof(AutoMultiColumnPanel), new FrameworkPropertyMetadata(typeof(AutoMultiColumnPanel)));
        }

        /// <summary>
        /// standard c'tor
        /// </summary>
        public AutoMultiColumnPanel()
        {
        }

        /// <summary>
        /// measures the size of this panel
        /// </summary>
        /// <param name="constraint">the maximun size available to this panel</param>
        /// <returns>the desired size</returns>
        protected override Size MeasureOverride(Size constraint)
        {
            // store the dimensions of a line with child elements
            Size lineSize = new Size();
            // store the dimensions of this panel container
            Size panelSize = new Size();

            // get the child list
            UIElementCollection children = InternalChildren;
            // iterate over the child elements
            for (int i = 0; i < children.Count; i++)
            {
                UIElement child = children[i];
                // measure the child element
                child.Measure(constraint);

                // get its desired size
                Size childDesiredSize = child.DesiredSize;
                // if it exceeds the max size of this panel, start an new line with that child element
                if (lineSize.Width + childDesiredSize.Width > constraint.Width)
                {
                    // compute our proposal of the panel dimensions
                    panelSize.Width = Math.Max(lineSize.Width, panelSize.Width);
                    panelSize.Height += lineSize.Height;
                    // reset the line size and add the child element
                    lineSize = childDesiredSize;

                    // too wide child gets its own line
                    if (childDesiredSize.Width > constraint.Width)
                    {
                        // compute our proposal of the panel dimensions
                        panelSize.Width = Math.Max(childDesiredSize.Width, panelSize.Width);
                        // A too-wide child is counted as a full row by itself, and the next child
                        // starts an empty row.
                        panelSize.Height += childDesiredSize.Height;
                        // reset the line size and add the child element to the next line
                        lineSize = new Size();
                    }
                }
                else
                // otherwise add the child element to the current line
                {
                    lineSize.Width += childDesiredSize.Width;
                    lineSize.Height = Math.Max(childDesiredSize.Height, lineSize.Height);
                }
            }

            // compute our proposal of the panel dimensions
            panelSize.Width = Math.Max(lineSize.Width, panelSize.Width);
            // Adds the last unfinished row. No children give a size of 0 by 0.
            panelSize.Height += lineSize.Height;

            return panelSize;
        }

        /// <summary>
        /// arranges the child elements within the bounds of this panel
        /// </summary>
        /// <param name="arrangeBounds">the size where the children can be arranged</param>
        /// <returns>the bounds of the arranged elements</returns>
        protected override Size ArrangeOverride(Size arrangeBounds)
        {
            // our start index for the arrangeLine method call
            // this one reflects the start child, we want to arrange in that line at a time as every line contains n child elements
            int startIndex = 0;
            // reset line with the line size we compute every time we add another child element
            Size lineSize = new Size();
            // keeps track of how much we have to stack the lines vertically
            double y = 0;

            // get the child elements
            UIElementCollection children = InternalChildren;
            // iterate over the child elements
            for (int i = 0; i < children.Count; i++)
            {
                // get the desired size of the child element
                Size childDesiredSize = children[i].DesiredSize;
                // check whether the element fits on to or next line
                if ((lineSize.Width + childDesiredSize.Width) > arrangeBounds.Width)
                {
                    // arrange the line we have so far
                    arrangeLine(y, lineSize.Height, startIndex, i, arrangeBounds.Width);

                    //increase our y coordinate by the line height
                    y += lineSize.Height;

                    // sets the line size to the current item             
                    lineSize = childDesiredSize;

                    // too wide child gets its own line
                    if (childDesiredSize.Width > arrangeBounds.Width)
                    {
                        // arrange the line containing the wide child element
                        arrangeLine(y, childDesiredSize.Height, i, i + 1, arrangeBounds.Width);
                        //increase our y coordinate by the line height
                        y += childDesiredSize.Height;
                        // reset the line size and add the child element to the next line
                        lineSize = new Size();
                        // The wide child is already arranged, so the next row starts after it.
                        startIndex = i + 1;
                    }
                    else
                    {
                        startIndex = i;
                    }
                }
                else
                {
                    lineSize.Width += childDesiredSize.Width;
                    lineSize.Height = Math.Max(childDesiredSize.Height, lineSize.Height);
                }
            }
            // arrange last line
            if (startIndex < children.Count)
            {
                // After a wide child at the end, startIndex equals Count and nothing is left to
                // arrange.
                arrangeLine(y, lineSize.Height, startIndex, children.Count, arrangeBounds.Width);
            }

            // Takes all the space it is offered, no matter how much the rows use.
            return arrangeBounds;
        }

        /// <summary>
        /// arranges a line of childe elements within the panel defined by the panel width
        /// </summary>
        /// <param name="y">the current y coordinate where this line is beginning</param>
        /// <param name="lineHeight">the height of the line containing all elements</param>
        /// <param name="start">the first element which builds this line</param>
        /// <param name="end">the last child element</param>
        /// <param name="panelWidth">the width of this panel</param>
        /// <returns>the width of the line we have arranged here</returns>
        private double arrangeLine(double y, double lineHeight, int start, int end, double panelWidth)
        {
            double x = 0;

            // get the children collection
            UIElementCollection children = InternalChildren;
            // compute the number of children we have to deal with
            int count = end - start;
            // create a list where we can store the adjusted sizes for the children
            double[] childWidths = new double[count];

            int j = 0;        // the internal index for the adjusted sizes array
            double width = 0; // the sum of all children widths
            // fill in the adjusted sizes and compute the sum of children widths
            for (int i = start; i < end; i++)
            {
                UIElement child = children[i];
                childWidths[j] = child.DesiredSize.Width;
                width += childWidths[j];
                j++;
            }

            // adjust width, because the stretch factor is panelWidth/width
            if (width > 0)
            {
                double stretch = panelWidth / width;
                for (j = 0; j < count; j++)
                {
                    childWidths[j] *= stretch;
                }
            }

            // arrange the children
            j = 0;
            for (int i = start; i < end; i++)
            {
                UIElement child = children[i];
                child.Arrange(new Rect(x, y, childWidths[j], lineHeight));
                x += childWidths[j];
                j++;
            }

            return x;
        }
    }
}
