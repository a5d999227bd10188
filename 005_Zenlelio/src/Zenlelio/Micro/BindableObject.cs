/*
 * Routes PropertyChanged notifications through a swappable strategy. Each event is either raised
 * at once, optionally marshalled to the WPF dispatcher of the STA thread that built the object, or
 * held back while events are frozen and replayed on thaw. OnPropertyChanged hands each event to
 * the current strategy. FreezeEvents swaps in a fresh queuing strategy and, on thaw, restores the
 * shared immediate one before letting the queuing one replay through OnPropertyChanged.
 * BindableObjectCollection weakly subscribes to each item it holds, re-raises item changes through
 * a strong and a weak event, and bumps ModificationId on every collection change.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Runtime.Serialization;
using System.Threading;
using System.Windows.Threading;
using Zenlelio.Micro.Diagnostics;
using Zenlelio.Micro.Interfaces;

namespace Zenlelio.Micro
{
    #region BindableObject (PropertyChangedEventArgs-Strategy)

    /// <summary>
    /// Every notification passes through notifyPropertyChangedStrategy; freezeEventsLock guards
    /// only which strategy is current, and handlers are never called while it is held.
    /// </summary>
    [DataContract]
    public abstract class BindableObject : BindableBase, IFreezeEvents
    {
        /// <summary>
        /// CreateNotifyImmediatelyStrategy is asked for on construction and on each thaw,
        /// CreateNotifyLaterStrategy on each freeze; the default factory hands out one shared
        /// immediate instance but a new queuing instance each time.
        /// </summary>
        public interface INotifyPropertyChangedStrategyFactory
        {
            INotifyPropertyChangedStrategy CreateNotifyImmediatelyStrategy();

            INotifyPropertyChangedStrategy CreateNotifyLaterStrategy();
        }

        /// <summary>
        /// OnPropertyChanged receives every event while the strategy is current; Finish is called
        /// once after the strategy has been replaced, outside freezeEventsLock.
        /// </summary>
        public interface INotifyPropertyChangedStrategy
        {
            void OnPropertyChanged(PropertyChangedEventArgs e);

            void Finish();
        }

        /// <summary>
        /// Consulted by NotifyImmediatelyStrategy: when IsAlive is false events are raised inline,
        /// otherwise IsInvokeRequired together with AllowDelayedInvokation decides whether
        /// BeginInvoke queues them.
        /// </summary>
        public interface IDispatcher
        {
            bool IsAlive { get; }

            bool IsInvokeRequired { get; }

            void BeginInvoke(Action<PropertyChangedEventArgs> action, PropertyChangedEventArgs arg);
        }

        public class DefaultNotifyPropertyChangedStrategyFactory : INotifyPropertyChangedStrategyFactory
        {
            private readonly Func<bool> rememberMissedEventsWhileFrozen;
            private readonly Action<PropertyChangedEventArgs> notifyPropertyChanged;
            private readonly Action<string> notifyPropertyNameChanged;
            private readonly NotifyImmediatelyStrategy notifyImmediatelyStrategy;

            /// <summary>
            /// The Func arguments are read at each event, so later changes to
            /// HasPropertyChangedHandler, AllowDelayedInvokation or RememberMissedEventsWhileFrozen
            /// take effect without rebuilding any strategy.
            /// </summary>
            public DefaultNotifyPropertyChangedStrategyFactory(IDispatcher dispatcher, Func<bool> hasPropertyChangedHandler, Func<bool> allowDelayedInvocation, Func<bool> rememberMissedEventsWhileFrozen,
                Action<PropertyChangedEventArgs> baseNotifyPropertyChanged, Action<PropertyChangedEventArgs> notifyPropertyChanged, Action<string> notifyPropertyNameChanged)
            {
                this.rememberMissedEventsWhileFrozen = rememberMissedEventsWhileFrozen;
                this.notifyPropertyChanged = notifyPropertyChanged;
                this.notifyPropertyNameChanged = notifyPropertyNameChanged;
                // Built once here, so every thaw returns to the same immediate instance; it keeps
                // no per-freeze state.
                notifyImmediatelyStrategy = new NotifyImmediatelyStrategy(dispatcher, hasPropertyChangedHandler, allowDelayedInvocation, baseNotifyPropertyChanged);
            }

            public INotifyPropertyChangedStrategy CreateNotifyImmediatelyStrategy()
            {
                return notifyImmediatelyStrategy;
            }

            public INotifyPropertyChangedStrategy CreateNotifyLaterStrategy()
            {
                // A new instance per freeze, so each frozen period starts with an empty queue and
                // a cleared anyPropertyChanged flag.
                return new NotifyLaterStrategy(rememberMissedEventsWhileFrozen, notifyPropertyChanged, notifyPropertyNameChanged);
            }
        }

        /// <summary>
        /// Targets the thread that constructed it, and only when that thread is STA; when built on
        /// any other thread, dispatcherThread stays null, IsAlive is false and every event is
        /// raised inline.
        /// </summary>
        private class DefaultDispatcher : IDispatcher
        {
            private readonly Thread dispatcherThread;

            public DefaultDispatcher()
            {
                // store the only supported possibility to notify asynchronously
                // not even this provides save handling, as notify event happens in a foreign thread
                // strongly recommended is never notify PropertyChange from the Ui thread nor from other background threads.
                var thread = Thread.CurrentThread;
                if (thread.GetApartmentState() == ApartmentState.STA)
                {
                    dispatcherThread = thread;
                }
            }

            public bool IsAlive
            {
                get { return dispatcherThread != null && dispatcherThread.IsAlive; }
            }

            public bool IsInvokeRequired
            {
                get
                {
                    // True only off the captured thread and only once a WPF Dispatcher exists for
                    // it, since Dispatcher.FromThread returns null for a thread that never created
                    // one.
                    return Thread.CurrentThread != dispatcherThread && Dispatcher.FromThread(dispatcherThread) != null;
                }
            }

            public void BeginInvoke(Action<PropertyChangedEventArgs> action, PropertyChangedEventArgs arg)
            {
                if (action == null)
                {
                    throw new ArgumentNullException(nameof(action));
                }
#pragma warning disable CS0618
                // If no Dispatcher exists for the captured thread the null-conditional call does
                // nothing.
                Dispatcher.FromThread(dispatcherThread)?.BeginInvoke(action, arg);
#pragma warning restore CS0618
            }
        }

        /// <summary>
        /// Raises events through the base class path; it must be given base.OnPropertyChanged,
        /// because the overridden OnPropertyChanged would hand the event straight back to this
        /// strategy and recurse.
        /// </summary>
        public class NotifyImmediatelyStrategy : INotifyPropertyChangedStrategy
        {
            private readonly IDispatcher dispatcher;
            private readonly Func<bool> hasPropertyChangedHandler;
            private readonly Func<bool> allowDelayedInvocation;
            private readonly Action<PropertyChangedEventArgs> notifyPropertyChanged;

            public NotifyImmediatelyStrategy(IDispatcher dispatcher, Func<bool> hasPropertyChangedHandler, Func<bool> allowDelayedInvocation, Action<PropertyChangedEventArgs> notifyPropertyChanged)
            {
                this.dispatcher = dispatcher;
                this.hasPropertyChangedHandler = hasPropertyChangedHandler;
                this.allowDelayedInvocation = allowDelayedInvocation;
                this.notifyPropertyChanged = notifyPropertyChanged;
            }

            public void OnPropertyChanged(PropertyChangedEventArgs e)
            {
                // With no subscribers nothing is raised, which also spares a dispatcher round
                // trip.
                if (!hasPropertyChangedHandler())
                {
                    return;
                }

                // dispatching is only possible from an ui thread with a dispatcher assigned
                if (dispatcher.IsAlive)
                {
                    // user interface elements can not be set in a background thread so use dispatcher to create a delayed messaging when sending from
                    // a background task
                    if (allowDelayedInvocation() && dispatcher.IsInvokeRequired)
                    {
                        // Reached only when delayed invocation is allowed and the caller is off
                        // the dispatcher thread; with AllowDelayedInvokation false a background
                        // caller raises the event on its own thread.
                        dispatcher.BeginInvoke(notifyPropertyChanged, e);
                    }
                    else
                    {
                        notifyPropertyChanged(e);
                    }
                }
                else
                {
                    // do nothing than notify immediately
                    notifyPropertyChanged(e);
                }
            }

            public void Finish()
            {
                // do nothing
            }
        }

        /// <summary>
        /// Collects events during one frozen period; its notifyPropertyChanged is the overridden
        /// OnPropertyChanged, so Finish replays through whatever strategy is current by then.
        /// </summary>
        private class NotifyLaterStrategy : INotifyPropertyChangedStrategy
        {
            private readonly Func<bool> rememberMissedEventsWhileFrozen;
            private readonly Action<PropertyChangedEventArgs> notifyPropertyChanged;
            private readonly Action<string> notifyPropertyNameChanged;
            private bool anyPropertyChanged;
            private readonly object syncLock = new object();
            private readonly List<string> pendingPlainPropertyChangedEventPropertyNames = new List<string>();
            private readonly List<PropertyChangedEventArgs> pendingPropertyChangedEventArgs = new List<PropertyChangedEventArgs>();

            public NotifyLaterStrategy(Func<bool> rememberMissedEventsWhileFrozen, Action<PropertyChangedEventArgs> notifyPropertyChanged, Action<string> notifyPropertyNameChanged)
            {
                this.rememberMissedEventsWhileFrozen = rememberMissedEventsWhileFrozen;
                this.notifyPropertyChanged = notifyPropertyChanged;
                this.notifyPropertyNameChanged = notifyPropertyNameChanged;
            }

            public void OnPropertyChanged(PropertyChangedEventArgs e)
            {
                // Set before the remember check, so even when nothing is stored Finish still knows
                // to send one catch-all notification.
                anyPropertyChanged = true;

                if (!rememberMissedEventsWhileFrozen())
                {
                    return;
                }
                lock (syncLock)
                {
                    // Only the exact PropertyChangedEventArgs type is deduplicated by name;
                    // subclasses such as RoutedPropertyChangedEventArgs carry extra data and are
                    // all queued. For plain events A, A, B the queue holds A and B.
                    if (e.GetType() == typeof(PropertyChangedEventArgs))
                    {
                        if (pendingPlainPropertyChangedEventPropertyNames.Contains(e.PropertyName))
                        {
                            return;
                        }

                        pendingPlainPropertyChangedEventPropertyNames.Add(e.PropertyName);
                    }

                    // The queue keeps arrival order, which Finish replays unchanged.
                    pendingPropertyChangedEventArgs.Add(e);
                }
            }

            public void Finish()
            {
                // A frozen period in which no event arrived thaws without raising anything.
                if (!anyPropertyChanged)
                {
                    return;
                }

                IList<PropertyChangedEventArgs> arguments;
                lock (syncLock)
                {
                    // Copies under the lock so the replay runs without holding syncLock.
                    arguments = new List<PropertyChangedEventArgs>(pendingPropertyChangedEventArgs);
                }

                if (arguments.Any())
                {
                    foreach (var argument in arguments)
                    {
                        notifyPropertyChanged(argument);
                    }
                }
                else
                {
                    // Reached when events arrived but none were remembered; a single change with
                    // an empty property name is sent instead, which by INotifyPropertyChanged
                    // convention means all properties may have changed.
                    notifyPropertyNameChanged(string.Empty);
                }
            }
        }

        /// <summary>
        /// One shared instance of the exact base type, so repeated SetModified calls while frozen
        /// queue only one ModificationId notification.
        /// </summary>
        private static readonly PropertyChangedEventArgs ModificationIdChangedArgs = new PropertyChangedEventArgs(nameof(ModificationId));
        private readonly object freezeEventsLock = new object();
        private readonly INotifyPropertyChangedStrategyFactory notifyPropertyChangedStrategyFactory;
        private INotifyPropertyChangedStrategy notifyPropertyChangedStrategy;

        /// <summary>
        /// Uses DefaultDispatcher and the default factory, so the thread running this constructor
        /// decides where events are marshalled.
        /// </summary>
        protected BindableObject()
          : this(null, null)
        {
        }

        /// <summary>
        /// Both flags default to true before the factory is built. The dispatcher is used only by
        /// the default factory; a supplied factory is used as it stands. The object starts with the
        /// immediate strategy.
        /// </summary>
        protected BindableObject(IDispatcher dispatcher, INotifyPropertyChangedStrategyFactory notifyPropertyChangedStrategyFactory)
        {
            AllowDelayedInvokation = true;
            RememberMissedEventsWhileFrozen = true;

            dispatcher = dispatcher ?? new DefaultDispatcher();

            // base.OnPropertyChanged feeds the immediate path, while the override and the string
            // overload feed the queuing path, so its replay re-enters strategy selection.
            this.notifyPropertyChangedStrategyFactory = notifyPropertyChangedStrategyFactory ?? new DefaultNotifyPropertyChangedStrategyFactory(dispatcher,
                GetHasPropertyChangedHandler,
                GetAllowDelayedInvokation,
                GetRememberMissedEventsWhileFrozen,
                base.OnPropertyChanged,
                OnPropertyChanged,
                OnPropertyChanged);

            notifyPropertyChangedStrategy = this.notifyPropertyChangedStrategyFactory.CreateNotifyImmediatelyStrategy();
        }

        private bool GetHasPropertyChangedHandler() => HasPropertyChangedHandler;
        private bool GetAllowDelayedInvokation() => AllowDelayedInvokation;
        private bool GetRememberMissedEventsWhileFrozen() => RememberMissedEventsWhileFrozen;

        public int ModificationId { get; private set; }

        public bool AreEventsFrozen { get; private set; }

        public bool AllowDelayedInvokation { get; set; }

        public bool RememberMissedEventsWhileFrozen { get; set; }

        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "{0} ({1})", this.GetType().Name, this.GetHashCode());
        }

        /// <summary>
        /// Returns the state before the call; a call matching the current state returns it and
        /// skips Finish and FreezeEventsCore. Freezes are not counted, so one FreezeEvents(false)
        /// thaws after any number of FreezeEvents(true).
        /// </summary>
        public bool FreezeEvents(bool freeze)
        {
            INotifyPropertyChangedStrategy notifyPropertyChangedStrategyToBeFinished;

            bool oldAreEventsFrozen;
            lock (freezeEventsLock)
            {
                if (freeze == AreEventsFrozen)
                {
                    return AreEventsFrozen;
                }

                oldAreEventsFrozen = AreEventsFrozen;

                // The outgoing strategy is kept so it can be finished after the swap.
                notifyPropertyChangedStrategyToBeFinished = notifyPropertyChangedStrategy;

                // change strategy
                notifyPropertyChangedStrategy = freeze
                    ? notifyPropertyChangedStrategyFactory.CreateNotifyLaterStrategy()
                    : notifyPropertyChangedStrategyFactory.CreateNotifyImmediatelyStrategy();

                // Finish runs only after this lock is left and the new strategy is in place, so
                // replayed events reach the immediate strategy instead of being queued again, and
                // their handlers do not run under freezeEventsLock.
                AreEventsFrozen = freeze;
            }

            // finish strategy
            notifyPropertyChangedStrategyToBeFinished.Finish();

            // Derived classes see the new state only after any replay has been raised.
            FreezeEventsCore(freeze);

            return oldAreEventsFrozen;
        }

        public void SetModified()
        {
            SetModifiedCore();
        }

        public void RaisePropertyChanged(string propertyName)
        {
            OnPropertyChanged(propertyName);
        }

        /// <summary>
        /// Routed args are a subclass, so while frozen each call is queued rather than merged by
        /// name.
        /// </summary>
        public void RaiseRoutedPropertyChanged(string propertyName, object originalSource)
        {
            OnRoutedPropertyChanged(propertyName, originalSource);
        }

        protected void OnRoutedPropertyChanged(string propertyName, object originalSource)
        {
            OnPropertyChanged(new RoutedPropertyChangedEventArgs(propertyName, originalSource));
        }

        protected void OnRoutedPropertyChanged(string propertyName, object originalSource, object userState)
        {
            OnPropertyChanged(new RoutedPropertyChangedEventArgs(propertyName, originalSource, userState));
        }

        protected void OnRoutedPropertyChanged(string propertyName, object originalSource, object userState, bool setModified)
        {
            OnPropertyChanged(new RoutedPropertyChangedEventArgs(propertyName, originalSource, userState, setModified));
        }

        /// <summary>
        /// The new ModificationId is announced through the current strategy, so while frozen the
        /// notification waits for the thaw.
        /// </summary>
        protected virtual void SetModifiedCore()
        {
            ModificationId++;
            OnPropertyChanged(ModificationIdChangedArgs);
        }

        protected virtual void FreezeEventsCore(bool freeze)
        {
        }

        /// <summary>
        /// Reads the strategy under the lock but calls it outside, so handlers never run while
        /// freezeEventsLock is held.
        /// </summary>
        protected override void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            INotifyPropertyChangedStrategy strategy;
            lock (freezeEventsLock)
            {
                strategy = notifyPropertyChangedStrategy;
            }

            strategy.OnPropertyChanged(e);
        }

        /// <summary>
        /// Empty hook that the Start listening methods subscribe; derived classes override it to
        /// react to observed objects.
        /// </summary>
        protected virtual void OnObservedObjectPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
        }

        protected void StartListening(INotifyPropertyChanged source)
        {
            if (source != null)
            {
                // remove eventually and then add event hook again to prevent duplicate hooks
                source.PropertyChanged -= OnObservedObjectPropertyChanged;
                source.PropertyChanged += OnObservedObjectPropertyChanged;
            }
        }

        protected void StopListening(INotifyPropertyChanged source)
        {
            if (source != null)
            {
                source.PropertyChanged -= OnObservedObjectPropertyChanged;
            }
        }

        protected void StartWeakListening(INotifyWeakPropertyChanged source)
        {
            if (source != null)
            {
                source.WeakPropertyChanged += OnObservedObjectPropertyChanged;
            }
        }

        protected void StopWeakListening(INotifyWeakPropertyChanged source)
        {
            if (source != null)
            {
                source.WeakPropertyChanged -= OnObservedObjectPropertyChanged;
            }
        }
    }

    #endregion

    #region BindableObjectCollection

    /// <summary>
    /// Listens weakly to every item it holds, keeping subscriptions in step with insert, remove,
    /// replace and clear, and forwards item PropertyChanged events to CollectionItemPropertyChanged
    /// and WeakCollectionItemPropertyChanged.
    /// </summary>
    public class BindableObjectCollection<T> : WeakObservableCollection<T> where T : INotifyWeakPropertyChanged
    {
        private int modificationId;

        private readonly WeakPropertyChangedSource weakCollectionItemPropertyChangedSource = new WeakPropertyChangedSource();

        public BindableObjectCollection()
        {
            // Subscribed for the collection's whole life, so every item event reaching
            // CollectionItemPropertyChanged is also raised to the weak subscribers.
            CollectionItemPropertyChanged += (s, e) => weakCollectionItemPropertyChangedSource.Raise(s, e);
        }

        public int ModificationId
        {
            get
            {
                return modificationId;
            }
        }

        public event PropertyChangedEventHandler CollectionItemPropertyChanged;

        public event PropertyChangedEventHandler WeakCollectionItemPropertyChanged
        {
            add
            {
                weakCollectionItemPropertyChangedSource.Add(value);
            }

            remove
            {
                weakCollectionItemPropertyChangedSource.Remove(value);
            }
        }

        /// <summary>
        /// This is the handler attached to each item; an override that does not call base stops
        /// both item events.
        /// </summary>
        public virtual void OnObservedObjectPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            OnCollectionItemPropertyChanged(sender, e);
        }

        protected void SetModified()
        {
            // InterlockedIncrement is far more efficient than using a lock here.
            Interlocked.Increment(ref modificationId);

            // Notify ModificationId changed (but no other modification (like add, remove, etc.)), because changes may occur when StartWeakListening or StopWeakListening of items are used!
            OnPropertyChanged(new PropertyChangedEventArgs(nameof(ModificationId)));
        }

        protected override void OnCollectionChanged(System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            base.OnCollectionChanged(e);
            // Runs after the base has raised CollectionChanged, so those handlers still see the
            // previous ModificationId; for example, the first Add raises CollectionChanged while
            // the id is 0 and then announces 1.
            SetModified();
        }

        protected override void InsertItem(int index, T item)
        {
            base.InsertItem(index, item);

            // Subscribed only after the base insert returns, so an insert that throws leaves no
            // handler attached.
            StartWeakListening(item);
        }

        protected override void RemoveItem(int index)
        {
            // The item is read before removal, because afterwards the index no longer refers to
            // it.
            var oldItem = this[index];
            StopWeakListening(oldItem);
            base.RemoveItem(index);
        }

        protected override void ClearItems()
        {
            // Unsubscribes every item first, since after the base clear they can no longer be
            // reached.
            foreach (var item in this)
                StopWeakListening(item);
            base.ClearItems();
        }

        protected override void SetItem(int index, T item)
        {
            // The old item is unsubscribed before it is replaced; setting the same item again
            // unsubscribes and then resubscribes it.
            var oldItem = this[index];
            StopWeakListening(oldItem);
            base.SetItem(index, item);
            StartWeakListening(item);
        }

        protected void StartWeakListening(INotifyWeakPropertyChanged source)
        {
            if (source != null)
            {
                source.WeakPropertyChanged += OnObservedObjectPropertyChanged;
            }
        }

        protected void StopWeakListening(INotifyWeakPropertyChanged source)
        {
            if (source != null)
            {
                source.WeakPropertyChanged -= OnObservedObjectPropertyChanged;
            }
        }

        private void OnCollectionItemPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            CollectionItemPropertyChanged?.Invoke(sender, e);
        }
    }

    #endregion
}
