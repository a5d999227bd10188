/*
 * Builds the focus-move step from its markup and registers the instance with
 * ObjectObserver.Instance. It adds no behaviour of its own.
 */
using System.Windows;
using Zenlelio.Micro.Devices.Mtb.Controls;
using Zenlelio.Micro.Diagnostics;

namespace Zenlelio.Micro.Acquisition.Controls
{
    /// <summary>
    /// Interaction logic for wizardfocusmovecontrol.xaml
    /// </summary>
    public partial class ScanProfileWizardFocusMoveControl
    {
        public ScanProfileWizardFocusMoveControl()
            : base()
        {
            InitializeComponent();
            ObjectObserver.Instance.Register(this);
        }
    }
}
