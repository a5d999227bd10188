/*
 * Wraps an event handler so that the event source does not keep the handler's target alive. The
 * wrapper holds the target weakly; when the event is raised after the target is gone, the wrapper
 * passes itself to the unregister action (which removes it from the event) instead of calling the
 * handler. Handlers without a target (static methods) are held as they are.
 */
using System;
using System.Reflection;
using System.Runtime.ExceptionServices;

namespace Zenlelio.Micro
{
    public static class WeakEventHandler
    {
        public static EventHandler Wrap(EventHandler handler, Action<EventHandler> unregister)
        {
            return Wrap<EventHandler>(handler, unregister);
        }

        public static EventHandler<TEventArgs> Wrap<TEventArgs>(EventHandler<TEventArgs> handler, Action<EventHandler<TEventArgs>> unregister)
        {
            return Wrap<EventHandler<TEventArgs>>(handler, unregister);
        }

        /// <summary>
        /// Wraps a handler of any event delegate type with the (sender, args) signature.
        /// </summary>
        public static TDelegate Wrap<TDelegate>(TDelegate handler, Action<TDelegate> unregister)
            where TDelegate : Delegate
        {
            if (handler == null)
            {
                throw new ArgumentNullException(nameof(handler));
            }

            if (handler.Target == null)
            {
                return handler;
            }

            Type argsType = typeof(TDelegate).GetMethod("Invoke").GetParameters()[1].ParameterType;
            Type relayType = typeof(Relay<,>).MakeGenericType(typeof(TDelegate), argsType);
            object relay = Activator.CreateInstance(relayType, handler, unregister);
            TDelegate wrapped = (TDelegate)(object)Delegate.CreateDelegate(typeof(TDelegate), relay, relayType.GetMethod("Invoke"));
            relayType.GetField("Wrapped").SetValue(relay, wrapped);
            return wrapped;
        }

        private sealed class Relay<TDelegate, TEventArgs>
            where TDelegate : Delegate
        {
            public TDelegate Wrapped;

            private readonly WeakReference target;
            private readonly MethodInfo method;
            private readonly Action<TDelegate> unregister;

            public Relay(TDelegate handler, Action<TDelegate> unregister)
            {
                this.target = new WeakReference(handler.Target);
                this.method = handler.Method;
                this.unregister = unregister;
            }

            public void Invoke(object sender, TEventArgs e)
            {
                object currentTarget = this.target.Target;
                if (currentTarget != null)
                {
                    try
                    {
                        this.method.Invoke(currentTarget, new object[] { sender, e });
                    }
                    catch (TargetInvocationException ex) when (ex.InnerException != null)
                    {
                        ExceptionDispatchInfo.Capture(ex.InnerException).Throw();
                    }
                }
                else if (this.unregister != null && this.Wrapped != null)
                {
                    this.unregister(this.Wrapped);
                }
            }
        }
    }
}
