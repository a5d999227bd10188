/*
 * Extends the stock checkbox column so that each check or uncheck is committed at once and each
 * box sits where the header's TextAlignment puts it. The constructor gives the column an
 * ExtendedColumnHeader, which GenerateElement reads later. GenerateEditingElement hooks each new
 * CheckBox to two handlers that both call CommitCellEdit.
 */
using System.Windows;
using System.Windows.Controls;

namespace Zenlelio.Micro.Data.Controls._dataTable.ExtendedDataGrid
{
    /// <summary>
    /// specifies the classes that extend the functionality of the class DataGridCheckBoxColumn
    /// </summary>
    public class ExtendedCheckBoxColumn : DataGridCheckBoxColumn
    {
        /// <summary>
        /// Used to instantiate a new ExtendedCheckBoxColumn
        /// </summary>
        public ExtendedCheckBoxColumn()
        {
            // GenerateElement casts Header to ExtendedColumnHeader, so Header must stay of that
            // type. The default header aligns its content to Center.
            this.Header = new ExtendedColumnHeader();
        }

        // <summary>
        /// Used to center the text of the checkboxes
        /// </summary>
        /// <param name="cell"></param>
        /// <param name="dataItem"></param>
        /// <returns></returns>
        protected override FrameworkElement GenerateElement(DataGridCell cell, object dataItem)
        {
            FrameworkElement element = base.GenerateElement(cell, dataItem);

            // The alignment is copied once when the element is built, not bound, so later
            // TextAlignment changes reach only newly generated cells.
            element.HorizontalAlignment = (this.Header as ExtendedColumnHeader).TextAlignment;
            element.VerticalAlignment = System.Windows.VerticalAlignment.Center;

            return element;
        }

        /// <summary>
        /// generates a check box
        /// </summary>
        /// <param name="cell">DataGridCell containing the check box</param>
        /// <param name="dataItem">the cell's data item</param>
        /// <returns>the generated element</returns>
        protected override FrameworkElement GenerateEditingElement(DataGridCell cell, object dataItem)
        {
            var element = (CheckBox)base.GenerateEditingElement(cell, dataItem);
            // Each call builds a new editing CheckBox, so these handlers are attached once per
            // element. Both handlers do the same thing and simply commit the edit.
            element.Checked += CheckBox_Checked;
            element.Unchecked += CheckBox_Unchecked;

            return element;
        }


        // <summary>
        /// Used to commit the change when the checkbox is unchecked
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CheckBox_Unchecked(object sender, RoutedEventArgs e)
        {

            // Committing through the column gives the bound value the new state right away,
            // instead of when the cell leaves edit mode.
            this.CommitCellEdit((FrameworkElement)sender);

        }

        // <summary>
        /// Used to commit the change when the checkbox is checked
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CheckBox_Checked(object sender, RoutedEventArgs e)
        {

            this.CommitCellEdit((FrameworkElement)sender);

        }
    }
}
