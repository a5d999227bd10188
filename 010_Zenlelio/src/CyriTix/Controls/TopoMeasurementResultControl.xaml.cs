/*
 * Exposes the currently selected profile, distance and volume measurement tools as dependency
 * properties, so the result labels and list can bind to them. Each defaults to null and has no
 * change callback, so the control reacts to a new tool only through bindings.
 */
using System.Windows;
using System.Windows.Controls;

namespace CyriTix.Controls
{
    /// <summary>
    /// Interaction logic for TopoMeasurementResultControl.xaml
    /// </summary>
    public partial class TopoMeasurementResultControl : UserControl
    {
        /// <summary>
        /// Registered under the wrapper property names via nameof, which bindings and XAML setters
        /// must match exactly; renaming a wrapper property also renames the registered property.
        /// </summary>
        public static readonly DependencyProperty SelectedProfileMeasurementToolProperty = DependencyProperty.Register(nameof(SelectedProfileMeasurementTool), typeof(ProfileMeasurementTool), typeof(TopoMeasurementResultControl), new PropertyMetadata(null));
        public static readonly DependencyProperty SelectedDistanceMeasurementToolProperty = DependencyProperty.Register(nameof(SelectedDistanceMeasurementTool), typeof(DistanceMeasurementTool), typeof(TopoMeasurementResultControl), new PropertyMetadata(null));
        public static readonly DependencyProperty SelectedVolumeMeasurementToolProperty = DependencyProperty.Register(nameof(SelectedVolumeMeasurementTool), typeof(VolumeMeasurementTool), typeof(TopoMeasurementResultControl), new PropertyMetadata(null));

        public TopoMeasurementResultControl()
        {
            InitializeComponent();
        }
        
        /// <summary>
        /// The wrappers only call GetValue and SetValue, because bindings and styles set the value
        /// without going through them.
        /// </summary>
        public ProfileMeasurementTool SelectedProfileMeasurementTool
        {
            get { return (ProfileMeasurementTool)GetValue(SelectedProfileMeasurementToolProperty); }
            set { SetValue(SelectedProfileMeasurementToolProperty, value); }
        }

        public DistanceMeasurementTool SelectedDistanceMeasurementTool
        {
            get { return (DistanceMeasurementTool)GetValue(SelectedDistanceMeasurementToolProperty); }
            set { SetValue(SelectedDistanceMeasurementToolProperty, value); }
        }

        public VolumeMeasurementTool SelectedVolumeMeasurementTool
        {
            get { return (VolumeMeasurementTool)GetValue(SelectedVolumeMeasurementToolProperty); }
            set { SetValue(SelectedVolumeMeasurementToolProperty, value); }
        }
    }
}
