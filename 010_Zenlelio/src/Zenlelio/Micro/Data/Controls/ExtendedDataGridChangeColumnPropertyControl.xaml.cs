/*
 * Lets the user type a new name for Column. OK passes Column and the text box content to the data
 * context's ChangeColumnName, and Cancel closes the hosting window. Column is a dependency
 * property, so the host can set it or bind it.
 */
using System.Windows;
using System.Windows.Controls;
using Zenlelio.Micro.CoreControls;
using Zenlelio.Micro.Data.Controls._dataTable.ExtendedDataGrid;

namespace Zenlelio.Micro.Data.Controls
{
    /// <summary>
    /// Interaction logic for ExtendedDataGridChangeColumnNameControl.xaml
    /// </summary>
    public partial class ExtendedDataGridChangeColumnNameControl : ExtendedUserControl
    {
        public static readonly DependencyProperty ColumnProperty = DependencyProperty.Register("Column", typeof(DataGridColumn), typeof(ExtendedDataGridChangeColumnNameControl),
        new UIPropertyMetadata(null));


        public ExtendedDataGridChangeColumnNameControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The column whose name will be changed
        /// </summary>
        public DataGridColumn Column
        {
            get { return (DataGridColumn)GetValue(ColumnProperty); }
            set { SetValue(ColumnProperty, value); }
        }
        
        /// <summary>
        /// Used to change the name of the column
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ChangeColumnName(object sender, RoutedEventArgs e)
        {
            // The data context must be an ExtendedDataGridControl, because the cast result is used
            // without a null check.
            var viewModel = (this.DataContext as ExtendedDataGridControl);

            viewModel.ChangeColumnName(this.Column, newName.Text);
        }

        /// <summary>
        /// Used to close the current window
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CloseWindow(object sender, RoutedEventArgs e)
        {
            // The types are compared exactly, so the window closes only when the control's direct
            // parent is a DataTableChangePropertyWindow itself, not a subclass or a deeper
            // ancestor. Otherwise Cancel does nothing.
            if (this.Parent.GetType() == typeof(DataTableChangePropertyWindow))
                ((this.Parent as DataTableChangePropertyWindow)).Close();
        }
    }
}
