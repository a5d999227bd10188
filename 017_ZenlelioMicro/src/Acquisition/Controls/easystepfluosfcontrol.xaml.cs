/*
 * Builds the fluorescence smart-focus step and registers it with ObjectObserver.Instance when
 * TrackUIElements is true. Clicking the smart-focus button asks the EasyScanProfileWizard in
 * DataContext to run smart focus.
 */
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using Zenlelio.Micro.Acquisition.ViewModels;
using Zenlelio.Micro.Application;
using Zenlelio.Micro.Diagnostics;
using Zenlelio.Micro.Processing.Controls;

namespace Zenlelio.Micro.Acquisition.Controls
{
    /// <summary>
    /// Interaction logic for easystepfluosfcontrol.xaml
    /// </summary>
    public partial class EasyScanProfileWizardStepFluoSFControl
    {
        public EasyScanProfileWizardStepFluoSFControl()
            : base()
        {
            InitializeComponent();
            if (ObjectObserver.Instance.TrackUIElements)
            {
                ObjectObserver.Instance.Register(this);
            }
        }

        private void OnButtonRunSmartFocus(object sender, RoutedEventArgs eventArgs)
        {
            var wizard = this.DataContext as Zenlelio.Micro.Acquisition.Wizards.EasyScanProfileWizard;
            // If DataContext is not an EasyScanProfileWizard, the click is ignored.
            if (wizard != null)
            {
                wizard.RunSmartFocus();
            }
        }
    }
}
