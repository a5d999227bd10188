/*
 * Code-behind for a step whose XAML shows the labels Description, OpticName, Zpos and Delta; the
 * constructor loads them, then registers with ObjectObserver.
 */
using System.Windows;
using Zenlelio.Micro.CoreControls;
using Zenlelio.Micro.Diagnostics;

namespace Zenlelio.Micro.Acquisition.Controls
{
    /// <summary>
    /// Interaction logic for SlideScannerParfocalStepControl.xaml
    /// </summary>
    public partial class SlideScannerParfocalStepControl : ExtendedUserControl
    {

        public SlideScannerParfocalStepControl()
        {
            InitializeComponent();
            ObjectObserver.Instance.Register(this);
        }



    }
}
