/*
 * Turns binding source updates inside the layout into a direct routed event, so listeners on this
 * control learn that a value was written back.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;


namespace Zenlelio.Micro.Processing.Controls
{
    /// <summary>
    /// Interaction logic for StitchingDimensionsControl.xaml
    /// </summary>

    public partial class StitchingDimensionsControl : UserControl
    {
        static readonly public RoutedEvent CurrentChangedEvent = EventManager.RegisterRoutedEvent("CurrentChanged", RoutingStrategy.Direct, typeof(RoutedEventHandler), typeof(StitchingDimensionsControl));

        public StitchingDimensionsControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// WPF raises SourceUpdated only for bindings with NotifyOnSourceUpdated set, after the
        /// value has been written to the source.
        /// </summary>
        void Current_SourceUpdated(object sender, System.Windows.Data.DataTransferEventArgs e)
        {
            this.RaiseEvent(new RoutedEventArgs(StitchingDimensionsControl.CurrentChangedEvent, this));

        }
    }
}
