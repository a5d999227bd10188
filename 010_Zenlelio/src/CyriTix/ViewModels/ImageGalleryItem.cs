/*
 * Holds a gallery item's column and row, and decides whether two items are out of reading order.
 * Rows are compared first, and columns only within the same row. The position is plain mutable
 * state that callers set directly.
 */
using System.Windows;
using CyriTix.View;
using Zenlelio.Micro.Properties;

namespace CyriTix.ViewModels
{
    /// <summary>
    /// Interaction between the UI and the image gallery
    /// </summary>
    public class ImageGalleryItem
    {
        private int column;
        private int row;


        /// <summary>
        /// Initializes a new instance of the CyriTix.ViewModels.ImageGalleryItem class.
        /// </summary>
        /// <param name="column">Column in the image gallery</param>
        /// <param name="row">Row in the image gallery</param>
        public ImageGalleryItem(int column, int row)
        {
            this.column = column;
            this.row = row;
        }

        #region Properties

        /// <summary>
        /// Gets or sets the column.
        /// </summary>
        public int Column
        {
            get { return column; }
            set { column = value; }
        }

        /// <summary>
        /// Gets or sets the row.
        /// </summary>
        public int Row
        {
            get { return row; }
            set { row = value; }
        }

        #endregion

        #region Methodes

        /// <summary>
        /// Gets the order inverted or not.
        /// </summary>
        /// <param name="firstItem">First item.</param>
        /// <param name="secondItem">Second item.</param>
        /// <returns>True if invert</returns>
        public static bool GetIsOrderInverted(ImageGalleryItem firstItem, ImageGalleryItem secondItem)
        {
            // Returns true when the first item does not come strictly before the second in
            // row-major order. Equal positions count as inverted because the column test uses >=.
            // Example: (column 3, row 1) against (column 0, row 2) gives false because row 1 < row
            // 2. (column 2, row 1) against itself gives true. Both items are read without null
            // checks.
            bool inInverted = false;

            if (firstItem.Row == secondItem.Row)
            {
                if (firstItem.Column >= secondItem.Column)
                {
                    inInverted = true;
                }
            }
            else if (firstItem.Row > secondItem.Row)
            {
                inInverted = true;
            }

            return inInverted;
        }

        #endregion
    }
}
