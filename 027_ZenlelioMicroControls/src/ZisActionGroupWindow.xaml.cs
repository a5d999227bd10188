/*
 * Code-behind that only loads the control's XAML-defined content.
 */
namespace Zenlelio.Micro.Controls {
    using System.Windows.Controls;

    public partial class ZisActionGroupWindow : ContentControl {
        public ZisActionGroupWindow() {
            this.InitializeComponent();
        }
    }
}
