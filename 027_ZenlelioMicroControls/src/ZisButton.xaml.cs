using System.Windows;
using System.Windows.Controls;

namespace Zenlelio.Micro.Controls
{
    /// <summary>
    /// Interaction logic for ZisButton.xaml
    /// </summary>
    public partial class ZisButton : Button
    {

        /// <summary>
        /// Empty static constructor; the control relies on the style from its XAML.
        /// </summary>
        static ZisButton()
        {
        }


        /// <summary>
        /// Initializes a new instance of the ZisButton class
        /// </summary>
        public ZisButton() 
        {
            InitializeComponent();
        }
    }
}
