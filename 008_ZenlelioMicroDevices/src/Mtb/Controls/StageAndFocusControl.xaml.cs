/*
 * Code-behind for the stage and focus control; its only work is loading the XAML markup in the
 * constructor, which holds layout and bindings.
 */
namespace Zenlelio.Micro.Devices.Mtb.Controls
{
    /// <summary>
    /// Represents a control for a z-stage and a MVorOBJ changer.
    /// </summary>
    public partial class StageAndFocusControl
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="StageAndFocusControl"/> class.
        /// </summary>
        public StageAndFocusControl()
        {
            InitializeComponent();
        }
    }
}
