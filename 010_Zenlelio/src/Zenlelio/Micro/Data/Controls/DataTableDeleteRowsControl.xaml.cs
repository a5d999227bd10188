/*
 * Code-behind for the delete-rows dialog, which offers either a start/end row range or a typed
 * list of rows. Whenever a DataTableDeleteRowsViewModel becomes the data context, it bounds both
 * spin boxes to 1 through the table's row count. It also pulls the view model's StartRow and
 * EndRow down when they exceed that count, so the range shown ends inside the table.
 */
namespace Zenlelio.Micro.Data.Controls
{
    #region LocalImports
    using System.Windows;

    using Zenlelio.Micro.CoreControls;
    using Zenlelio.Micro.Data.Views;

    #endregion LocalImports

    public partial class DataTableDeleteRowsControl
    {
        #region Constructors and Destructors

        public DataTableDeleteRowsControl()
        {
            this.InitializeComponent();
        }

        #endregion Constructors and Destructors

        private void DeleteRowsControl_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (this.DataContext != null)
            {
                // This is an exact type match, so a subclass of the view model is ignored.
                if (this.DataContext.GetType() == typeof(DataTableDeleteRowsViewModel))
                {
                    var rowCount = (this.DataContext as DataTableDeleteRowsViewModel).TableConfigView.Rows.Count;
                    var dataContext = this.DataContext as DataTableDeleteRowsViewModel;
                    if (rowCount > 0)
                    {
                        this.startRowTextBox.Minimum = 1;
                        this.startRowTextBox.Maximum = rowCount;
                        // Example: with 10 rows and StartRow 15, StartRow becomes 10. EndRow is
                        // clamped the same way below.
                        if (rowCount < dataContext.StartRow)
                        {
                            dataContext.StartRow = rowCount;
                        }
                        this.endRowTextBox.Minimum = 1;
                        this.endRowTextBox.Maximum = rowCount;
                        if (rowCount < dataContext.EndRow)
                        {
                            dataContext.EndRow = rowCount;
                        }
                    }
                    else
                    {
                        // With an empty table both boxes are pinned to 0, so no row number can be
                        // picked.
                        this.startRowTextBox.Minimum = 0;
                        this.startRowTextBox.Maximum = 0;
                        this.endRowTextBox.Minimum = 0;
                        this.endRowTextBox.Maximum = 0;
                    }
                }
            }
        }
    }
}
