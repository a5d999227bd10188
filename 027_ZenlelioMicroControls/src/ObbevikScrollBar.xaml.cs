using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace Zenlelio.Micro.Controls
{
    /// <summary>
    /// ObbevikScrollBar is used to display scroll bar on images.
    /// </summary>      
    public partial class ObbevikScrollBar : ScrollBar
    {
        /// <summary>
        /// All appearance comes from the XAML and styles; there is no extra behaviour here.
        /// </summary>
        public ObbevikScrollBar()
        {
            InitializeComponent();
        }
    }
}
