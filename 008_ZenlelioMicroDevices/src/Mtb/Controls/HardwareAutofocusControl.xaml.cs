/*
 * Code-behind for the hardware autofocus control; its constructor only loads the layout defined in
 * the XAML markup.
 */
using System.Windows.Controls;

namespace Zenlelio.Micro.Devices.Mtb.Controls
{
    /// <summary>
    /// Represents an UserControl for the <see cref="HardwareAutofocus"/>
    /// </summary>
    public partial class HardwareAutofocusControl
    {
        public HardwareAutofocusControl()
        {
            InitializeComponent();
        }
    }
}
