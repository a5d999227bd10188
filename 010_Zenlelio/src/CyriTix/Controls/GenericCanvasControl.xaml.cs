/*
 * A user control whose constructor only loads its XAML markup, and that markup declares no content
 * of its own.
 */
using System.Windows.Controls;

namespace CyriTix.Controls
{
    /// <summary>
    /// Interaction logic for GenericCanvasControl.xaml
    /// </summary>
    public partial class GenericCanvasControl : UserControl
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="GenericCanvasControl"/> class.
        /// </summary>
        public GenericCanvasControl()
        {
            InitializeComponent();
        }
    }
}
