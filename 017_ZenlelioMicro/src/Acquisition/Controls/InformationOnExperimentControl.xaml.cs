/*
 * Hosts the XAML view that shows information about the experiment; the constructor only loads that
 * markup, so the content shown is defined by the markup and its bindings.
 */
namespace Zenlelio.Micro.Acquisition.Controls
{
    using Zenlelio.Micro.Controls;
    using Zenlelio.Micro.CoreControls;
    /// <summary>
    /// Interaction logic for InformationOnExperimentControl.xaml.
    /// </summary>
    public partial class InformationOnExperimentControl : ExtendedUserControl
    {
        #region Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="InformationOnExperimentControl"/> class.
        /// </summary>
        public InformationOnExperimentControl()
        {
            this.InitializeComponent();
        }
        #endregion
    }
}
