using System;
using System.ComponentModel;
using System.Runtime.ExceptionServices;
using System.Threading;

namespace Zenlelio.Micro.Utilities
{
    /// <summary>
    /// Factory class to create different types of <see cref="IEventWaiter{TEventArgs}"/>.
    /// </summary>
    public static class EventWaiterFactory
    {
        /// <summary>
        /// Create an event waiter
        /// </summary>
        /// <param name="setUpAction">Any action to setup before <see cref="IEventWaiter{TEventArgs}.SetUpAndWait"/> can be called.</param>
        /// <param name="registerHandler">
        ///     Action that registers an event handler.
        ///     A common implementation may look like: <code>handler => instance.Event += handler</code>
        /// </param>
        /// <param name="unregisterHandler">
        ///     Action that unregisters an event handler.
        ///     A common implementation may look like: <code>handler => instance.Event -= handler</code>
        /// </param>
        /// <param name="condition">
        ///     Condition used to satisfy event waiter.
        ///     If <see langword="null"/> then condition is true.
        /// </param>
        /// <returns>Event waiter.</returns>
        public static IEventWaiter<EventArgs> Create(Action<EventWaiterArgs> setUpAction, Action<EventHandler> registerHandler, Action<EventHandler> unregisterHandler, Func<EventArgs, bool> condition)
        {
            // Holds the wrapper created at registration, so the unregister action removes that
            // same delegate instance. A freshly built lambda would not match, and the handler
            // would stay attached. The variable belongs to the waiter rather than to one call, and
            // each SetUpAndWait overwrites it, so calls on one waiter must not overlap.
            EventHandler? eventHandler = null;
            return new EventWaiter<EventArgs>(setUpAction, hander =>
            {
                // EventHandler and EventHandler<EventArgs> are different delegate types with no
                // conversion between them, so the waiter's generic handler is wrapped in a plain
                // EventHandler. The assignment happens before registerHandler runs, so even if
                // registration throws, the unregister step receives this wrapper.
                registerHandler(eventHandler = (sender, args) => hander(sender, args));
            }, () =>
            {
                // Removes the wrapper stored at registration. The variable is null only before the
                // first registration, and the waiter never calls this before registering.
                unregisterHandler(eventHandler);
            }, condition);
        }

        /// <summary>
        /// Create an event waiter
        /// </summary>
        /// <param name="setUpAction">Any action to setup before <see cref="IEventWaiter{TEventArgs}.SetUpAndWait"/> can be called.</param>
        /// <param name="registerHandler">
        ///     Action that registers an event handler.
        ///     A common implementation may look like: <code>handler => instance.Event += handler</code>
        /// </param>
        /// <param name="unregisterHandler">
        ///     Action that unregisters an event handler.
        ///     A common implementation may look like: <code>handler => instance.Event -= handler</code>
        /// </param>
        /// <param name="condition">
        ///     Condition used to satisfy event waiter.
        /// </param>
        /// <returns>Event waiter.</returns>
        public static IEventWaiter<EventArgs> Create(Action<EventWaiterArgs> setUpAction, Action<EventHandler> registerHandler, Action<EventHandler> unregisterHandler, Func<bool> condition)
        {
            // A null condition is not treated as true in the overloads taking Func<bool>. The
            // wrapper passed on is never null, so a null condition throws inside the handler when
            // the first event arrives, and SetUpAndWait rethrows that exception. The condition
            // ignores the event arguments.
            EventHandler? eventHandler = null;
            return new EventWaiter<EventArgs>(setUpAction, hander =>
            {
                registerHandler(eventHandler = (sender, args) => hander(sender, args));
            }, () =>
            {
                unregisterHandler(eventHandler);
            }, args => condition());
        }

        /// <summary>
        /// Create an event waiter
        /// </summary>
        /// <param name="setUpAction">Any action to setup before <see cref="IEventWaiter{TEventArgs}.SetUpAndWait"/> can be called.</param>
        /// <param name="registerHandler">
        ///     Action that registers an event handler.
        ///     A common implementation may look like: <code>handler => instance.Event += handler</code>
        /// </param>
        /// <param name="unregisterHandler">
        ///     Action that unregisters an event handler.
        ///     A common implementation may look like: <code>handler => instance.Event -= handler</code>
        /// </param>
        /// <param name="notification">Method that is called upon receiving an event.</param>
        /// <returns>Event waiter.</returns>
        public static IEventWaiter<EventArgs> Create(Action<EventWaiterArgs> setUpAction, Action<EventHandler> registerHandler, Action<EventHandler> unregisterHandler,
            Action<EventArgs> notification)
        {
            EventHandler? eventHandler = null;
            return new EventWaiter<EventArgs>(setUpAction, hander =>
            {
                registerHandler(eventHandler = (sender, args) => hander(sender, args));
            }, () =>
            {
                unregisterHandler(eventHandler);
            }, args =>
            {
                // The notification runs once per event received, on the raising thread. Returning
                // true makes the first event end the wait, and an exception from the notification
                // is rethrown by SetUpAndWait.
                notification(args);
                return true;
            });
        }

        /// <summary>
        /// Create an event waiter
        /// </summary>
        /// <param name="setUpAction">Any action to setup before <see cref="IEventWaiter{TEventArgs}.SetUpAndWait"/> can be called.</param>
        /// <param name="registerHandler">
        ///     Action that registers an event handler.
        ///     A common implementation may look like: <code>handler => instance.Event += handler</code>
        /// </param>
        /// <param name="unregisterHandler">
        ///     Action that unregisters an event handler.
        ///     A common implementation may look like: <code>handler => instance.Event -= handler</code>
        /// </param>
        /// <param name="notification">Method that is called upon receiving an event.</param>
        /// <returns>Event waiter.</returns>
        public static IEventWaiter<EventArgs> Create(Action<EventWaiterArgs> setUpAction, Action<EventHandler> registerHandler, Action<EventHandler> unregisterHandler,
            Action notification)
        {
            EventHandler? eventHandler = null;
            return new EventWaiter<EventArgs>(setUpAction, hander =>
            {
                registerHandler(eventHandler = (sender, args) => hander(sender, args));
            }, () =>
            {
                unregisterHandler(eventHandler);
            }, args =>
            {
                // Same as the overload above, except that the notification receives no event
                // arguments. The first event still ends the wait.
                notification();
                return true;
            });
        }

        /// <summary>
        /// Create an event waiter
        /// </summary>
        /// <param name="setUpAction">Any action to setup before <see cref="IEventWaiter{TEventArgs}.SetUpAndWait"/> can be called.</param>
        /// <param name="registerHandler">
        ///     Action that registers an event handler.
        ///     A common implementation may look like: <code>handler => instance.Event += handler</code>
        /// </param>
        /// <param name="unregisterHandler">
        ///     Action that unregisters an event handler.
        ///     A common implementation may look like: <code>handler => instance.Event -= handler</code>
        /// </param>
        /// <returns>Event waiter.</returns>
        public static IEventWaiter<EventArgs> Create(Action<EventWaiterArgs> setUpAction, Action<EventHandler> registerHandler, Action<EventHandler> unregisterHandler)
        {
            // No condition is passed, so the waiter's null default applies and the first event of
            // any kind ends the wait.
            EventHandler? eventHandler = null;
            return new EventWaiter<EventArgs>(setUpAction, hander =>
            {
                registerHandler(eventHandler = (sender, args) => hander(sender, args));
            }, () =>
            {
                unregisterHandler(eventHandler);
            });
        }

        /// <summary>
        /// Create an event waiter
        /// </summary>
        /// <param name="setUpAction">Any action to setup before <see cref="IEventWaiter{TEventArgs}.SetUpAndWait"/> can be called.</param>
        /// <param name="registerHandler">
        ///     Action that registers an event handler.
        ///     A common implementation may look like: <code>handler => instance.Event += handler</code>
        /// </param>
        /// <param name="unregisterHandler">
        ///     Action that unregisters an event handler.
        ///     A common implementation may look like: <code>handler => instance.Event -= handler</code>
        /// </param>
        /// <param name="condition">
        ///     Condition used to satisfy event waiter.
        ///     If <see langword="null"/> then condition is true.
        /// </param>
        /// <returns>Event waiter.</returns>
        public static IEventWaiter<EventArgs> Create(Action setUpAction, Action<EventHandler> registerHandler, Action<EventHandler> unregisterHandler, Func<EventArgs, bool> condition)
        {
            EventHandler? eventHandler = null;
            return new EventWaiter<EventArgs>(args =>
            {
                // The argument-free set-up action cannot touch EventWaiterArgs, so Success and
                // IsWaitingRequired keep the values a new EventWaiterArgs has. A null setUpAction
                // is not skipped here: the wrapper is non-null, so the call throws when set-up
                // runs, after the handler was registered and before it is unregistered in the
                // finally block.
                setUpAction();
            }, hander =>
            {
                registerHandler(eventHandler = (sender, args) => hander(sender, args));
            }, () =>
            {
                unregisterHandler(eventHandler);
            }, condition);
        }

        /// <summary>
        /// Create an event waiter
        /// </summary>
        /// <param name="setUpAction">Any action to setup before <see cref="IEventWaiter{TEventArgs}.SetUpAndWait"/> can be called.</param>
        /// <param name="registerHandler">
        ///     Action that registers an event handler.
        ///     A common implementation may look like: <code>handler => instance.Event += handler</code>
        /// </param>
        /// <param name="unregisterHandler">
        ///     Action that unregisters an event handler.
        ///     A common implementation may look like: <code>handler => instance.Event -= handler</code>
        /// </param>
        /// <param name="condition">
        ///     Condition used to satisfy event waiter.
        /// </param>
        /// <returns>Event waiter.</returns>
        public static IEventWaiter<EventArgs> Create(Action setUpAction, Action<EventHandler> registerHandler, Action<EventHandler> unregisterHandler, Func<bool> condition)
        {
            // Combines the argument-free set-up wrapper with the Func<bool> wrapper, so a null
            // condition throws on the first event.
            EventHandler? eventHandler = null;
            return new EventWaiter<EventArgs>(args =>
            {
                setUpAction();
            }, hander =>
            {
                registerHandler(eventHandler = (sender, args) => hander(sender, args));
            }, () =>
            {
                unregisterHandler(eventHandler);
            }, args => condition());
        }

        /// <summary>
        /// Create an event waiter
        /// </summary>
        /// <param name="setUpAction">Any action to setup before <see cref="IEventWaiter{TEventArgs}.SetUpAndWait"/> can be called.</param>
        /// <param name="registerHandler">
        ///     Action that registers an event handler.
        ///     A common implementation may look like: <code>handler => instance.Event += handler</code>
        /// </param>
        /// <param name="unregisterHandler">
        ///     Action that unregisters an event handler.
        ///     A common implementation may look like: <code>handler => instance.Event -= handler</code>
        /// </param>
        /// <param name="notification">Method that is called upon receiving an event.</param>
        /// <returns>Event waiter.</returns>
        public static IEventWaiter<EventArgs> Create(Action setUpAction, Action<EventHandler> registerHandler, Action<EventHandler> unregisterHandler,
            Action<EventArgs> notification)
        {
            EventHandler? eventHandler = null;
            return new EventWaiter<EventArgs>(args =>
            {
                // The set-up wrapper works as in the first argument-free overload. The
                // notification runs on each event, and the first event ends the wait.
                setUpAction();
            }, hander =>
            {
                registerHandler(eventHandler = (sender, args) => hander(sender, args));
            }, () =>
            {
                unregisterHandler(eventHandler);
            }, args =>
            {
                notification(args);
                return true;
            });
        }

        /// <summary>
        /// Create an event waiter
        /// </summary>
        /// <param name="setUpAction">Any action to setup before <see cref="IEventWaiter{TEventArgs}.SetUpAndWait"/> can be called.</param>
        /// <param name="registerHandler">
        ///     Action that registers an event handler.
        ///     A common implementation may look like: <code>handler => instance.Event += handler</code>
        /// </param>
        /// <param name="unregisterHandler">
        ///     Action that unregisters an event handler.
        ///     A common implementation may look like: <code>handler => instance.Event -= handler</code>
        /// </param>
        /// <param name="notification">Method that is called upon receiving an event.</param>
        /// <returns>Event waiter.</returns>
        public static IEventWaiter<EventArgs> Create(Action setUpAction,
            Action<EventHandler> registerHandler, Action<EventHandler> unregisterHandler, Action notification)
        {
            EventHandler? eventHandler = null;
            return new EventWaiter<EventArgs>(args =>
            {
                // The set-up wrapper works as above. The argument-free notification runs on the
                // first event, which ends the wait.
                setUpAction();
            }, hander =>
            {
                registerHandler(eventHandler = (sender, args) => hander(sender, args));
            }, () =>
            {
                unregisterHandler(eventHandler);
            }, args =>
            {
                notification();
                return true;
            });
        }

        /// <summary>
        /// Create an event waiter
        /// </summary>
        /// <param name="setUpAction">Any action to setup before <see cref="IEventWaiter{TEventArgs}.SetUpAndWait"/> can be called.</param>
        /// <param name="registerHandler">
        ///     Action that registers an event handler.
        ///     A common implementation may look like: <code>handler => instance.Event += handler</code>
        /// </param>
        /// <param name="unregisterHandler">
        ///     Action that unregisters an event handler.
        ///     A common implementation may look like: <code>handler => instance.Event -= handler</code>
        /// </param>
        /// <returns>Event waiter.</returns>
        public static IEventWaiter<EventArgs> Create(Action setUpAction, Action<EventHandler> registerHandler, Action<EventHandler> unregisterHandler)
        {
            EventHandler? eventHandler = null;
            return new EventWaiter<EventArgs>(args =>
            {
                // The set-up wrapper works as above. With no condition, any event ends the wait.
                setUpAction();
            }, hander =>
            {
                registerHandler(eventHandler = (sender, args) => hander(sender, args));
            }, () =>
            {
                unregisterHandler(eventHandler);
            });
        }

        /// <summary>
        /// Create an event waiter
        /// </summary>
        /// <param name="registerHandler">
        ///     Action that registers an event handler.
        ///     A common implementation may look like: <code>handler => instance.Event += handler</code>
        /// </param>
        /// <param name="unregisterHandler">
        ///     Action that unregisters an event handler.
        ///     A common implementation may look like: <code>handler => instance.Event -= handler</code>
        /// </param>
        /// <param name="condition">
        ///     Condition used to satisfy event waiter.
        ///     If <see langword="null"/> then condition is true.
        /// </param>
        /// <returns>Event waiter.</returns>
        public static IEventWaiter<EventArgs> Create(Action<EventHandler> registerHandler, Action<EventHandler> unregisterHandler, Func<EventArgs, bool> condition)
        {
            EventHandler? eventHandler = null;
            // Passing null set-up means SetUpAndWait skips set-up and decides whether to wait from
            // the values a new EventWaiterArgs starts with.
            return new EventWaiter<EventArgs>(null, hander =>
            {
                registerHandler(eventHandler = (sender, args) => hander(sender, args));
            }, () =>
            {
                unregisterHandler(eventHandler);
            }, condition);
        }

        /// <summary>
        /// Create an event waiter
        /// </summary>
        /// <param name="registerHandler">
        ///     Action that registers an event handler.
        ///     A common implementation may look like: <code>handler => instance.Event += handler</code>
        /// </param>
        /// <param name="unregisterHandler">
        ///     Action that unregisters an event handler.
        ///     A common implementation may look like: <code>handler => instance.Event -= handler</code>
        /// </param>
        /// <param name="condition">
        ///     Condition used to satisfy event waiter.
        /// </param>
        /// <returns>Event waiter.</returns>
        public static IEventWaiter<EventArgs> Create(Action<EventHandler> registerHandler, Action<EventHandler> unregisterHandler, Func<bool> condition)
        {
            EventHandler? eventHandler = null;
            // With no set-up step, a null condition in this overload still throws on the first
            // event, as in the other Func<bool> overloads.
            return new EventWaiter<EventArgs>(null, hander =>
            {
                registerHandler(eventHandler = (sender, args) => hander(sender, args));
            }, () =>
            {
                unregisterHandler(eventHandler);
            }, args => condition());
        }

        /// <summary>
        /// Create an event waiter
        /// </summary>
        /// <param name="registerHandler">
        ///     Action that registers an event handler.
        ///     A common implementation may look like: <code>handler => instance.Event += handler</code>
        /// </param>
        /// <param name="unregisterHandler">
        ///     Action that unregisters an event handler.
        ///     A common implementation may look like: <code>handler => instance.Event -= handler</code>
        /// </param>
        /// <param name="notification">Method that is called upon receiving an event.</param>
        /// <returns>Event waiter.</returns>
        public static IEventWaiter<EventArgs> Create(Action<EventHandler> registerHandler, Action<EventHandler> unregisterHandler,
            Action<EventArgs> notification)
        {
            EventHandler? eventHandler = null;
            // With no set-up step, only an event raised on another thread can end the wait,
            // because nothing runs on the calling thread between registering and waiting.
            return new EventWaiter<EventArgs>(null, hander =>
            {
                registerHandler(eventHandler = (sender, args) => hander(sender, args));
            }, () =>
            {
                unregisterHandler(eventHandler);
            }, args =>
            {
                notification(args);
                return true;
            });
        }

        /// <summary>
        /// Create an event waiter
        /// </summary>
        /// <param name="registerHandler">
        ///     Action that registers an event handler.
        ///     A common implementation may look like: <code>handler => instance.Event += handler</code>
        /// </param>
        /// <param name="unregisterHandler">
        ///     Action that unregisters an event handler.
        ///     A common implementation may look like: <code>handler => instance.Event -= handler</code>
        /// </param>
        /// <param name="notification">Method that is called upon receiving an event.</param>
        /// <returns>Event waiter.</returns>
        public static IEventWaiter<EventArgs> Create(Action<EventHandler> registerHandler,
            Action<EventHandler> unregisterHandler, Action notification)
        {
            EventHandler? eventHandler = null;
            // With no set-up step and an argument-free notification, the first event from another
            // thread ends the wait.
            return new EventWaiter<EventArgs>(null, hander =>
            {
                registerHandler(eventHandler = (sender, args) => hander(sender, args));
            }, () =>
            {
                unregisterHandler(eventHandler);
            }, args =>
            {
                notification();
                return true;
            });
        }

        /// <summary>
        /// Create an event waiter
        /// </summary>
        /// <param name="registerHandler">
        ///     Action that registers an event handler.
        ///     A common implementation may look like: <code>handler => instance.Event += handler</code>
        /// </param>
        /// <param name="unregisterHandler">
        ///     Action that unregisters an event handler.
        ///     A common implementation may look like: <code>handler => instance.Event -= handler</code>
        /// </param>
        /// <returns>Event waiter.</returns>
        public static IEventWaiter<EventArgs> Create(Action<EventHandler> registerHandler, Action<EventHandler> unregisterHandler)
        {
            EventHandler? eventHandler = null;
            // With no set-up step and no condition, the first event from another thread ends the
            // wait.
            return new EventWaiter<EventArgs>(null, hander =>
            {
                registerHandler(eventHandler = (sender, args) => hander(sender, args));
            }, () =>
            {
                unregisterHandler(eventHandler);
            });
        }

        /// <summary>
        /// Create an event waiter
        /// </summary>
        /// <typeparam name="TEventArgs">Event arguments type of event to wait for.</typeparam>
        /// <param name="setUpAction">Any action to setup before <see cref="IEventWaiter{TEventArgs}.SetUpAndWait"/> can be called.</param>
        /// <param name="registerHandler">
        ///     Action that registers an event handler.
        ///     A common implementation may look like: <code>handler => instance.Event += handler</code>
        /// </param>
        /// <param name="unregisterHandler">
        ///     Action that unregisters an event handler.
        ///     A common implementation may look like: <code>handler => instance.Event -= handler</code>
        /// </param>
        /// <param name="condition">
        ///     Condition used to satisfy event waiter.
        ///     If <see langword="null"/> then condition is true.
        /// </param>
        /// <returns>Event waiter.</returns>
        public static IEventWaiter<TEventArgs> Create<TEventArgs>(Action<EventWaiterArgs> setUpAction, Action<EventHandler<TEventArgs>> registerHandler, Action<EventHandler<TEventArgs>> unregisterHandler, Func<TEventArgs, bool> condition)
        {
            EventHandler<TEventArgs>? eventHandler = null;
            return new EventWaiter<TEventArgs>(setUpAction, handler =>
            {
                // The waiter's handler already has the event's delegate type, so it is registered
                // as is. It is still stored so the unregister action, which takes no argument, can
                // pass the same instance to unregisterHandler.
                registerHandler(eventHandler = handler);
            }, () =>
            {
                // Removes the instance stored at registration. The same rule applies as for the
                // wrappers: overlapping calls on one waiter would overwrite it.
                unregisterHandler(eventHandler);
            }, condition);
        }

        /// <summary>
        /// Create an event waiter
        /// </summary>
        /// <typeparam name="TEventArgs">Event arguments type of event to wait for.</typeparam>
        /// <param name="setUpAction">Any action to setup before <see cref="IEventWaiter{TEventArgs}.SetUpAndWait"/> can be called.</param>
        /// <param name="registerHandler">
        ///     Action that registers an event handler.
        ///     A common implementation may look like: <code>handler => instance.Event += handler</code>
        /// </param>
        /// <param name="unregisterHandler">
        ///     Action that unregisters an event handler.
        ///     A common implementation may look like: <code>handler => instance.Event -= handler</code>
        /// </param>
        /// <param name="condition">
        ///     Condition used to satisfy event waiter.
        /// </param>
        /// <returns>Event waiter.</returns>
        public static IEventWaiter<TEventArgs> Create<TEventArgs>(Action<EventWaiterArgs> setUpAction, Action<EventHandler<TEventArgs>> registerHandler, Action<EventHandler<TEventArgs>> unregisterHandler, Func<bool> condition)
        {
            // A null condition in this Func<bool> overload throws on the first event rather than
            // counting as true.
            EventHandler<TEventArgs>? eventHandler = null;
            return new EventWaiter<TEventArgs>(setUpAction, handler =>
            {
                registerHandler(eventHandler = handler);
            }, () =>
            {
                unregisterHandler(eventHandler);
            }, args => condition());
        }

        /// <summary>
        /// Create an event waiter
        /// </summary>
        /// <typeparam name="TEventArgs">Event arguments type of event to wait for.</typeparam>
        /// <param name="setUpAction">Any action to setup before <see cref="IEventWaiter{TEventArgs}.SetUpAndWait"/> can be called.</param>
        /// <param name="registerHandler">
        ///     Action that registers an event handler.
        ///     A common implementation may look like: <code>handler => instance.Event += handler</code>
        /// </param>
        /// <param name="unregisterHandler">
        ///     Action that unregisters an event handler.
        ///     A common implementation may look like: <code>handler => instance.Event -= handler</code>
        /// </param>
        /// <param name="notification">Method that is called upon receiving an event.</param>
        /// <returns>Event waiter.</returns>
        public static IEventWaiter<TEventArgs> Create<TEventArgs>(Action<EventWaiterArgs> setUpAction, Action<EventHandler<TEventArgs>> registerHandler, Action<EventHandler<TEventArgs>> unregisterHandler,
            Action<TEventArgs> notification)
        {
            EventHandler<TEventArgs>? eventHandler = null;
            return new EventWaiter<TEventArgs>(setUpAction, handler =>
            {
                registerHandler(eventHandler = handler);
            }, () =>
            {
                unregisterHandler(eventHandler);
            }, args =>
            {
                // The notification runs on the raising thread. Returning true makes the first
                // event end the wait.
                notification(args);
                return true;
            });
        }

        /// <summary>
        /// Create an event waiter
        /// </summary>
        /// <typeparam name="TEventArgs">Event arguments type of event to wait for.</typeparam>
        /// <param name="setUpAction">Any action to setup before <see cref="IEventWaiter{TEventArgs}.SetUpAndWait"/> can be called.</param>
        /// <param name="registerHandler">
        ///     Action that registers an event handler.
        ///     A common implementation may look like: <code>handler => instance.Event += handler</code>
        /// </param>
        /// <param name="unregisterHandler">
        ///     Action that unregisters an event handler.
        ///     A common implementation may look like: <code>handler => instance.Event -= handler</code>
        /// </param>
        /// <param name="notification">Method that is called upon receiving an event.</param>
        /// <returns>Event waiter.</returns>
        public static IEventWaiter<TEventArgs> Create<TEventArgs>(Action<EventWaiterArgs> setUpAction, Action<EventHandler<TEventArgs>> registerHandler, Action<EventHandler<TEventArgs>> unregisterHandler,
            Action notification)
        {
            EventHandler<TEventArgs>? eventHandler = null;
            return new EventWaiter<TEventArgs>(setUpAction, handler =>
            {
                registerHandler(eventHandler = handler);
            }, () =>
            {
                unregisterHandler(eventHandler);
            }, args =>
            {
                // The argument-free notification runs on the first event, which ends the wait.
                notification();
                return true;
            });
        }

        /// <summary>
        /// Create an event waiter
        /// </summary>
        /// <typeparam name="TEventArgs">Event arguments type of event to wait for.</typeparam>
        /// <param name="setUpAction">Any action to setup before <see cref="IEventWaiter{TEventArgs}.SetUpAndWait"/> can be called.</param>
        /// <param name="registerHandler">
        ///     Action that registers an event handler.
        ///     A common implementation may look like: <code>handler => instance.Event += handler</code>
        /// </param>
        /// <param name="unregisterHandler">
        ///     Action that unregisters an event handler.
        ///     A common implementation may look like: <code>handler => instance.Event -= handler</code>
        /// </param>
        /// <returns>Event waiter.</returns>
        public static IEventWaiter<TEventArgs> Create<TEventArgs>(Action<EventWaiterArgs> setUpAction, Action<EventHandler<TEventArgs>> registerHandler, Action<EventHandler<TEventArgs>> unregisterHandler)
        {
            EventHandler<TEventArgs>? eventHandler = null;
            // With no condition, any event ends the wait.
            return new EventWaiter<TEventArgs>(setUpAction, handler =>
            {
                registerHandler(eventHandler = handler);
            }, () =>
            {
                unregisterHandler(eventHandler);
            });
        }

        /// <summary>
        /// Create an event waiter
        /// </summary>
        /// <typeparam name="TEventArgs">Event arguments type of event to wait for.</typeparam>
        /// <param name="setUpAction">Any action to setup before <see cref="IEventWaiter{TEventArgs}.SetUpAndWait"/> can be called.</param>
        /// <param name="registerHandler">
        ///     Action that registers an event handler.
        ///     A common implementation may look like: <code>handler => instance.Event += handler</code>
        /// </param>
        /// <param name="unregisterHandler">
        ///     Action that unregisters an event handler.
        ///     A common implementation may look like: <code>handler => instance.Event -= handler</code>
        /// </param>
        /// <param name="condition">
        ///     Condition used to satisfy event waiter.
        ///     If <see langword="null"/> then condition is true.
        /// </param>
        /// <returns>Event waiter.</returns>
        public static IEventWaiter<TEventArgs> Create<TEventArgs>(Action setUpAction, Action<EventHandler<TEventArgs>> registerHandler, Action<EventHandler<TEventArgs>> unregisterHandler, Func<TEventArgs, bool> condition)
        {
            EventHandler<TEventArgs>? eventHandler = null;
            return new EventWaiter<TEventArgs>(args =>
            {
                // The argument-free set-up wrapper leaves EventWaiterArgs at its initial values,
                // and a null setUpAction throws when set-up runs.
                setUpAction();
            }, handler =>
            {
                registerHandler(eventHandler = handler);
            }, () =>
            {
                unregisterHandler(eventHandler);
            }, condition);
        }

        /// <summary>
        /// Create an event waiter
        /// </summary>
        /// <typeparam name="TEventArgs">Event arguments type of event to wait for.</typeparam>
        /// <param name="setUpAction">Any action to setup before <see cref="IEventWaiter{TEventArgs}.SetUpAndWait"/> can be called.</param>
        /// <param name="registerHandler">
        ///     Action that registers an event handler.
        ///     A common implementation may look like: <code>handler => instance.Event += handler</code>
        /// </param>
        /// <param name="unregisterHandler">
        ///     Action that unregisters an event handler.
        ///     A common implementation may look like: <code>handler => instance.Event -= handler</code>
        /// </param>
        /// <param name="condition">
        ///     Condition used to satisfy event waiter.
        /// </param>
        /// <returns>Event waiter.</returns>
        public static IEventWaiter<TEventArgs> Create<TEventArgs>(Action setUpAction, Action<EventHandler<TEventArgs>> registerHandler, Action<EventHandler<TEventArgs>> unregisterHandler, Func<bool> condition)
        {
            EventHandler<TEventArgs>? eventHandler = null;
            // Argument-free set-up combined with a Func<bool> condition, so a null condition
            // throws on the first event.
            return new EventWaiter<TEventArgs>(args =>
            {
                setUpAction();
            }, handler =>
            {
                registerHandler(eventHandler = handler);
            }, () =>
            {
                unregisterHandler(eventHandler);
            }, args => condition());
        }

        /// <summary>
        /// Create an event waiter
        /// </summary>
        /// <typeparam name="TEventArgs">Event arguments type of event to wait for.</typeparam>
        /// <param name="setUpAction">Any action to setup before <see cref="IEventWaiter{TEventArgs}.SetUpAndWait"/> can be called.</param>
        /// <param name="registerHandler">
        ///     Action that registers an event handler.
        ///     A common implementation may look like: <code>handler => instance.Event += handler</code>
        /// </param>
        /// <param name="unregisterHandler">
        ///     Action that unregisters an event handler.
        ///     A common implementation may look like: <code>handler => instance.Event -= handler</code>
        /// </param>
        /// <param name="notification">Method that is called upon receiving an event.</param>
        /// <returns>Event waiter.</returns>
        public static IEventWaiter<TEventArgs> Create<TEventArgs>(Action setUpAction, Action<EventHandler<TEventArgs>> registerHandler, Action<EventHandler<TEventArgs>> unregisterHandler,
            Action<TEventArgs> notification)
        {
            EventHandler<TEventArgs>? eventHandler = null;
            return new EventWaiter<TEventArgs>(args =>
            {
                // Argument-free set-up wrapper followed by a notification that ends the wait on
                // the first event.
                setUpAction();
            }, handler =>
            {
                registerHandler(eventHandler = handler);
            }, () =>
            {
                unregisterHandler(eventHandler);
            }, args =>
            {
                notification(args);
                return true;
            });
        }

        /// <summary>
        /// Create an event waiter
        /// </summary>
        /// <typeparam name="TEventArgs">Event arguments type of event to wait for.</typeparam>
        /// <param name="setUpAction">Any action to setup before <see cref="IEventWaiter{TEventArgs}.SetUpAndWait"/> can be called.</param>
        /// <param name="registerHandler">
        ///     Action that registers an event handler.
        ///     A common implementation may look like: <code>handler => instance.Event += handler</code>
        /// </param>
        /// <param name="unregisterHandler">
        ///     Action that unregisters an event handler.
        ///     A common implementation may look like: <code>handler => instance.Event -= handler</code>
        /// </param>
        /// <param name="notification">Method that is called upon receiving an event.</param>
        /// <returns>Event waiter.</returns>
        public static IEventWaiter<TEventArgs> Create<TEventArgs>(Action setUpAction,
            Action<EventHandler<TEventArgs>> registerHandler, Action<EventHandler<TEventArgs>> unregisterHandler, Action notification)
        {
            EventHandler<TEventArgs>? eventHandler = null;
            return new EventWaiter<TEventArgs>(args =>
            {
                // Argument-free set-up wrapper followed by an argument-free notification on the
                // first event.
                setUpAction();
            }, handler =>
            {
                registerHandler(eventHandler = handler);
            }, () =>
            {
                unregisterHandler(eventHandler);
            }, args =>
            {
                notification();
                return true;
            });
        }

        /// <summary>
        /// Create an event waiter
        /// </summary>
        /// <typeparam name="TEventArgs">Event arguments type of event to wait for.</typeparam>
        /// <param name="setUpAction">Any action to setup before <see cref="IEventWaiter{TEventArgs}.SetUpAndWait"/> can be called.</param>
        /// <param name="registerHandler">
        ///     Action that registers an event handler.
        ///     A common implementation may look like: <code>handler => instance.Event += handler</code>
        /// </param>
        /// <param name="unregisterHandler">
        ///     Action that unregisters an event handler.
        ///     A common implementation may look like: <code>handler => instance.Event -= handler</code>
        /// </param>
        /// <returns>Event waiter.</returns>
        public static IEventWaiter<TEventArgs> Create<TEventArgs>(Action setUpAction, Action<EventHandler<TEventArgs>> registerHandler, Action<EventHandler<TEventArgs>> unregisterHandler)
        {
            EventHandler<TEventArgs>? eventHandler = null;
            return new EventWaiter<TEventArgs>(args =>
            {
                // Argument-free set-up wrapper with no condition, so any event ends the wait.
                setUpAction();
            }, handler =>
            {
                registerHandler(eventHandler = handler);
            }, () =>
            {
                unregisterHandler(eventHandler);
            });
        }

        /// <summary>
        /// Create an event waiter
        /// </summary>
        /// <typeparam name="TEventArgs">Event arguments type of event to wait for.</typeparam>
        /// <param name="registerHandler">
        ///     Action that registers an event handler.
        ///     A common implementation may look like: <code>handler => instance.Event += handler</code>
        /// </param>
        /// <param name="unregisterHandler">
        ///     Action that unregisters an event handler.
        ///     A common implementation may look like: <code>handler => instance.Event -= handler</code>
        /// </param>
        /// <param name="condition">
        ///     Condition used to satisfy event waiter.
        ///     If <see langword="null"/> then condition is true.
        /// </param>
        /// <returns>Event waiter.</returns>
        public static IEventWaiter<TEventArgs> Create<TEventArgs>(Action<EventHandler<TEventArgs>> registerHandler, Action<EventHandler<TEventArgs>> unregisterHandler, Func<TEventArgs, bool> condition)
        {
            EventHandler<TEventArgs>? eventHandler = null;
            // With no set-up step, only an event raised on another thread can end the wait.
            return new EventWaiter<TEventArgs>(null, handler =>
            {
                registerHandler(eventHandler = handler);
            }, () =>
            {
                unregisterHandler(eventHandler);
            }, condition);
        }

        /// <summary>
        /// Create an event waiter
        /// </summary>
        /// <typeparam name="TEventArgs">Event arguments type of event to wait for.</typeparam>
        /// <param name="registerHandler">
        ///     Action that registers an event handler.
        ///     A common implementation may look like: <code>handler => instance.Event += handler</code>
        /// </param>
        /// <param name="unregisterHandler">
        ///     Action that unregisters an event handler.
        ///     A common implementation may look like: <code>handler => instance.Event -= handler</code>
        /// </param>
        /// <param name="condition">
        ///     Condition used to satisfy event waiter.
        /// </param>
        /// <returns>Event waiter.</returns>
        public static IEventWaiter<TEventArgs> Create<TEventArgs>(Action<EventHandler<TEventArgs>> registerHandler, Action<EventHandler<TEventArgs>> unregisterHandler, Func<bool> condition)
        {
            EventHandler<TEventArgs>? eventHandler = null;
            // With no set-up step, a null condition in this Func<bool> overload throws on the
            // first event.
            return new EventWaiter<TEventArgs>(null, handler =>
            {
                registerHandler(eventHandler = handler);
            }, () =>
            {
                unregisterHandler(eventHandler);
            }, args => condition());
        }

        /// <summary>
        /// Create an event waiter
        /// </summary>
        /// <typeparam name="TEventArgs">Event arguments type of event to wait for.</typeparam>
        /// <param name="registerHandler">
        ///     Action that registers an event handler.
        ///     A common implementation may look like: <code>handler => instance.Event += handler</code>
        /// </param>
        /// <param name="unregisterHandler">
        ///     Action that unregisters an event handler.
        ///     A common implementation may look like: <code>handler => instance.Event -= handler</code>
        /// </param>
        /// <param name="notification">Method that is called upon receiving an event.</param>
        /// <returns>Event waiter.</returns>
        public static IEventWaiter<TEventArgs> Create<TEventArgs>(Action<EventHandler<TEventArgs>> registerHandler, Action<EventHandler<TEventArgs>> unregisterHandler,
            Action<TEventArgs> notification)
        {
            EventHandler<TEventArgs>? eventHandler = null;
            // With no set-up step, the notification runs on the first event raised on another
            // thread, and that event ends the wait.
            return new EventWaiter<TEventArgs>(null, handler =>
            {
                registerHandler(eventHandler = handler);
            }, () =>
            {
                unregisterHandler(eventHandler);
            }, args =>
            {
                notification(args);
                return true;
            });
        }

        /// <summary>
        /// Create an event waiter
        /// </summary>
        /// <typeparam name="TEventArgs">Event arguments type of event to wait for.</typeparam>
        /// <param name="registerHandler">
        ///     Action that registers an event handler.
        ///     A common implementation may look like: <code>handler => instance.Event += handler</code>
        /// </param>
        /// <param name="unregisterHandler">
        ///     Action that unregisters an event handler.
        ///     A common implementation may look like: <code>handler => instance.Event -= handler</code>
        /// </param>
        /// <param name="notification">Method that is called upon receiving an event.</param>
        /// <returns>Event waiter.</returns>
        public static IEventWaiter<TEventArgs> Create<TEventArgs>(Action<EventHandler<TEventArgs>> registerHandler,
            Action<EventHandler<TEventArgs>> unregisterHandler, Action notification)
        {
            EventHandler<TEventArgs>? eventHandler = null;
            // With no set-up step, the argument-free notification runs on the first event raised
            // on another thread.
            return new EventWaiter<TEventArgs>(null, handler =>
            {
                registerHandler(eventHandler = handler);
            }, () =>
            {
                unregisterHandler(eventHandler);
            }, args =>
            {
                notification();
                return true;
            });
        }

        /// <summary>
        /// Create an event waiter
        /// </summary>
        /// <typeparam name="TEventArgs">Event arguments type of event to wait for.</typeparam>
        /// <param name="registerHandler">
        ///     Action that registers an event handler.
        ///     A common implementation may look like: <code>handler => instance.Event += handler</code>
        /// </param>
        /// <param name="unregisterHandler">
        ///     Action that unregisters an event handler.
        ///     A common implementation may look like: <code>handler => instance.Event -= handler</code>
        /// </param>
        /// <returns>Event waiter.</returns>
        public static IEventWaiter<TEventArgs> Create<TEventArgs>(Action<EventHandler<TEventArgs>> registerHandler, Action<EventHandler<TEventArgs>> unregisterHandler)
        {
            EventHandler<TEventArgs>? eventHandler = null;
            // With no set-up step and no condition, the first event raised on another thread ends
            // the wait.
            return new EventWaiter<TEventArgs>(null, handler =>
            {
                registerHandler(eventHandler = handler);
            }, () =>
            {
                unregisterHandler(eventHandler);
            });
        }

        /// <summary>
        /// Create an event waiter specifically for <see cref="INotifyPropertyChanged.PropertyChanged"/> event.
        /// </summary>
        /// <param name="setUpAction">Any action to setup before <see cref="IEventWaiter{TEventArgs}.SetUpAndWait"/> can be called.</param>
        /// <param name="registerHandler">
        ///     Action that registers an event handler.
        ///     A common implementation may look like: <code>handler => instance.Event += handler</code>
        /// </param>
        /// <param name="unregisterHandler">
        ///     Action that unregisters an event handler.
        ///     A common implementation may look like: <code>handler => instance.Event -= handler</code>
        /// </param>
        /// <param name="condition">
        ///     Condition used to satisfy event waiter.
        ///     If <see langword="null"/> then condition is true.
        /// </param>
        /// <returns>Event waiter.</returns>
        public static IEventWaiter<PropertyChangedEventArgs> Create(Action<EventWaiterArgs> setUpAction, Action<PropertyChangedEventHandler> registerHandler,
            Action<PropertyChangedEventHandler> unregisterHandler, Func<PropertyChangedEventArgs, bool> condition)
        {
            PropertyChangedEventHandler? eventHandler = null;
            return new EventWaiter<PropertyChangedEventArgs>(setUpAction, hander =>
            {
                // PropertyChangedEventHandler is a separate delegate type from
                // EventHandler<PropertyChangedEventArgs>, so the waiter's handler is wrapped. The
                // wrapper is stored for removal, as in the EventHandler overloads.
                registerHandler(eventHandler = (sender, args) => hander(sender, args));
            }, () =>
            {
                // Removes the stored wrapper, not the waiter's own handler, which was never
                // attached to the event.
                unregisterHandler(eventHandler);
            }, condition);
        }

        /// <summary>
        /// Create an event waiter specifically for <see cref="INotifyPropertyChanged.PropertyChanged"/> event.
        /// </summary>
        /// <param name="setUpAction">Any action to setup before <see cref="IEventWaiter{TEventArgs}.SetUpAndWait"/> can be called.</param>
        /// <param name="registerHandler">
        ///     Action that registers an event handler.
        ///     A common implementation may look like: <code>handler => instance.Event += handler</code>
        /// </param>
        /// <param name="unregisterHandler">
        ///     Action that unregisters an event handler.
        ///     A common implementation may look like: <code>handler => instance.Event -= handler</code>
        /// </param>
        /// <param name="condition">
        ///     Condition used to satisfy event waiter.
        /// </param>
        /// <returns>Event waiter.</returns>
        public static IEventWaiter<PropertyChangedEventArgs> Create(Action<EventWaiterArgs> setUpAction, Action<PropertyChangedEventHandler> registerHandler,
            Action<PropertyChangedEventHandler> unregisterHandler, Func<bool> condition)
        {
            // A null condition in this Func<bool> overload throws on the first PropertyChanged
            // event rather than counting as true.
            PropertyChangedEventHandler? eventHandler = null;
            return new EventWaiter<PropertyChangedEventArgs>(setUpAction, hander =>
            {
                registerHandler(eventHandler = (sender, args) => hander(sender, args));
            }, () =>
            {
                unregisterHandler(eventHandler);
            }, args => condition());
        }

        /// <summary>
        /// Create an event waiter specifically for <see cref="INotifyPropertyChanged.PropertyChanged"/> event.
        /// </summary>
        /// <param name="setUpAction">Any action to setup before <see cref="IEventWaiter{TEventArgs}.SetUpAndWait"/> can be called.</param>
        /// <param name="registerHandler">
        ///     Action that registers an event handler.
        ///     A common implementation may look like: <code>handler => instance.Event += handler</code>
        /// </param>
        /// <param name="unregisterHandler">
        ///     Action that unregisters an event handler.
        ///     A common implementation may look like: <code>handler => instance.Event -= handler</code>
        /// </param>
        /// <param name="notification">Method that is called upon receiving an event.</param>
        /// <returns>Event waiter.</returns>
        public static IEventWaiter<PropertyChangedEventArgs> Create(Action<EventWaiterArgs> setUpAction, Action<PropertyChangedEventHandler> registerHandler, Action<PropertyChangedEventHandler> unregisterHandler,
            Action<PropertyChangedEventArgs> notification)
        {
            PropertyChangedEventHandler? eventHandler = null;
            return new EventWaiter<PropertyChangedEventArgs>(setUpAction, hander =>
            {
                registerHandler(eventHandler = (sender, args) => hander(sender, args));
            }, () =>
            {
                unregisterHandler(eventHandler);
            }, args =>
            {
                // The notification runs for each PropertyChanged event, and the first one ends the
                // wait.
                notification(args);
                return true;
            });
        }

        /// <summary>
        /// Create an event waiter specifically for <see cref="INotifyPropertyChanged.PropertyChanged"/> event.
        /// </summary>
        /// <param name="setUpAction">Any action to setup before <see cref="IEventWaiter{TEventArgs}.SetUpAndWait"/> can be called.</param>
        /// <param name="registerHandler">
        ///     Action that registers an event handler.
        ///     A common implementation may look like: <code>handler => instance.Event += handler</code>
        /// </param>
        /// <param name="unregisterHandler">
        ///     Action that unregisters an event handler.
        ///     A common implementation may look like: <code>handler => instance.Event -= handler</code>
        /// </param>
        /// <param name="notification">Method that is called upon receiving an event.</param>
        /// <returns>Event waiter.</returns>
        public static IEventWaiter<PropertyChangedEventArgs> Create(Action<EventWaiterArgs> setUpAction, Action<PropertyChangedEventHandler> registerHandler, Action<PropertyChangedEventHandler> unregisterHandler,
            Action notification)
        {
            PropertyChangedEventHandler? eventHandler = null;
            return new EventWaiter<PropertyChangedEventArgs>(setUpAction, hander =>
            {
                registerHandler(eventHandler = (sender, args) => hander(sender, args));
            }, () =>
            {
                unregisterHandler(eventHandler);
            }, args =>
            {
                // The argument-free notification runs on the first PropertyChanged event, which
                // ends the wait.
                notification();
                return true;
            });
        }

        /// <summary>
        /// Create an event waiter specifically for <see cref="INotifyPropertyChanged.PropertyChanged"/> event.
        /// </summary>
        /// <param name="setUpAction">Any action to setup before <see cref="IEventWaiter{TEventArgs}.SetUpAndWait"/> can be called.</param>
        /// <param name="registerHandler">
        ///     Action that registers an event handler.
        ///     A common implementation may look like: <code>handler => instance.Event += handler</code>
        /// </param>
        /// <param name="unregisterHandler">
        ///     Action that unregisters an event handler.
        ///     A common implementation may look like: <code>handler => instance.Event -= handler</code>
        /// </param>
        /// <returns>Event waiter.</returns>
        public static IEventWaiter<PropertyChangedEventArgs> Create(Action<EventWaiterArgs> setUpAction, Action<PropertyChangedEventHandler> registerHandler, Action<PropertyChangedEventHandler> unregisterHandler)
        {
            PropertyChangedEventHandler? eventHandler = null;
            // With no condition, any PropertyChanged event ends the wait, whatever property it
            // names.
            return new EventWaiter<PropertyChangedEventArgs>(setUpAction, hander =>
            {
                registerHandler(eventHandler = (sender, args) => hander(sender, args));
            }, () =>
            {
                unregisterHandler(eventHandler);
            });
        }

        /// <summary>
        /// Create an event waiter specifically for <see cref="INotifyPropertyChanged.PropertyChanged"/> event.
        /// </summary>
        /// <param name="setUpAction">Any action to setup before <see cref="IEventWaiter{TEventArgs}.SetUpAndWait"/> can be called.</param>
        /// <param name="registerHandler">
        ///     Action that registers an event handler.
        ///     A common implementation may look like: <code>handler => instance.Event += handler</code>
        /// </param>
        /// <param name="unregisterHandler">
        ///     Action that unregisters an event handler.
        ///     A common implementation may look like: <code>handler => instance.Event -= handler</code>
        /// </param>
        /// <param name="condition">
        ///     Condition used to satisfy event waiter.
        ///     If <see langword="null"/> then condition is true.
        /// </param>
        /// <returns>Event waiter.</returns>
        public static IEventWaiter<PropertyChangedEventArgs> Create(Action setUpAction, Action<PropertyChangedEventHandler> registerHandler, Action<PropertyChangedEventHandler> unregisterHandler,
            Func<PropertyChangedEventArgs, bool> condition)
        {
            PropertyChangedEventHandler? eventHandler = null;
            return new EventWaiter<PropertyChangedEventArgs>(args =>
            {
                // The argument-free set-up wrapper leaves EventWaiterArgs at its initial values,
                // and a null setUpAction throws when set-up runs.
                setUpAction();
            }, hander =>
            {
                registerHandler(eventHandler = (sender, args) => hander(sender, args));
            }, () =>
            {
                unregisterHandler(eventHandler);
            }, condition);
        }

        /// <summary>
        /// Create an event waiter specifically for <see cref="INotifyPropertyChanged.PropertyChanged"/> event.
        /// </summary>
        /// <param name="setUpAction">Any action to setup before <see cref="IEventWaiter{TEventArgs}.SetUpAndWait"/> can be called.</param>
        /// <param name="registerHandler">
        ///     Action that registers an event handler.
        ///     A common implementation may look like: <code>handler => instance.Event += handler</code>
        /// </param>
        /// <param name="unregisterHandler">
        ///     Action that unregisters an event handler.
        ///     A common implementation may look like: <code>handler => instance.Event -= handler</code>
        /// </param>
        /// <param name="condition">
        ///     Condition used to satisfy event waiter.
        /// </param>
        /// <returns>Event waiter.</returns>
        public static IEventWaiter<PropertyChangedEventArgs> Create(Action setUpAction, Action<PropertyChangedEventHandler> registerHandler, Action<PropertyChangedEventHandler> unregisterHandler,
            Func<bool> condition)
        {
            // Argument-free set-up combined with a Func<bool> condition, so a null condition
            // throws on the first event.
            PropertyChangedEventHandler? eventHandler = null;
            return new EventWaiter<PropertyChangedEventArgs>(args =>
            {
                setUpAction();
            }, hander =>
            {
                registerHandler(eventHandler = (sender, args) => hander(sender, args));
            }, () =>
            {
                unregisterHandler(eventHandler);
            }, args => condition());
        }

        /// <summary>
        /// Create an event waiter specifically for <see cref="INotifyPropertyChanged.PropertyChanged"/> event.
        /// </summary>
        /// <param name="setUpAction">Any action to setup before <see cref="IEventWaiter{TEventArgs}.SetUpAndWait"/> can be called.</param>
        /// <param name="registerHandler">
        ///     Action that registers an event handler.
        ///     A common implementation may look like: <code>handler => instance.Event += handler</code>
        /// </param>
        /// <param name="unregisterHandler">
        ///     Action that unregisters an event handler.
        ///     A common implementation may look like: <code>handler => instance.Event -= handler</code>
        /// </param>
        /// <param name="notification">Method that is called upon receiving an event.</param>
        /// <returns>Event waiter.</returns>
        public static IEventWaiter<PropertyChangedEventArgs> Create(Action setUpAction, Action<PropertyChangedEventHandler> registerHandler, Action<PropertyChangedEventHandler> unregisterHandler,
            Action<PropertyChangedEventArgs> notification)
        {
            PropertyChangedEventHandler? eventHandler = null;
            return new EventWaiter<PropertyChangedEventArgs>(args =>
            {
                // Argument-free set-up wrapper followed by a notification that ends the wait on
                // the first event.
                setUpAction();
            }, hander =>
            {
                registerHandler(eventHandler = (sender, args) => hander(sender, args));
            }, () =>
            {
                unregisterHandler(eventHandler);
            }, args =>
            {
                notification(args);
                return true;
            });
        }

        /// <summary>
        /// Create an event waiter specifically for <see cref="INotifyPropertyChanged.PropertyChanged"/> event.
        /// </summary>
        /// <param name="setUpAction">Any action to setup before <see cref="IEventWaiter{TEventArgs}.SetUpAndWait"/> can be called.</param>
        /// <param name="registerHandler">
        ///     Action that registers an event handler.
        ///     A common implementation may look like: <code>handler => instance.Event += handler</code>
        /// </param>
        /// <param name="unregisterHandler">
        ///     Action that unregisters an event handler.
        ///     A common implementation may look like: <code>handler => instance.Event -= handler</code>
        /// </param>
        /// <param name="notification">Method that is called upon receiving an event.</param>
        /// <returns>Event waiter.</returns>
        public static IEventWaiter<PropertyChangedEventArgs> Create(Action setUpAction,
            Action<PropertyChangedEventHandler> registerHandler, Action<PropertyChangedEventHandler> unregisterHandler, Action notification)
        {
            PropertyChangedEventHandler? eventHandler = null;
            return new EventWaiter<PropertyChangedEventArgs>(args =>
            {
                // Argument-free set-up wrapper followed by an argument-free notification on the
                // first event.
                setUpAction();
            }, hander =>
            {
                registerHandler(eventHandler = (sender, args) => hander(sender, args));
            }, () =>
            {
                unregisterHandler(eventHandler);
            }, args =>
            {
                notification();
                return true;
            });
        }

        /// <summary>
        /// Create an event waiter specifically for <see cref="INotifyPropertyChanged.PropertyChanged"/> event.
        /// </summary>
        /// <param name="setUpAction">Any action to setup before <see cref="IEventWaiter{TEventArgs}.SetUpAndWait"/> can be called.</param>
        /// <param name="registerHandler">
        ///     Action that registers an event handler.
        ///     A common implementation may look like: <code>handler => instance.Event += handler</code>
        /// </param>
        /// <param name="unregisterHandler">
        ///     Action that unregisters an event handler.
        ///     A common implementation may look like: <code>handler => instance.Event -= handler</code>
        /// </param>
        /// <returns>Event waiter.</returns>
        public static IEventWaiter<PropertyChangedEventArgs> Create(Action setUpAction, Action<PropertyChangedEventHandler> registerHandler, Action<PropertyChangedEventHandler> unregisterHandler)
        {
            PropertyChangedEventHandler? eventHandler = null;
            return new EventWaiter<PropertyChangedEventArgs>(args =>
            {
                setUpAction();
            }, handler =>
            {
                // With no condition, any PropertyChanged event ends the wait, whatever property it
                // names.
                registerHandler(eventHandler = (sender, args) => handler(sender, args));
            }, () =>
            {
                unregisterHandler(eventHandler);
            });
        }

        /// <summary>
        /// Create an event waiter specifically for <see cref="INotifyPropertyChanged.PropertyChanged"/> event.
        /// </summary>
        /// <param name="registerHandler">
        ///     Action that registers an event handler.
        ///     A common implementation may look like: <code>handler => instance.Event += handler</code>
        /// </param>
        /// <param name="unregisterHandler">
        ///     Action that unregisters an event handler.
        ///     A common implementation may look like: <code>handler => instance.Event -= handler</code>
        /// </param>
        /// <param name="condition">
        ///     Condition used to satisfy event waiter.
        ///     If <see langword="null"/> then condition is true.
        /// </param>
        /// <returns>Event waiter.</returns>
        public static IEventWaiter<PropertyChangedEventArgs> Create(Action<PropertyChangedEventHandler> registerHandler, Action<PropertyChangedEventHandler> unregisterHandler,
            Func<PropertyChangedEventArgs, bool> condition)
        {
            PropertyChangedEventHandler? eventHandler = null;
            // With no set-up step, only a PropertyChanged event raised on another thread can end
            // the wait.
            return new EventWaiter<PropertyChangedEventArgs>(null, hander =>
            {
                registerHandler(eventHandler = (sender, args) => hander(sender, args));
            }, () =>
            {
                unregisterHandler(eventHandler);
            }, condition);
        }

        /// <summary>
        /// Create an event waiter specifically for <see cref="INotifyPropertyChanged.PropertyChanged"/> event.
        /// </summary>
        /// <param name="registerHandler">
        ///     Action that registers an event handler.
        ///     A common implementation may look like: <code>handler => instance.Event += handler</code>
        /// </param>
        /// <param name="unregisterHandler">
        ///     Action that unregisters an event handler.
        ///     A common implementation may look like: <code>handler => instance.Event -= handler</code>
        /// </param>
        /// <param name="condition">
        ///     Condition used to satisfy event waiter.
        /// </param>
        /// <returns>Event waiter.</returns>
        public static IEventWaiter<PropertyChangedEventArgs> Create(Action<PropertyChangedEventHandler> registerHandler, Action<PropertyChangedEventHandler> unregisterHandler,
            Func<bool> condition)
        {
            // With no set-up step, a null condition in this Func<bool> overload throws on the
            // first event.
            PropertyChangedEventHandler? eventHandler = null;
            return new EventWaiter<PropertyChangedEventArgs>(null, hander =>
            {
                registerHandler(eventHandler = (sender, args) => hander(sender, args));
            }, () =>
            {
                unregisterHandler(eventHandler);
            }, args => condition());
        }

        /// <summary>
        /// Create an event waiter specifically for <see cref="INotifyPropertyChanged.PropertyChanged"/> event.
        /// </summary>
        /// <param name="registerHandler">
        ///     Action that registers an event handler.
        ///     A common implementation may look like: <code>handler => instance.Event += handler</code>
        /// </param>
        /// <param name="unregisterHandler">
        ///     Action that unregisters an event handler.
        ///     A common implementation may look like: <code>handler => instance.Event -= handler</code>
        /// </param>
        /// <param name="notification">Method that is called upon receiving an event.</param>
        /// <returns>Event waiter.</returns>
        public static IEventWaiter<PropertyChangedEventArgs> Create(Action<PropertyChangedEventHandler> registerHandler, Action<PropertyChangedEventHandler> unregisterHandler,
            Action<PropertyChangedEventArgs> notification)
        {
            PropertyChangedEventHandler? eventHandler = null;
            // With no set-up step, the notification runs on the first PropertyChanged event raised
            // on another thread.
            return new EventWaiter<PropertyChangedEventArgs>(null, hander =>
            {
                registerHandler(eventHandler = (sender, args) => hander(sender, args));
            }, () =>
            {
                unregisterHandler(eventHandler);
            }, args =>
            {
                notification(args);
                return true;
            });
        }

        /// <summary>
        /// Create an event waiter specifically for <see cref="INotifyPropertyChanged.PropertyChanged"/> event.
        /// </summary>
        /// <param name="registerHandler">
        ///     Action that registers an event handler.
        ///     A common implementation may look like: <code>handler => instance.Event += handler</code>
        /// </param>
        /// <param name="unregisterHandler">
        ///     Action that unregisters an event handler.
        ///     A common implementation may look like: <code>handler => instance.Event -= handler</code>
        /// </param>
        /// <param name="notification">Method that is called upon receiving an event.</param>
        /// <returns>Event waiter.</returns>
        public static IEventWaiter<PropertyChangedEventArgs> Create(Action<PropertyChangedEventHandler> registerHandler,
            Action<PropertyChangedEventHandler> unregisterHandler, Action notification)
        {
            PropertyChangedEventHandler? eventHandler = null;
            // With no set-up step, the argument-free notification runs on the first event raised
            // on another thread.
            return new EventWaiter<PropertyChangedEventArgs>(null, hander =>
            {
                registerHandler(eventHandler = (sender, args) => hander(sender, args));
            }, () =>
            {
                unregisterHandler(eventHandler);
            }, args =>
            {
                notification();
                return true;
            });
        }

        /// <summary>
        /// Create an event waiter specifically for <see cref="INotifyPropertyChanged.PropertyChanged"/> event.
        /// </summary>
        /// <param name="registerHandler">
        ///     Action that registers an event handler.
        ///     A common implementation may look like: <code>handler => instance.Event += handler</code>
        /// </param>
        /// <param name="unregisterHandler">
        ///     Action that unregisters an event handler.
        ///     A common implementation may look like: <code>handler => instance.Event -= handler</code>
        /// </param>
        /// <returns>Event waiter.</returns>
        public static IEventWaiter<PropertyChangedEventArgs> Create(Action<PropertyChangedEventHandler> registerHandler, Action<PropertyChangedEventHandler> unregisterHandler)
        {
            PropertyChangedEventHandler? eventHandler = null;
            // With no set-up step and no condition, the first PropertyChanged event from another
            // thread ends the wait.
            return new EventWaiter<PropertyChangedEventArgs>(null, hander =>
            {
                registerHandler(eventHandler = (sender, args) => hander(sender, args));
            }, () =>
            {
                unregisterHandler(eventHandler);
            });
        }

        /// <summary>
        /// Test entry point that builds the private EventWaiter directly, with an unregister action
        /// that takes no handler and a substitute reset event factory. No wrapper delegate is
        /// stored here, so the supplied registerHandler and unregisterHandler must agree on the
        /// handler instance themselves.
        /// </summary>
        internal static IEventWaiter<TEventArgs> CreateForTest<TEventArgs>(Action<EventWaiterArgs> setUpAction, Action<EventHandler<TEventArgs>> registerHandler,
            Action unregisterHandler, Func<TEventArgs, bool> condition, Func<ISafeResetEvent> resetEventFactory) => new
            EventWaiter<TEventArgs>(setUpAction, registerHandler, unregisterHandler, condition, resetEventFactory);

        /// <summary>
        /// Registers a handler, runs the set-up step, waits for an event that satisfies the
        /// condition, and always unregisters. One instance may serve several sequential calls,
        /// since each call creates its own reset event, arguments and result.
        /// </summary>
        private class EventWaiter<TEventArgs> : IEventWaiter<TEventArgs>
        {
            /// <summary>
            /// setUpAction and condition may be null. registerHandler and unregisterHandler are
            /// called on every SetUpAndWait without a null check.
            /// </summary>
            private readonly Action<EventWaiterArgs> setUpAction;
            private readonly Action<EventHandler<TEventArgs>> registerHandler;
            private readonly Action unregisterHandler;
            private readonly Func<TEventArgs, bool> condition;
            private readonly Func<ISafeResetEvent> resetEventFactory;

            /// <summary>
            /// The reset event factory is a parameter so a test can supply its own ISafeResetEvent.
            /// The other constructor passes DefaultResetEventFactory.
            /// </summary>
            public EventWaiter(Action<EventWaiterArgs> setUpAction, Action<EventHandler<TEventArgs>> registerHandler, Action unregisterHandler,
                Func<TEventArgs, bool> condition, Func<ISafeResetEvent> resetEventFactory)
            {
                this.setUpAction = setUpAction;
                this.registerHandler = registerHandler;
                this.unregisterHandler = unregisterHandler;
                this.condition = condition;
                this.resetEventFactory = resetEventFactory;
            }

            /// <summary>
            /// The factory methods use this constructor. The null-forgiving operator lets a null
            /// condition through on purpose, and SetUpAndWait treats null as always satisfied.
            /// </summary>
            public EventWaiter(Action<EventWaiterArgs> setUpAction, Action<EventHandler<TEventArgs>> registerHandler, Action unregisterHandler,
                Func<TEventArgs, bool>? condition = null) : this(setUpAction, registerHandler, unregisterHandler, condition!, DefaultResetEventFactory)
            {
            }

            public EventWaiterResult<TEventArgs> SetUpAndWait(TimeSpan timeout, CancellationToken cancellationToken = default)
            {
                // Each call gets new arguments, so flags set by one set-up run do not carry into
                // the next call.
                EventWaiterArgs eventWaiterArgs = new EventWaiterArgs();
                // The requested timeout is kept on the result, so a caller can report it next to
                // TimedOut.
                EventWaiterResult<TEventArgs> result = new EventWaiterResult<TEventArgs> { Timeout = timeout };
                Exception? error = null;

                // Each call gets a new reset event, disposed when the call ends. A signal from one
                // call never carries into the next, so one waiter can be reused for sequential
                // calls.
                using (var eventRaised = resetEventFactory())
                {
                    // This handler runs on whichever thread raises the event, not necessarily the
                    // thread calling SetUpAndWait. The condition and notification therefore run on
                    // that thread as well, and result and error are shared between the two threads
                    // through this closure.
                    EventHandler<TEventArgs> eventHandler = (sender, eventArgs) =>
                    {
                        try
                        {
                            // A null condition means any event ends the wait. Otherwise the
                            // condition runs on each event until it returns true. Nothing here
                            // resets the signal, so later events that fail the condition do not
                            // undo it.
                            if (condition == null || condition(eventArgs))
                            {
                                // EventArgs is stored only for an event that satisfies the
                                // condition, so a rejected event never replaces it, and it stays
                                // unset after a timeout. A satisfying event raised after the wait
                                // ends but before the handler is unregistered overwrites it.
                                result.EventArgs = eventArgs;
                                eventRaised.Set();
                            }
                        }
                        catch(Exception e)
                        {
                            // An exception from the condition or notification is kept here rather
                            // than escaping into the code that raised the event. The reset event
                            // is then signalled, so the waiting thread wakes at once instead of
                            // sitting out the timeout. If several events fail, the last exception
                            // wins.
                            error = e;
                            eventRaised.Set();
                        }
                    };

                    try
                    {
                        // The handler is registered before the set-up step runs. An event that the
                        // set-up step itself triggers, even synchronously on this thread,
                        // therefore reaches the handler and signals eventRaised before the wait
                        // begins. If these two steps were swapped, such an event would be lost and
                        // the wait would run until its timeout.
                        registerHandler(eventHandler);
                        // A null set-up action is skipped. The arguments then keep the values a
                        // new EventWaiterArgs starts with, and those values decide below whether
                        // the call waits.
                        setUpAction?.Invoke(eventWaiterArgs);

                        result.SetUpSuccess = eventWaiterArgs.Success;
                        // The call waits only if the set-up step reported success and asked for a
                        // wait. Otherwise it returns at once, with SetUpSuccess copied from the
                        // arguments, TimedOut left as initialised, and no cancellation check.
                        if (result.SetUpSuccess && eventWaiterArgs.IsWaitingRequired)
                        {
                            if (timeout == Timeout.InfiniteTimeSpan)
                            {
                                // With an infinite timeout only the token can end the wait early,
                                // and TimedOut is always false. Wait blocks this thread. An event
                                // that can only be raised on this same thread outside the set-up
                                // step never arrives, so the call blocks until the token is
                                // cancelled.
                                eventRaised.Wait(cancellationToken);
                                result.TimedOut = false;
                            }
                            else
                            {
                                // Wait returning false means the timeout elapsed without a signal,
                                // which is recorded as TimedOut. A handler error signals too, so a
                                // failing handler ends the wait early and is rethrown below.
                                result.TimedOut = !eventRaised.Wait(timeout, cancellationToken);
                            }

                            if (error != null)
                            {
                                // This rethrows the handler's exception on the waiting thread with
                                // its original stack trace. It is checked before cancellation, so
                                // a handler failure is reported even when the token was also
                                // cancelled. It is only checked on the waiting path: when set-up
                                // fails or no wait is required, an exception the handler raised
                                // during set-up is dropped.
                                ExceptionDispatchInfo.Capture(error).Throw();
                            }

                            // If the token is cancelled by the time the wait returns, the call
                            // throws OperationCanceledException and returns no result, even when
                            // the event fired and the condition held.
                            cancellationToken.ThrowIfCancellationRequested();
                        }
                    }
                    finally
                    {
                        // This runs on every exit path: a normal wait, a timeout, a failed or
                        // throwing set-up step, cancellation, and a rethrown handler error. It
                        // also runs when registerHandler itself threw, so unregisterHandler must
                        // tolerate a handler that was never added. With a standard event, removing
                        // a delegate that is not attached does nothing. It sits inside the using
                        // block, so the handler is detached before eventRaised is disposed, and
                        // events raised after this point no longer reach the reset event.
                        unregisterHandler();
                    }
                }

                return result;
            }

            /// <summary>
            /// Every waiter built by the public factory methods gets its reset events from here.
            /// </summary>
            private static ISafeResetEvent DefaultResetEventFactory() => SafeResetEvent.ManualResetSlim(false);
        }
    }
}
