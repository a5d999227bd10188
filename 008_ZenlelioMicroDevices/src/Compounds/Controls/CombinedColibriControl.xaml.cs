/*
 * Code-behind that only builds the control's content, defined in XAML, when the control is
 * constructed.
 */
using Zenlelio.Micro.CoreControls;

namespace Zenlelio.Micro.Devices.Compounds.Controls
{
    /// <summary>
    /// Interaction logic for CombinedColibriControl.xaml
    /// </summary>
    public partial class CombinedColibriControl : ExtendedUserControl
    {
        public CombinedColibriControl()
        {
            InitializeComponent();
        }

    }
}
