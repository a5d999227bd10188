/*
 * Code-behind for the properties editor, built on ExemlControl. The base class drives edit mode
 * through two overrides: the XAML element named editor is returned as the editing element, and
 * leaving edit mode is handed back to the base overload together with propertiesGrid.
 */
using Zenlelio.Micro.CoreControls;

namespace Zenlelio.Micro.Controls
{
    /// <summary>
    /// Provides UI for an <see cref="ExemlPropertyCollection"> collection of name-value pairs</see>.
    /// </summary>
    public partial class ExemlPropertiesControl : ExemlControl
    {
        /// <summary>
        /// Initializes a new instance of <see cref="ExemlPropertiesControl"/>.
        /// </summary>
        public ExemlPropertiesControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Returns the editor that will receive the focus when the control enters edit mode.
        /// </summary>
        protected override System.Windows.FrameworkElement Editor
        {
            get { return editor; }
        }

        /// <summary>
        /// Leaves the edit mode.
        /// </summary>
        protected override void LeaveEditMode()
        {
            // The grid is passed to the base overload, which does the work. The providers and
            // references controls pass their own grids in the same way.
            LeaveEditMode(propertiesGrid);
        }
    }
}
