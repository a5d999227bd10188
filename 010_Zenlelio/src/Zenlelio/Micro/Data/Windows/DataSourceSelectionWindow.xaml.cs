/*
 * Shows a DataSourceSelectionControl in a window; the constructor only loads the XAML.
 */
namespace Zenlelio.Micro.Data.Windows
{
    public partial class DataSourceSelectionWindow : System.Windows.Window
    {
        public DataSourceSelectionWindow()
        {
            this.InitializeComponent();
        }
    }
}
