/*
 * Test page bound to itself that offers an image, a caption and a kernel size starting at 17.
 */
using System.Windows;
using System.Windows.Controls;
using Zenlelio.Micro.CoreControls;
using CyriTix;

namespace Zenlelio.Micro.Analyzing.Controls
{
    public partial class MeasurePage3 : Zenlelio.Micro.CoreControls.ExtendedUserControl
    {
        public MeasurePage3()
        {
            base.DataContext = this;
            Text = "MeasurePage3";
            // Set before InitializeComponent so bindings read 17 when the markup loads.
            KernelSize = 17;

            this.InitializeComponent();
        }

        public ImageDocument Image
        {
            get;
            set;
        }
        public string Text
        {
            get;
            set;
        }
        public int KernelSize
        {
            get;
            set;
        }
    }
}
