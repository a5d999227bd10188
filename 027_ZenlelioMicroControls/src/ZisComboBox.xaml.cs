using System.Windows;
using System.Windows.Controls;

namespace Zenlelio.Micro.Controls
{
    /// <summary>
    /// Interaction logic for ZisComboBox.xaml
    /// </summary>
    public partial class ZisComboBox : ComboBox
    {
        /// <summary>
        /// Initializes a new instance of the ZisComboBox class
        /// </summary>
        public ZisComboBox() 
        {
            // Appearance comes entirely from the XAML.
            InitializeComponent();
        }
    }
}
