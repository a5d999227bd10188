/*
 * Registers the exposure step with ObjectObserver.Instance only when TrackUIElements is set. It
 * passes the smart-focus button click to the EasyScanProfileWizard in DataContext.
 */
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using Zenlelio.Micro.Acquisition.ViewModels;
using Zenlelio.Micro.Application;
using Zenlelio.Micro.Diagnostics;

namespace Zenlelio.Micro.Acquisition.Controls
{
    /// <summary>
    /// Interaction logic for easystepexposurecontrol.xaml
    /// </summary>
    public partial class EasyScanProfileWizardStepExposureControl
    {
        public EasyScanProfileWizardStepExposureControl()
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
            // When DataContext is any other type or null, the click does nothing.
            if (wizard != null)
            {
                wizard.RunSmartFocus();
            }
        }

    }
}
