/*
 * Constructor half of the partial grid: InitializeComponent loads the empty Canvas markup, then
 * the shared cell editor gets layout rounding so its position and size snap to whole pixels.
 */
namespace Zenlelio.Micro.Data.Controls
{
    #region using

    using System.Windows;
    using System.Windows.Controls;
    using Zenlelio.Micro.Data.Views;
    #endregion

    /// <summary>
    /// Represents a grid, which is able to display a data table
    /// </summary>
    public partial class DataGrid : Canvas
    {

        #region Constructor
        /// <summary>
        /// Initializes a new instance of the DataGrid class
        /// </summary>
        public DataGrid()
        {
            this.InitializeComponent();

            this.textBoxtForEdit.UseLayoutRounding = true;
        }
        #endregion Constructor
    }
}
