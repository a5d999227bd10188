/*
 * Routes the Changed event of IFreezable sources to their listeners through WPF's
 * WeakEventManager, so a source does not keep its listeners alive. One shared manager per type is
 * created on first use. AddListener and RemoveListener register with that manager.
 * WeakEventManager then calls StartListening or StopListening to hook OnChanged up to a source or
 * take it off again, and OnChanged hands each event on to DeliverEvent.
 */
using System;
using System.Windows;

namespace Purl.Net.Exeml
{
    /// <summary>
    /// Weak event manager for <see cref="IFreezable.Changed"/>: listeners get the event without the
    /// source holding strong references to them.
    /// </summary>
    public sealed class ChangedEventManager : WeakEventManager
    {
        private static readonly object lockObject = new object();

        private ChangedEventManager()
        {
        }

        private static ChangedEventManager CurrentManager
        {
            get
            {
                Type managerType = typeof(ChangedEventManager);
                // The lock makes the lookup and SetCurrentManager one step, so two threads cannot
                // each create and register a manager.
                lock (lockObject)
                {
                    var manager = (ChangedEventManager)GetCurrentManager(managerType);
                    if (manager == null)
                    {
                        manager = new ChangedEventManager();
                        SetCurrentManager(managerType, manager);
                    }

                    return manager;
                }
            }
        }

        public static void AddListener(IFreezable source, IWeakEventListener listener)
        {
            CurrentManager.ProtectedAddListener(source, listener);
        }

        public static void RemoveListener(IFreezable source, IWeakEventListener listener)
        {
            CurrentManager.ProtectedRemoveListener(source, listener);
        }

        /// <summary>
        /// The cast relies on every source being an IFreezable, which the parameter type of
        /// AddListener guarantees.
        /// </summary>
        protected override void StartListening(object source)
        {
            ((IFreezable)source).Changed += this.OnChanged;
        }

        protected override void StopListening(object source)
        {
            ((IFreezable)source).Changed -= this.OnChanged;
        }

        private void OnChanged(object sender, EventArgs e)
        {
            this.DeliverEvent(sender, e);
        }
    }
}
