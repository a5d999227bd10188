/*
 * Code-behind for a user control that holds a single name text box. It only loads the XAML layout
 * and adds no behaviour of its own.
 */
namespace Zenlelio.Micro.Data.Controls
{
    #region LocalImports

    using System.Windows;
    using System.Windows.Controls;

    using Zenlelio.Micro.CoreControls;
    using Zenlelio.Micro.Data;
    using Zenlelio.Micro.Data.Views;

    #endregion LocalImports

    public partial class ChangeColumnsNameControl
    {
        #region Constructors and Destructors

        public ChangeColumnsNameControl()
        {
            this.InitializeComponent();
        }

        #endregion Constructors and Destructors
    }
}
