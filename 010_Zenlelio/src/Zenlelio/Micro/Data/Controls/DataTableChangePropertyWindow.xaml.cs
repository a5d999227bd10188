/*
 * Window that hosts another control as its content. Once loaded, it raises its own minimum size to
 * match that content's minimum, so the dialog cannot be shrunk below what the hosted control
 * needs.
 */
namespace Zenlelio.Micro.Data.Controls
{
    #region LocalImports

    using System.Windows;
    using System.Windows.Controls;

    using Zenlelio.Micro.Reflection;

    #endregion LocalImports

    [WindowAttribute("TableChangePropertyWindow", true)]
    public partial class DataTableChangePropertyWindow
    {
        #region Constructors and Destructors

        public DataTableChangePropertyWindow()
        {
            this.InitializeComponent();
        }
        #endregion Constructors and Destructors

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            var contentControl = this.Content as ContentControl;
            if (contentControl != null)
            {
                // Height gets 55 units beyond the content's minimum, and width is copied as is. If
                // the content is not a ContentControl, the window's defaults stay untouched.
                this.MinHeight = contentControl.MinHeight + 55;
                this.MinWidth = contentControl.MinWidth;
            }
        }
    }
}
