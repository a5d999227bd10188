/*
 * Code-behind for the providers editor. Like the other Exeml controls, it gives the base class its
 * editor element and leaves edit mode through the base overload, passing providersGrid.
 */
using System.Windows;
using Zenlelio.Micro.CoreControls;

namespace Zenlelio.Micro.Controls
{
    /// <summary>
    /// Provides UI for the <see cref="ExemlProviders"/> collection.
    /// </summary>
    public partial class ExemlProvidersControl : ExemlControl
    {
        /// <summary>
        /// Initializes a new instance of <see cref="ExemlProvidersControl"/>.
        /// </summary>
        public ExemlProvidersControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Returns the editor that will receive the focus when the control enters edit mode.
        /// </summary>
        protected override FrameworkElement Editor
        {
            get { return editor; }
        }

        /// <summary>
        /// Leaves the edit mode.
        /// </summary>
        protected override void LeaveEditMode()
        {
            // The base overload receives the grid and does the work.
            LeaveEditMode(providersGrid);
        }
    }
}
