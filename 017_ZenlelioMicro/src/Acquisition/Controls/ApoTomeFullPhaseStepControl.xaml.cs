/*
 * Code-behind for a wizard step page holding a spin-box slider. It keeps the ApoTomeFullPhaseStep
 * found in the DataContext. It sets that step's Dragging flag to true when the user starts
 * dragging the slider thumb and back to false when the drag ends. The step can then read Dragging
 * to know whether a thumb drag is in progress.
 */
using System.Windows;
using System.Windows.Controls.Primitives;

using Zenlelio.Micro.CoreControls;
using Zenlelio.Micro.Acquisition.Wizards;

namespace Zenlelio.Micro.Acquisition.Controls
{
    /// <summary>
    /// Interaction logic for ApoTomeFullPhaseStepControl.xaml
    /// </summary>
    public partial class ApoTomeFullPhaseStepControl : ExtendedUserControl
    {
        /// <summary>
        /// The view model instance.
        /// </summary>
        private ApoTomeFullPhaseStep fullPhaseStep;

        /// <summary>
        /// Initializes a new instance of the ApoTomeFullPhaseStepControl.
        /// </summary>
        public ApoTomeFullPhaseStepControl()
        {
            this.InitializeComponent();
            // The step is cached on every data context change, so the drag handlers can reach it
            // without casting each time.
            DataContextChanged += OnDataContextChanged;
        }

        /// <summary>
        /// Gets called when the data context of the control changed.
        /// </summary>
        /// <param name="sender">Event sender.</param>
        /// <param name="e">Event data.</param>
        private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Null when the data context is absent or of another type; the drag handlers then do
            // nothing.
            this.fullPhaseStep = this.DataContext as ApoTomeFullPhaseStep;
        }

        /// <summary>
        /// Gets called when the user stopped dragging the slider.
        /// </summary>
        /// <param name="sender">Event sender.</param>
        /// <param name="e">Event data.</param>
        private void Slider_DragCompleted(object sender, DragCompletedEventArgs e)
        {
            if (this.fullPhaseStep != null)
            {
                // Wired in the markup through the Thumb.DragCompleted attached event, which
                // bubbles up from the slider's thumb.
                this.fullPhaseStep.Dragging = false;
            }
        }

        /// <summary>
        /// Gets called when the user started dragging the slider.
        /// </summary>
        /// <param name="sender">Event sender.</param>
        /// <param name="e">Event data.</param>
        private void Slider_DragStarted(object sender, DragStartedEventArgs e)
        {
            if (this.fullPhaseStep != null)
            {
                // Wired through Thumb.DragStarted; the flag stays true until the matching
                // DragCompleted arrives.
                this.fullPhaseStep.Dragging = true;
            }
        }

        /// <summary>
        /// Gets called when the slider value changed.
        /// </summary>
        /// <param name="sender">Event sender.</param>
        /// <param name="e">Event data.</param>
        private void Slider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            double newValue = e.NewValue;
        }
    }
}
