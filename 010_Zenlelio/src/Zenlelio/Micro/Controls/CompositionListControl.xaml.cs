/*
 * Shows the composition list by making a new CompositionListViewModel its DataContext once the
 * XAML is loaded. Unlike the assembly and module lists it has no timer, so nothing here refreshes
 * the list.
 */
using Zenlelio.Micro.CoreControls;
using Zenlelio.Micro.ViewModels;

namespace Zenlelio.Micro.Controls
{
    /// <summary>
    /// Interaction logic for CompositionListControl.xaml
    /// </summary>
    public partial class CompositionListControl
        : ExtendedUserControl
    {
        #region Construction

        /// <summary>
        /// Initializes a new instance of the CompositionListControl class.
        /// </summary>
        public CompositionListControl()
        {
            this.InitializeComponent();

            // Setup it's view model
            this.DataContext = new CompositionListViewModel();
        }

        #endregion // Construction
    }
}
