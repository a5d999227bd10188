/*
 * Extends the light path device view model with subsets of device parameters that can each be
 * switched on or off. FillSubsettableParameters empties the subset collection and is virtual so
 * overrides can refill it. CompleteFillSubsettableParameters then hooks each subset's
 * PropertyChanged and shows the panel. Activation changes flow into SetActivationState, which
 * counts active subsets, switches off device parameters outside every subset when only some
 * subsets are active, and reports IsActivated as null in that mixed state.
 * DisableSubsettableParameters detaches or refills all of this, and Dispose detaches it.
 */
using System;
using System.ComponentModel;
using System.Windows;

namespace Zenlelio.Micro.Devices.ViewModels
{
    /// <summary>
    /// ViewModel for devices that do support subsets of parameters
    /// </summary>
    public abstract class SubsettableDeviceViewModel : LightPathDeviceViewModel
    {
        /// <summary>
        /// Gets or sets the device activation state.
        /// </summary>
        /// <value>The device activation state.</value>
        public bool? IsActivated
        {
            // Returns null for the mixed state set by SetActivationState; otherwise it returns the
            // device's own activation.
            get
            {
                if (isSemiActive)
                {
                    return null;
                }

                return Device.IsActivated;
            }
            set
            {
                Device.IsActivated = value.Value;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether [disable subsettable parameters].
        /// </summary>
        /// <value><c>true</c> if [disable subsettable parameters]; otherwise, <c>false</c>.</value>
        public bool DisableSubsettableParameters
        {
            get
            {
                return disableSubsettableParameters;
            }
            set
            {
                disableSubsettableParameters = value;

                // Disabling only unhooks the handlers, and the subsets stay in the collection.
                // Enabling rebuilds them through FillSubsettableParameters, including any
                // override.
                if (disableSubsettableParameters)
                {
                    foreach (var parameters in SubsettableParameters.Values)
                    {
                        parameters.PropertyChanged -= SubsettableParameters_PropertyChanged;
                    }
                }
                else
                {
                    FillSubsettableParameters();
                }

                OnPropertyChanged(nameof(DisableSubsettableParameters));
            }
        }

        /// <summary>
        /// Called when [device changed].
        /// </summary>
        protected override void OnDeviceChanged()
        {
            base.OnDeviceChanged();
            // After base handling, a null device means there is nothing to fill.
            if (Device == null)
            {
                return;
            }

            if (!disableSubsettableParameters)
            {
                FillSubsettableParameters();
            }
        }

        /// <summary>
        /// Handles the PropertyChanged event of the Device control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.ComponentModel.PropertyChangedEventArgs"/> instance containing the event data.</param>
        protected override void Device_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.Device_PropertyChanged(sender, e);
            // Subsets are rebuilt whenever the device reports a new Configuration; the name
            // comparison is exact and case-sensitive.
            if (!disableSubsettableParameters && string.Equals(e.PropertyName, "Configuration", StringComparison.Ordinal))
            {
                FillSubsettableParameters();
            }
        }

        /// <summary>
        /// Disposes the specified disposing.
        /// </summary>
        /// <param name="disposing">if set to <c>true</c> [disposing].</param>
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);

            // Handlers are unhooked only on explicit disposal, not on a finalizer call.
            if (disposing)
            {
                foreach (var parameters in SubsettableParameters.Values)
                {
                    parameters.PropertyChanged -= SubsettableParameters_PropertyChanged;
                }
            }
        }

        /// <summary>
        /// Fills the subsettable parameters.
        /// </summary>
        protected virtual void FillSubsettableParameters()
        {
            // Let's clear.
            foreach (var parameters in SubsettableParameters.Values)
            {
                // Both this handler and all other event hooks are removed before the collection is
                // emptied, so the old subsets no longer report into this view model.
                parameters.PropertyChanged -= SubsettableParameters_PropertyChanged;
                parameters.ClearAllEventHooks();
            }

            SubsettableParameters.Clear();
            // The panel stays hidden until CompleteFillSubsettableParameters finds at least one
            // subset.
            SubsettableParametersVisibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Completes the fill subsettable parameters.
        /// </summary>
        protected void CompleteFillSubsettableParameters()
        {
            // Removing before adding keeps exactly one handler per subset even if this method runs
            // several times.
            foreach (var parameters in SubsettableParameters.Values)
            {
                parameters.PropertyChanged -= SubsettableParameters_PropertyChanged;
                foreach (var parameterCollection in parameters.ParameterCollections)
                {
                    // Each collection's routing is switched off and back on, so every collection
                    // ends with routing enabled, whatever its state was before.
                    parameterCollection.IsEventRoutingEnabled = false;
                    parameterCollection.IsEventRoutingEnabled = true;
                }

                parameters.PropertyChanged += SubsettableParameters_PropertyChanged;
            }

            SetActivationState();

            // Example: zero subsets keep the panel collapsed; one or more show it.
            if (SubsettableParameters.Count > 0)
            {
                SubsettableParametersVisibility = Visibility.Visible;
            }
            else
            {
                SubsettableParametersVisibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Handles the PropertyChanged event of the SubsettableParameters control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.ComponentModel.PropertyChangedEventArgs"/> instance containing the event data.</param>
        protected virtual void SubsettableParameters_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // While disabled, subset changes do not affect the activation state.
            if (disableSubsettableParameters)
            {
                return;
            }

            var routedArgs = e as RoutedPropertyChangedEventArgs;
            // Only IsActivated matters. A change is handled once: either it is unrouted, or its
            // original source is a ParameterCollection. Routed copies from other sources are
            // ignored, so the state is not recomputed twice.
            if (e.PropertyName == "IsActivated")
            {
                // NOTE: Raised by ParametersSubset or by our own code? Except when routing is not yet enabled, PC and PSSs are raising. Only raise once...
                if (routedArgs == null || routedArgs.OriginalSource is ParameterCollection)
                {
                    SetActivationState();
                }
            }
        }

        /// <summary>
        /// Implements the IsActivated property
        /// </summary>
        protected void SetActivationState()
        {
            if (disableSubsettableParameters)
            {
                return;
            }

            // Example: with three subsets and one of them active, the state is mixed, so every
            // device parameter not found in any subset is deactivated and IsActivated reports
            // null. With zero or three of three active, or with no subsets, IsActivated follows
            // the device.
            var activeItems = 0;
            foreach (var ps in SubsettableParameters.Values)
            {
                if (ps.IsActivated)
                {
                    activeItems++;
                }
            }

            // If there is a subset that is not active try to sync the rest
            if (activeItems > 0 && activeItems < SubsettableParameters.Values.Count)
            {
                foreach (var pc in Device.TargetParameterGroup)
                {
                    foreach (var parameter in pc)
                    {
                        if (!CheckParameterInSubsettableParameters(parameter))
                        {
                            parameter.IsActivated = false;
                        }
                    }
                }

                // isSemiActive is read only by the IsActivated getter, and the change notification
                // below makes bindings read it again.
                isSemiActive = true;
            }
            else
            {
                isSemiActive = false;
            }

            OnPropertyChanged(nameof(IsActivated));
        }

        /// <summary>
        /// Searches every collection of every subset with Equals, so the cost grows with the number
        /// of subset parameters for each device parameter checked.
        /// </summary>
        private bool CheckParameterInSubsettableParameters(Parameter parameter)
        {
            foreach (ParametersSubset ps in SubsettableParameters.Values)
            {
                foreach (var pc in ps.ParameterCollections)
                {
                    foreach (var p in pc)
                    {
                        if (p.Equals(parameter))
                        {
                            return true;
                        }
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// True while only some subsets are active; it is set only by SetActivationState.
        /// </summary>
        private bool isSemiActive;
        /// <summary>
        /// When true, the fill, event and activation paths all return early.
        /// </summary>
        private bool disableSubsettableParameters;
    }
}
