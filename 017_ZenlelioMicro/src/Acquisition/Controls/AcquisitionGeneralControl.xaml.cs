/*
 * Code-behind for the general settings panel. It only loads its markup through
 * InitializeComponent; that markup holds an empty Grid and five command bindings handled by
 * RoutedCommandExecuted.
 */
namespace Zenlelio.Micro.Acquisition.Controls
{
    using Zenlelio.Micro.CoreControls;

    /// <summary>
    ///     Interaction logic for AcquisitionGeneralControl.xaml
    /// </summary>
    public partial class AcquisitionGeneralControl : ExtendedUserControl
    {
        #region Constructors and Destructors

        /// <summary>
        ///     Initializes a new instance of the <see cref="AcquisitionGeneralControl" /> class.
        /// </summary>
        public AcquisitionGeneralControl()
        {
            this.InitializeComponent();
        }

        #endregion
    }
}
