using System.Windows;
using System.Windows.Controls;

namespace Zenlelio.Micro.Controls
{
    /// <summary>
    /// Interaction logic for ObbevikCheckBox.xaml
    /// </summary>
    public partial class ObbevikCheckBox : CheckBox
    {
        /// <summary>
        /// Loads the paired XAML; no behaviour is added to the base CheckBox.
        /// </summary>
        public ObbevikCheckBox()
        {
            InitializeComponent();
        }
    }
}
