using System.Windows;
using System.Windows.Controls;

namespace Zenlelio.Micro.Controls
{
    /// <summary>
    /// Interaction logic for ObbevikListView.xaml
    /// </summary>
    public partial class ObbevikListView : ListView
    {
        /// <summary>
        /// Loads the paired XAML; no behaviour is added to the base ListView.
        /// </summary>
        public ObbevikListView()
        {
            InitializeComponent();
        }
    }
}
