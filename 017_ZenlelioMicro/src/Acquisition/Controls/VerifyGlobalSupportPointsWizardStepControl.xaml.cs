/*
 * Code-behind for a step whose XAML is an empty Grid; the constructor loads it and registers it
 * only under a condition.
 */
using System.Windows;
using System.Windows.Controls;
using Zenlelio.Micro.CoreControls;
using Zenlelio.Micro.Diagnostics;

namespace Zenlelio.Micro.Acquisition.Controls
{
    /// <summary>
    /// Interaction logic for VerifyGlobalSupportPointsWizardStepControl.xaml
    /// </summary>
    public partial class VerifyGlobalSupportPointsWizardStepControl : ExtendedUserControl
    {
        public VerifyGlobalSupportPointsWizardStepControl()
        {
			InitializeComponent();

            // TrackUIElements is read once, during construction, so setting it later does not
            // register controls that were already built.
            if (ObjectObserver.Instance.TrackUIElements)
            {
                ObjectObserver.Instance.Register(this);
            }

        }
    }
}
