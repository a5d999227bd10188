/*
 * Adapts a typed event handler to IWeakEventListener so it can be registered with weak event
 * managers; each event received is passed to the handler and reported as handled.
 */
using System;
using System.Windows;

namespace Zenlelio.Micro.Utilities
{
    public class WeakEventListener<TEventArgs> : IWeakEventListener where TEventArgs : EventArgs
    {

        private EventHandler<TEventArgs> realHander;

        public WeakEventListener(EventHandler<TEventArgs> handler)
        {
            if (handler == null)
            {
                throw new ArgumentNullException("handler");
            }

            this.realHander = handler;
        }

        bool IWeakEventListener.ReceiveWeakEvent(Type managerType, Object sender, EventArgs e)
        {
            // Throws InvalidCastException when the arguments are not TEventArgs.
            TEventArgs eArgs = (TEventArgs)e;
            realHander.Invoke(sender, eArgs);
            return true;
        }
    }
}
