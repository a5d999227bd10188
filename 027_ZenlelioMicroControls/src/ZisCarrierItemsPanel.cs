/*
 * Lays out carrier items as a grid of square cells sized from the width of the enclosing
 * ExtendedCarrierControl. When Rows is not set it is taken from that control, and the column count
 * is the child count divided by Rows. Measure and arrange compute the same cell size. Arrange
 * places the children row by row, gives each ListBoxItem a position tooltip once and hooks its
 * selection events, which run the owner's SelectionFinished command.
 */
using System.Windows;
using System.Windows.Controls;
using Zenlelio.Micro.Utilities;

namespace Zenlelio.Micro.Controls
{
    public class ZisCarrierItemsPanel : System.Windows.Controls.Panel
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
            }
        }

        /// <summary>
        /// Row letters for tooltips, used only when Rows is 16 or less.
        /// </summary>
        private string[] rowNameArr = new string[] { "A", "B", "C", "D", "E", "F", "G", "H", "I","J","K","L","M","N","O","P","Q","R","S","T","U","V","W","X","Y","Z" };

        /// <summary>
        /// While true, selection changes do not run SelectionFinished.
        /// </summary>
        public bool lockExecute = false;

        public ZisCarrierItemsPanel()
        {            
            
        }
        protected override Size MeasureOverride(Size arrangeBounds)
        {
            ExtendedCarrierControl owner = VisualTreeHelperEx.FindVisualParent(this, typeof(ExtendedCarrierControl)) as ExtendedCarrierControl;
            // A Rows value of zero means unset; it is copied from the owner once and then kept.
            if (Rows == 0 && owner != null)
                Rows = owner.Rows;
            
            if (Children == null || Rows == 0)
                return base.MeasureOverride(arrangeBounds);

            // The sizing reads owner.Width, so past the Rows check this expects an
            // ExtendedCarrierControl ancestor.
            double interval = 1;
            // Integer division happens before the conversion: 100 children in 8 rows give 12
            // columns, and the last 4 children get no cell.
            double columns = Children.Count / Rows;
            double mydouble = 0.0;
            double myheight = 0.0;
            // The larger of Rows and columns divides the owner's width, less 1 and a 24 margin, to
            // give a square cell. For example, width 500 with 8 rows and 12 columns: (500 - 1 -
            // 24) / 12 - 1 is about 38.58.
            if (Rows > columns)
            {
                myheight = (owner.Width - interval - 24) / Rows - interval;
                mydouble = myheight;
            }
            else
            {
                mydouble = (owner.Width - interval - 24) / columns - interval;
                myheight = mydouble;
            }
            // Caps the cell at a quarter of the owner's width, so a few items do not grow into
            // very large cells.
            if (mydouble > owner.Width / 4)
            {
                mydouble = owner.Width / 4;
                myheight = owner.Width / 4;
            }
            // The total is the cells plus one-unit gaps: (38.58 + 1) * 12 + 1 is about 476 wide.
            // It is then clamped to the available height, to the owner width and to a minimum of
            // 1.
            double autosizewidth = (mydouble + interval) * columns + interval;
            double autosizeheight = (myheight + interval) * Rows + interval;
            if (autosizeheight > arrangeBounds.Height)
                autosizeheight = arrangeBounds.Height;
            if (autosizewidth > owner.Width)
                autosizewidth = owner.Width;
            autosizewidth = (autosizewidth < 1) ? 1 : autosizewidth;
            autosizeheight = (autosizeheight < 1) ? 1 : autosizeheight;
            return new Size(autosizewidth, autosizeheight);
        }
        
        protected override Size ArrangeOverride(Size arrangeBounds)
        {
            ExtendedCarrierControl owner = VisualTreeHelperEx.FindVisualParent(this, typeof(ExtendedCarrierControl)) as ExtendedCarrierControl;
            if (Rows == 0 && owner != null)
                Rows = owner.Rows;

            if (Children == null || Rows == 0)
                return base.ArrangeOverride(arrangeBounds);

            double interval = 1;
            // Repeats MeasureOverride's computation, so the arranged cells match the measured
            // size.
            double columns = (Children.Count / Rows);
            double mydouble = 0.0;
            double myheight = 0.0;
            if (Rows > columns)
            {
                myheight = (owner.Width - interval -24)/ Rows - interval;
                mydouble = myheight;
            }
            else
            { 
                mydouble = (owner.Width - interval -24)/ columns - interval;
                myheight = mydouble;
            }
            if (mydouble > owner.Width / 4)
            {
                mydouble = owner.Width / 4;
                myheight = owner.Width / 4;
            }
            double x = interval;  
            double y = interval;           
            int idx =0;
            Rect rect = new Rect();

            // Children are taken in index order row by row, so child idx lands in row idx /
            // columns and column idx % columns.
            for (int iy = 0; iy < Rows; iy++)
            {
                x = interval;
                
                for (int ix = 0; ix < columns; ix++)
                {
                    UIElement child = Children[idx++];
                        // Each rect is half a unit larger than the cell, while x advances by cell
                        // plus 1 at an interval of 1, which leaves a half-unit gap between
                        // neighbouring cells.
                        rect.Width = mydouble + 0.5;
                        rect.Height = myheight + 0.5;
                        rect.X = x;
                        // When the cell has no positive size, the child is not arranged, but x
                        // still advances.
                        if (mydouble > 0 && myheight > 0)
                        {
                            rect.Y = y;
                            child.Arrange(rect);
                            if (child is ListBoxItem && (child as ListBoxItem).ToolTip == null)//panel measure and arrange occur more than once.every time the child will
                            {                                                                 //be creatd once.if the child is created agagin and again,the ToolTip will be changed by mistake.
                                string tooltip;
                                // Tooltips use the row letter plus the column, so row 2, column 3
                                // gives B3. Above 16 rows both parts are numbers, so row 18,
                                // column 3 gives 18;3.
                                if (Rows > 16)
                                    tooltip = (iy + 1).ToString() + ";" + (ix + 1).ToString();
                                else
                                    tooltip = rowNameArr[iy] + (ix + 1).ToString();
                                (child as ListBoxItem).ToolTip = tooltip;
                                (child as ListBoxItem).Selected += new RoutedEventHandler(ZisCarrierItemsPanel_Selected);
                                (child as ListBoxItem).Unselected += new RoutedEventHandler(ZisCarrierItemsPanel_Unselected);
                            }
                        }
                    x += (mydouble + 0.5 * interval) + 0.5;
                    
                }
                y += (myheight + 0.5 * interval) + 0.5;                
            }
            return arrangeBounds;
        }

        /// <summary>
        /// Selecting and unselecting both run the owner's SelectionFinished command with a null
        /// parameter, unless lockExecute is set or no owner is found.
        /// </summary>
        void ZisCarrierItemsPanel_Unselected(object sender, RoutedEventArgs e)
        {
            if (lockExecute)
                return;
            ExtendedCarrierControl excdsCarrierControl = VisualTreeHelperEx.FindVisualParent(this, typeof(ExtendedCarrierControl)) as ExtendedCarrierControl;
            if (excdsCarrierControl == null)
                return;
            if (excdsCarrierControl.SelectionFinished != null)
                excdsCarrierControl.SelectionFinished.Execute(null);
        }

        void ZisCarrierItemsPanel_Selected(object sender, RoutedEventArgs e)
        {
            if (lockExecute)
                return;
            ExtendedCarrierControl excdsCarrierControl = VisualTreeHelperEx.FindVisualParent(this, typeof(ExtendedCarrierControl)) as ExtendedCarrierControl;
            if (excdsCarrierControl == null)
                return;
            if (excdsCarrierControl.SelectionFinished != null)
                excdsCarrierControl.SelectionFinished.Execute(null);
        }
    }
}
