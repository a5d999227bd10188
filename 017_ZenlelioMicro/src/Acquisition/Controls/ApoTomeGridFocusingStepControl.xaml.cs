/*
 * Code-behind for the grid focusing step page of the wizard, which holds a spin-box slider. It
 * caches the ApoTomeGridFocusingStep from the DataContext. It raises that step's Dragging flag
 * while the user drags the slider thumb and clears it when the drag completes. The step learns of
 * drags only through these two handlers.
 */
using System.Windows;

using Zenlelio.Micro.CoreControls;
using System.Windows.Controls.Primitives;
using Zenlelio.Micro.Acquisition.Wizards;

namespace Zenlelio.Micro.Acquisition.Controls
{
    /// <summary>
    /// Interaction logic for ApoTomeGridFocusingStepControl.xaml
    /// </summary>
    public partial class ApoTomeGridFocusingStepControl : ExtendedUserControl
    {
        /// <summary>
        /// The view model instance.
        /// </summary>
        private ApoTomeGridFocusingStep gridFocusStep;

        /// <summary>
        /// Initializes a new instance of the ApoTomeGridFocusingStepControl class.
        /// </summary>
        public ApoTomeGridFocusingStepControl()
        {
            this.InitializeComponent();
            // Re-reading the step on each data context change keeps the handlers pointed at the
            // current step.
            DataContextChanged += OnDataContextChanged;
        }

        /// <summary>
        /// Gets called when the data context of the control changed.
        /// </summary>
        /// <param name="sender">Event sender.</param>
        /// <param name="e">Event data.</param>
        private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // A missing or differently typed data context yields null, which turns both drag
            // handlers into no-ops.
            this.gridFocusStep = this.DataContext as ApoTomeGridFocusingStep;
        }

        /// <summary>
        /// Gets called when the user stopped dragging the slider.
        /// </summary>
        /// <param name="sender">Event sender.</param>
        /// <param name="e">Event data.</param>
        private void Slider_DragCompleted(object sender, DragCompletedEventArgs e)
        {
            if (this.gridFocusStep != null)
            {
                // Reached through the Thumb.DragCompleted attached event set on the slider in the
                // markup, which bubbles up from its thumb.
                this.gridFocusStep.Dragging = false;
            }
        }

        /// <summary>
        /// Gets called when the user started dragging the slider.
        /// </summary>
        /// <param name="sender">Event sender.</param>
        /// <param name="e">Event data.</param>
        private void Slider_DragStarted(object sender, DragStartedEventArgs e)
        {
            if (this.gridFocusStep != null)
            {
                // Reached through Thumb.DragStarted; the flag remains true until the
                // drag-completed handler clears it.
                this.gridFocusStep.Dragging = true;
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
