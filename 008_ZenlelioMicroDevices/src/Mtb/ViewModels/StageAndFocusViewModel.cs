/*
 * Pairs a stage model and a focus model for one combined view. Setting Stage or Focus stores the
 * model, raises its change notification, and hands it to a child view model created along with
 * this object. The child view models live as long as this object and are disposed with it. The
 * Stage and Focus models are only passed on and are never disposed here.
 */
namespace Zenlelio.Micro.Devices.Mtb.ViewModels
{
    using System;

    public class StageAndFocusViewModel : ExtendedViewModelBase, IDisposable
    {
        /// <summary>
        /// The Stage model.
        /// </summary>
        private Stage stage;

        /// <summary>
        /// The Focus model.
        /// </summary>
        private Focus focus;

        /// <summary>
        /// The ViewModel for the Stage.
        /// </summary>
        private StageViewModel stageViewModel = new StageViewModel();

        /// <summary>
        /// The ViewModel for the Focus.
        /// </summary>
        private FocusViewModel focusViewModel = new FocusViewModel();

        /// <summary>
        /// Initializes a new instance of the <see cref="StageAndFocusViewModel"/> class.
        /// </summary>
        public StageAndFocusViewModel()
        {
        }

        /// <summary>
        /// Gets or sets the Stage.
        /// </summary>
        /// <value>The Stage.</value>
        public Stage Stage
        {
            get
            {
                return this.stage;
            }

            set
            {
                // The comparison is by reference, so assigning the same instance again neither
                // notifies nor reassigns the child's device. Null is passed on like any other
                // value.
                if (this.stage != value)
                {
                    this.stage = value;
                    this.OnPropertyChanged("Stage");
                    this.stageViewModel.Device = this.stage;
                }
            }
        }

        /// <summary>
        /// Gets or sets the Focus.
        /// </summary>
        /// <value>The Focus.</value>
        public Focus Focus
        {
            get
            {
                return this.focus;
            }

            set
            {
                if (this.focus != value)
                {
                    this.focus = value;
                    this.OnPropertyChanged("Focus");
                    // Same order as for Stage: store, notify, then hand the model to the focus
                    // child view model.
                    this.focusViewModel.Device = this.focus;
                }
            }
        }

        /// <summary>
        /// Gets the StageViewModel.
        /// </summary>
        /// <value>The StageViewModel.</value>
        public StageViewModel StageViewModel
        {
            get { return this.stageViewModel; }
        }

        /// <summary>
        /// Gets the FocusViewModel.
        /// </summary>
        /// <value>The FocusViewModel.</value>
        public FocusViewModel FocusViewModel
        {
            get { return this.focusViewModel; }
        }

        #region Implementation of IDisposable

        /// <summary>
        /// Implementes IDisposable's Dispose().
        /// </summary>
        public void Dispose()
        {
            this.Dispose(true);
            // Finalization is suppressed after the children are disposed, following the standard
            // dispose pattern.
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Dispose pattern implementation.
        /// </summary>
        /// <param name="disposing"> True if disposing. </param>
        protected virtual void Dispose(bool disposing)
        {
            // Only a call with true releases the child view models; a call with false does
            // nothing.
            if (disposing)
            {
                if (this.stageViewModel != null)
                {
                    this.stageViewModel.Dispose();
                }

                if (this.focusViewModel != null)
                {
                    this.focusViewModel.Dispose();
                }
            }
        }

        #endregion
    }
}
