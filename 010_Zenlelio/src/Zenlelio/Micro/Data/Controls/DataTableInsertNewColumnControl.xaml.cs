/*
 * Code-behind for the insert-column dialog body, which has a name text box and a colour chooser
 * button. It only loads the XAML and adds no logic of its own.
 */
namespace Zenlelio.Micro.Data.Controls
{
    #region LocalImports

    using System.Windows;
    using System.Windows.Controls;

    using Zenlelio.Micro.CoreControls;
    using Zenlelio.Micro.Data;
    using Zenlelio.Micro.Data.Views;
    using Zenlelio.Micro.Controls;

    #endregion LocalImports

    public partial class DataTableInsertNewColumnControl
    {
        #region Constructors and Destructors

        public DataTableInsertNewColumnControl()
        {
            this.InitializeComponent();
        }

        #endregion Constructors and Destructors
    }
}
