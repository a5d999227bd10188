/*
 * Code-behind for the export options panel; its constructor only loads the layout and bindings
 * defined in its XAML.
 */
using System.Windows.Controls;

namespace Zenlelio.Micro.Processing.Controls
{
    /// <summary>
    /// Interaction logic for ImagePhysiologyExportOptionsControl.xaml
    /// </summary>
    public partial class ImagePhysiologyExportOptionsControl 
    {
        public ImagePhysiologyExportOptionsControl()
        {
            this.InitializeComponent();
        }
    }
}
