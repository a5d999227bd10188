/*
 * Code-behind for a user control whose markup is an empty grid; the constructor only loads that
 * markup.
 */
using System.Windows;
using System.Windows.Controls;

namespace CyriTix.Controls
{
    /// <summary>
    /// Interaction logic for DataSourceTreeViewControl.xaml
    /// </summary>
    public partial class DataSourceTreeViewControl : UserControl
    {
        public DataSourceTreeViewControl()
        {
            InitializeComponent();
        }
    }
}
