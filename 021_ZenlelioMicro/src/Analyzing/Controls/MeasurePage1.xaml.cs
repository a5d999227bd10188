/*
 * A wizard page that serves as its own data context, so XAML bindings resolve to its Image, Text
 * and KernelSize properties. As plain auto-properties, these raise no change notifications.
 */
using System.Windows;
using System.Windows.Controls;

using Zenlelio.Micro.CoreControls;
using CyriTix;

namespace Zenlelio.Micro.Analyzing.Controls
{
    /// <summary>
    /// Interaction logic for MeasurePage1.xaml
    /// </summary>
    public partial class MeasurePage1 : ExtendedUserControl
    {
        public MeasurePage1()
            : base()
        {
            // DataContext, Text and KernelSize are all set before InitializeComponent, so bindings
            // see them when the XAML loads.
            this.DataContext = this;
            this.Text = "MeasurePage1";
            this.KernelSize = 17;
            InitializeComponent();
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
