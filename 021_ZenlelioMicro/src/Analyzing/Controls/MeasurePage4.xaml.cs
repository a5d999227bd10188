/*
 * Test page bound to itself that offers an image and a caption.
 */
using System.Windows;
using System.Windows.Controls;
using Zenlelio.Micro.CoreControls;
using CyriTix;

namespace Zenlelio.Micro.Analyzing.Controls
{
    public partial class MeasurePage4 : Zenlelio.Micro.CoreControls.ExtendedUserControl
    {
        public MeasurePage4()
        {
            // Set before the markup loads so bindings resolve against this page and Text reads
            // "MeasurePage4".
            base.DataContext = this;
            Text = "MeasurePage4";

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
    }
}
