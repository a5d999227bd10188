/*
 * Decides which HardwareContext owns the hardware, keeping at most one active at a time. Contexts
 * register themselves when created and unregister when disposed. An activation succeeds at once if
 * nothing is active, if the caller is already active, or if the active context agrees through
 * CanReleaseTo. Otherwise it can be queued as a pending request. A context that is pushed aside
 * moves to the deactivated list. When the active context is released or unregistered, the newest
 * pending request wins, and if there is none, the most recently deactivated context comes back.
 * Flipping a context's Active flag is what makes it save or restore device parameters. No locking
 * is used.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace Zenlelio.Micro.Devices
{
    /// <summary>
    ///  Allocates Micro Hardware.
    /// </summary>
    public class HardwareAllocator : INotifyPropertyChanged
    {
        /// <summary>
        /// Known context ID; GetContextById compares it ordinally, so case must match exactly.
        /// </summary>
        public const string ImmediateContextId = "Immediate";
        
        public const string AcquisitionContextId = "Acquisition";

        private static readonly Lazy<HardwareAllocator> lazyInstance = new Lazy<HardwareAllocator>(() => { return new HardwareAllocator(); });

        /// <summary>
        /// Null when no context owns the hardware.
        /// </summary>
        private HardwareContext activeContext;

        /// <summary>
        /// Only contexts in this list can be found by ID; duplicates are never added.
        /// </summary>
        private List<HardwareContext> registeredContexts = new List<HardwareContext>();

        /// <summary>
        /// Refused activation requests in arrival order; the last entry is the next to be served,
        /// and asking again moves a context to the end.
        /// </summary>
        private List<HardwareContext> pendingActivationRequests = new List<HardwareContext>();

        /// <summary>
        /// Contexts that gave up the hardware to another one; the last entry is the most recently
        /// pushed aside and is reactivated first when nothing is pending.
        /// </summary>
        private List<HardwareContext> deactivatedContexts = new List<HardwareContext>();

        /// <summary>
        /// Prevents a default instance of the <see cref="HardwareAllocator"/> class from being created.
        /// </summary>
        private HardwareAllocator()
        {
        }

        /// <summary>
        /// Notifies clients that a property value has changed.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Gets the singleton instance.
        /// </summary>
        public static HardwareAllocator Instance
        {
            get { return lazyInstance.Value; }
        }

        /// <summary>
        /// Gets the active context or null.
        /// </summary>
        public HardwareContext ActiveContext
        {
            get
            {
                return this.activeContext;
            }

            private set
            {
                // Reference comparison, so PropertyChanged fires only when a different context, or
                // null, takes over.
                if (value != this.activeContext)
                {
                    this.activeContext = value;
                    this.OnPropertyChanged("ActiveContext");
                }
            }
        }

        /// <summary>
        /// Registers a context when instantiated.
        /// </summary>
        /// <param name="context">Instantiated context.</param>
        public void Register(HardwareContext context)
        {
            if (!this.registeredContexts.Contains(context))
            {
                this.registeredContexts.Add(context);
            }
        }

        /// <summary>
        /// Unregisters a context when it is disposed.
        /// </summary>
        /// <param name="context">Disposed context.</param>
        public void Unregister(HardwareContext context)
        {
            // An unknown context is ignored. A known one is removed from all three lists before
            // any handover, so it can never be picked as its own successor.
            if (this.registeredContexts.Contains(context))
            {
                this.registeredContexts.Remove(context);
                this.pendingActivationRequests.Remove(context);
                this.deactivatedContexts.Remove(context);

                if (ReferenceEquals(context, this.ActiveContext))
                {
                    // ActiveContext is cleared first so the Activate calls below take the
                    // no-active-context branch and always succeed. Unlike Release, this path does
                    // not set the context's Active flag to false.
                    this.ActiveContext = null;

                    // Activate the latest pending request if any
                    if (this.pendingActivationRequests.Count > 0)
                    {
                        // Example: with pending [A, B], B takes the hardware and A stays pending.
                        this.Activate(this.pendingActivationRequests[this.pendingActivationRequests.Count - 1]);
                    }
                    else if (this.deactivatedContexts.Count > 0)
                    {
                        this.Activate(this.deactivatedContexts[this.deactivatedContexts.Count - 1]);
                    }
                }
            }
        }

        /// <summary>
        /// Releases the active context if there is any pending request.
        /// </summary>
        /// <param name="context">The release trigger context.</param>
        public void ReleaseToOthers(HardwareContext context)
        {
            // The active context keeps the hardware unless someone is waiting; a call from a
            // context that is not active does nothing.
            if ((ReferenceEquals(context, this.ActiveContext)) && (this.pendingActivationRequests.Count > 0))
            {
                this.Release(context);
            }
        }

        /// <summary>
        /// Releases by ID.
        /// </summary>
        /// <param name="contextId">Hardware context ID.</param>
        public void Release(string contextId)
        {
            // An empty or unknown ID does nothing.
            var context = this.GetContextById(contextId);
            if (context != null)
            {
                this.Release(context);
            }
        }

        /// <summary>
        /// Releases the given context and activates the first matching request.
        /// </summary>
        /// <param name="context">Hardware context to be released.</param>
        public void Release(HardwareContext context)
        {
            // Releasing the active context hands the hardware on. Releasing any other context only
            // withdraws its pending request and makes sure it is marked inactive.
            if (ReferenceEquals(context, this.ActiveContext))
            {
                // ActiveContext is cleared before Active is set to false, so the parameter save
                // that the flag triggers runs while the allocator reports no owner. The released
                // context is not put on the deactivated list, so it is not brought back
                // automatically later.
                this.ActiveContext = null;
                context.Active = false;

                // Activate the latest pending request if any
                if (this.pendingActivationRequests.Count > 0)
                {
                    // Example: A active and pending [B, C]; after Release(A), C becomes active and
                    // B keeps waiting.
                    this.Activate(this.pendingActivationRequests[this.pendingActivationRequests.Count - 1]);
                }
                else if (this.deactivatedContexts.Count > 0)
                {
                    this.Activate(this.deactivatedContexts[this.deactivatedContexts.Count - 1]);
                }
            }
            else
            {
                this.CancelActivationRequest(context);
                // The setter reacts only to a change, so this is a no-op for a context that is
                // already inactive.
                context.Active = false;
            }
        }

        /// <summary>
        /// Cancels activation of a given hardware context.
        /// </summary>
        /// <param name="context">Hardware context.</param>
        public void CancelActivationRequest(HardwareContext context)
        {
            if (this.pendingActivationRequests.Contains(context))
            {
                this.pendingActivationRequests.Remove(context);
            }
        }

        /// <summary>
        /// Returns the hardware context for a given ID or null if not found.
        /// </summary>
        /// <param name="contextId">Hardware context ID.</param>
        /// <returns>Hardware context or null.</returns>
        public HardwareContext GetContextById(string contextId)
        {
            // An empty ID matches nothing, which keeps contexts whose Id was never set from being
            // found. Otherwise the first registered context with an ordinally equal Id is
            // returned, and a null ID matches nothing.
            if (contextId != string.Empty)
            {
                foreach (var context in this.registeredContexts)
                {
                    if (context.Id.Equals(contextId, StringComparison.Ordinal))
                    {
                        return context;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Activates by ID.
        /// </summary>
        /// <param name="contextId">Hardware context ID.</param>
        /// <returns>True if success, else false.</returns>
        public bool Activate(string contextId)
        {
            var context = this.GetContextById(contextId);
            // An unknown ID returns false without queuing anything; a known one may be queued on
            // refusal.
            return context != null && this.Activate(context, true);
        }

        /// <summary>
        /// Tries to activate by ID.
        /// </summary>
        /// <param name="contextId">Hardware context ID.</param>
        /// <returns>True if success, else false.</returns>
        public bool TryActivate(string contextId)
        {
            var context = this.GetContextById(contextId);
            // Like Activate, but a refusal leaves no pending request behind.
            return context != null && this.Activate(context, false);
        }

        /// <summary>
        /// Activates by hardware context, if possible.
        /// </summary>
        /// <param name="context">Hardware context.</param>
        /// <returns>True if success, else false.</returns>
        public bool Activate(HardwareContext context)
        {
            return this.Activate(context, true);
        }

        /// <summary>
        /// Tries to activate by hardware context.
        /// </summary>
        /// <param name="context">Hardware context.</param>
        /// <returns>True if success, else false.</returns>
        public bool TryActivate(HardwareContext context)
        {
            return this.Activate(context, false);
        }

        /// <summary>
        /// Returns true if the new context gets the hardware focus.
        /// </summary>
        /// <param name="context">The new desired context.</param>
        /// <param name="scheduleActivation">Specifies whether to schedule the request or not.</param>
        /// <returns>True if success, else false.</returns>
        private bool Activate(HardwareContext context, bool scheduleActivation)
        {
            // With no owner, the caller wins outright and is dropped from both waiting lists. A
            // null context is accepted here: ActiveContext stays null and the result is still
            // true.
            if (this.activeContext == null)
            {
                this.ActiveContext = context;
                this.pendingActivationRequests.Remove(context);
                this.deactivatedContexts.Remove(context);
                if (context != null)
                {
                    context.Active = true;
                }

                return true;
            }
            else if (ReferenceEquals(this.activeContext, context))
            {
                // The current owner asking again discards every other context's pending request,
                // so they will not be served by a later release.
                if (this.pendingActivationRequests.Count > 0)
                {
                    this.pendingActivationRequests.Clear();
                }

                return true;
            }
            else if (this.activeContext.CanReleaseTo(context))
            {
                // The old owner is marked inactive before the new one is marked active, so its
                // parameters are saved before the newcomer restores its own.
                this.activeContext.Active = false;

                if (this.deactivatedContexts.Contains(this.activeContext))
                {
                    this.deactivatedContexts.Remove(this.activeContext);
                }

                // Removing and then adding moves the old owner to the end, making it the first
                // candidate for reactivation.
                this.deactivatedContexts.Add(this.activeContext);
                this.ActiveContext = context;
                this.pendingActivationRequests.Remove(context);
                this.deactivatedContexts.Remove(context);
                if (context != null)
                {
                    context.Active = true;
                }

                return true;
            }
            else if (scheduleActivation)
            {
                // Example: A refuses B and then C, giving pending [B, C]; if B asks again, the
                // list becomes [C, B].
                if (this.pendingActivationRequests.Contains(context))
                {
                    this.pendingActivationRequests.Remove(context);
                }

                // A null context is never queued, but the call still returns false.
                if (context != null)
                {
                    this.pendingActivationRequests.Add(context);
                }

                return false;
            }

            return false;
        }

        /// <summary>
        /// Notifies clients that a property value has changed.
        /// </summary>
        /// <param name="propertyName">Property name.</param>
        private void OnPropertyChanged(string propertyName)
        {
            // The handler is invoked synchronously on the caller's thread.
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
