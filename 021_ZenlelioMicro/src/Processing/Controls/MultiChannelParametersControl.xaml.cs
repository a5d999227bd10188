/*
 * Hosts the multi-channel parameter layout, bound to an optional MultiChannelParametersViewModel,
 * and gives UI automation a custom peer.
 */
using System.Windows.Automation.Peers;
using Zenlelio.Micro.CoreControls;
using Zenlelio.Micro.Utilities.UIAutomation;
using Zenlelio.Micro.Processing.ViewModels;
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.Processing.Controls
{
    /// <summary>
    /// Interaction logic for MultiChannelParametersControl.xaml
    /// </summary>
    public partial class MultiChannelParametersControl : ExtendedUserControl
    {
        #region Construction and destruction

        public MultiChannelParametersControl()
        {
            // Initialize the control
            InitializeComponent();
        }

        /// <summary>
        /// Null is allowed and leaves the data context empty.
        /// </summary>
        public MultiChannelParametersControl([CanBeNull] MultiChannelParametersViewModel viewModel)
            : this()
        {
            // set corresponding viewmodel
            DataContext = viewModel;
        }

        #endregion

        #region Protected Methods

        /// <summary>
        /// Automation clients see the localized class name "func. properties" instead of the
        /// default name derived from the control type.
        /// </summary>
        protected override AutomationPeer OnCreateAutomationPeer()
        {
            return new CustomAutomationPeer(this) { LocalizedClassName = "func. properties" };
        }

        #endregion
    }


}
