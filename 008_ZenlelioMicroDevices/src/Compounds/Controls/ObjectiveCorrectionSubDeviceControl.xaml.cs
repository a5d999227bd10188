/*
 * Code-behind for a control that shows one objective correction sub-device. Its only addition is
 * the LabelContent dependency property, which wraps the registered property so that XAML bindings
 * and styles can supply the label.
 */
using System.Windows;
using System.Windows.Controls;
using Zenlelio.Micro.CoreControls;

namespace Zenlelio.Micro.Devices.Compounds.Controls
{
    /// <summary>
    /// Interaction logic for ObjectiveCorrectionSubDeviceControl.xaml
    /// </summary>
    public partial class ObjectiveCorrectionSubDeviceControl : ExtendedUserControl
    {
        /// <summary>
        /// Backing field for <see cref="LabelContent"/>.
        /// </summary>
        public static readonly DependencyProperty LabelContentProperty = DependencyProperty.Register("LabelContent", typeof(string), typeof(ObjectiveCorrectionSubDeviceControl), new UIPropertyMetadata());

        /// <summary>
        /// Inits a new instance of the <see cref="ObjectiveCorrectionSubDeviceControl"/> type.
        /// </summary>
        public ObjectiveCorrectionSubDeviceControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Gets or sets the LabelContent property.
        /// </summary>
        /// <value>The label content.</value>
        public string LabelContent
        {
            // The value comes from the dependency property system. No default is registered, so
            // the label stays null until one is set or bound.
            get { return (string)GetValue(LabelContentProperty); }
            set { SetValue(LabelContentProperty, value); }
        }
    }
}
