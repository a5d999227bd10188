/*
 * Wraps one experiment block for binding and keeps the UI informed when the block is replaced or
 * changes. Assigning a new block stops listening to the old one, calls the virtual changing and
 * changed hooks around the swap, starts listening to the new one and then raises notifications.
 * Change events from the observed block pass through the base class into
 * OnObservedObjectPropertyChanged. There they are filtered to the current block and forwarded as
 * routed property changes, keeping any original source and user state. Subclasses hook into the
 * swap by overriding the two virtual methods.
 */
namespace Zenlelio.Micro.Acquisition.ViewModels
{
    using System.ComponentModel;
    using System.Linq;

    using Zenlelio.Micro.Acquisition;
    using Zenlelio.Micro.Acquisition.Wizards;

    /// <summary>
    /// Derived view models add block-specific properties. Their notifications arrive through the
    /// all-properties raise after a swap and through the routed forwarding of block changes.
    /// </summary>
    public class ExperimentBlockViewModel : ExtendedViewModelBase
    {
        #region Properties

        /// <summary>
        /// Gets/Sets the current ExperimentBlockBase object.
        /// </summary>
        private ExperimentBlockBase experimentBlockBase;

        /// <summary>
        /// Gets/Sets the current ExperimentBlockBase object.
        /// </summary>
        public ExperimentBlockBase ExperimentBlock
        {
            get
            {
                return this.experimentBlockBase;
            }

            set
            {
                // The reference comparison makes setting the same instance again a no-op, so there
                // are no duplicate subscriptions or notifications. Even an equal but distinct
                // block counts as a change.
                if (!object.ReferenceEquals(this.experimentBlockBase, value))
                {
                    // The old block is detached before anything else, so no change event from it
                    // reaches this view model during or after the swap.
                    base.StopListening(this.experimentBlockBase);

                    // OnExperimentBlockChanging runs while the field still holds the old block.
                    // Overrides can therefore unhook from it here.
                    this.OnExperimentBlockChanging();

                    // Null is accepted. The computed properties below then fall back to -1 and
                    // false.
                    this.experimentBlockBase = value;

                    base.StartListening(this.experimentBlockBase);

                    // OnExperimentBlockChanged runs after listening has started and sees the new
                    // block. The base version raises change notifications for all properties.
                    this.OnExperimentBlockChanged();

                    // The ExperimentBlock notification itself comes last, after the hooks, so
                    // bindings on it see a view model that is already fully switched over.
                    this.OnPropertyChanged("ExperimentBlock");
                }
            }
        }

        /// <summary>
        /// Gets the id of the current experiment block object.
        /// </summary>
        public int BlockId
        {
            get
            {
                if (this.ExperimentBlock == null)
                {
                    // Without a block the id reads as -1 for example, so callers can tell "no
                    // block" apart from a real id without a null check.
                    return -1;
                }

                return this.ExperimentBlock.BlockId;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="ExperimentBlockViewModel"/> is activated for execution.
        /// </summary>
        public bool IsActivated
        {
            get
            {
                if (this.ExperimentBlock == null)
                {
                    // Without a block this reads false, so a binding to it shows not activated.
                    return false;
                }

                return this.ExperimentBlock.IsActivated;
            }

            set
            {
                // Setting the value while no block is assigned is silently dropped, and this
                // setter raises no change event of its own.
                if (this.ExperimentBlock != null)
                {
                    this.ExperimentBlock.IsActivated = value;
                }
            }
        }


        /// <summary>
        /// Called when [preview experiment block changing]. The development should unregister from 
        /// the changed event(s).
        /// </summary>
        public virtual void OnExperimentBlockChanging()
        {
        }

        /// <summary>
        /// Called when [preview experiment block changed]. The development should register to 
        /// the changed event(s).
        /// </summary>
        public virtual void OnExperimentBlockChanged()
        {
            // An override that does not call the base loses the all-properties notification after
            // a block swap, and bindings then keep showing values from the old block.
            RaisePropertyChangedEvent();
        }

        /// <summary>
        /// Handles the PropertyChanged event of the ExperimentBlock control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.ComponentModel.PropertyChangedEventArgs"/> instance containing the event data.</param>
        public virtual void ExperimentBlock_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Routed arguments keep the source and user state of the original change. Plain
            // arguments fall back to the sender as source with no user state.
            var combinedPropertyChanged = e as RoutedPropertyChangedEventArgs;
            if (combinedPropertyChanged != null)
            {
                this.OnRoutedPropertyChanged(combinedPropertyChanged.PropertyName, combinedPropertyChanged.OriginalSource, combinedPropertyChanged.UserState);
            }
            else
            {
                // The sender here is the current block, because OnObservedObjectPropertyChanged
                // forwards only events whose sender equals it.
                this.OnRoutedPropertyChanged(e.PropertyName, sender, null);
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Raises the property changed event for all observed properties.
        /// </summary>
        public void RaisePropertyChangedEvent()
        {
            // With no block nothing is raised, because every block-derived value would only be a
            // fallback.
            if (this.ExperimentBlock == null)
            {
                return;
            }

            RaiseAllPropertiesChanged();
        }

        #endregion

        #region Event Handling

        /// <summary>
        ///  Called when an observed objects property changed. 
        /// </summary>
        /// <param name="sender">Source of the event</param>
        /// <param name="e">Event data</param>
        protected override void OnObservedObjectPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Equals is called on the sender, so the sender must not be null. Events from any
            // other observed object, for example one still attached during a swap, are dropped
            // here.
            if (sender.Equals(this.ExperimentBlock))
            {
                ExperimentBlock_PropertyChanged(sender, e);
            }
        }

        #endregion Event Handling
    } // ExperimentBlockViewModel

} // Zenlelio.Micro.Acquisition.ViewModels
