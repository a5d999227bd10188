/*
 * Weak event manager for ICommand.CanExecuteChanged. Listeners are registered per command through
 * the static AddListener and RemoveListener on one manager instance that CurrentManager creates on
 * first use. For each command it listens to, StartListening creates a CommandProxy that subscribes
 * to the command and is tracked in a dictionary keyed by command reference. The proxy's event
 * calls back into the manager, which delivers it to that command's listeners with the command as
 * source. StopListening looks the proxy up, unhooks it and disposes it.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;

namespace Zenlelio.Micro.Utilities
{
    public class CommandCanExecuteChangedWeakEventManager : WeakEventManager
    {
        private Dictionary<ICommand, CommandProxy> proxies;

        private CommandCanExecuteChangedWeakEventManager()
        {
            // Commands are keyed by reference, so two command objects that override Equals to
            // compare equal still get separate proxies.
            this.proxies =
                new Dictionary<ICommand, CommandProxy>(new ICommandReferenceEqualityComparer());
        }

        private class ICommandReferenceEqualityComparer :
            IEqualityComparer<ICommand>
        {
            public bool Equals(ICommand x, ICommand y)
            {
                return Object.ReferenceEquals(x, y);
            }


            public int GetHashCode(ICommand obj)
            {
                return obj.GetHashCode();
            }
        }

        public static void AddListener(
               ICommand source,
                IWeakEventListener listener)
        {
            CurrentManager.ProtectedAddListener(source, listener);
        }

        public static void RemoveListener(
               ICommand source,
               IWeakEventListener listener)
        {
            CurrentManager.ProtectedRemoveListener(source, listener);
        }

        protected override void StartListening(object source)
        {
            ICommand command = (ICommand)source;
            CommandProxy proxy = new CommandProxy(command);
            // Dictionary.Add throws if the command already has a proxy, so each start for a
            // command needs a stop before the next one.
            RegisterProxy(proxy);

            proxy.CanExecuteChanged +=
                new EventHandler(OnCanExecuteChanged);
        }

        protected override void StopListening(object source)
        {
            ICommand command = (ICommand)source;
            // The indexer throws if the command was never registered. The proxy is disposed
            // here, so its handler is detached from the command.
            CommandProxy proxy = GetProxy(command);
            RemoveProxy(proxy);
            // A new delegate over the same method and target compares equal to the one added, so
            // this removes it.
            proxy.CanExecuteChanged -=
                new EventHandler(OnCanExecuteChanged);
            proxy.Dispose();
        }

        private static CommandCanExecuteChangedWeakEventManager CurrentManager
        {
            get
            {
                Type managerType = typeof(CommandCanExecuteChangedWeakEventManager);
                CommandCanExecuteChangedWeakEventManager manager =
                     (CommandCanExecuteChangedWeakEventManager)
                     GetCurrentManager(managerType);


                // Created and registered once; later calls get the same instance from
                // GetCurrentManager.
                if (manager == null)
                {
                    manager = new CommandCanExecuteChangedWeakEventManager();
                    SetCurrentManager(managerType, manager);
                }

                return manager;
            }
        }

        private CommandProxy GetProxy(ICommand command)
        {
            return this.proxies[command];
        }

        private void RegisterProxy(CommandProxy proxy)
        {
            this.proxies.Add(proxy.Command, proxy);
        }

        private void RemoveProxy(CommandProxy proxy)
        {
            this.proxies.Remove(proxy.Command);
        }

        private void OnCanExecuteChanged(object sender, EventArgs args)
        {
            // The proxy raises its event with itself as sender, so the command is recovered from
            // it and passed as the event source.
            CommandProxy proxy = (CommandProxy)sender;
            this.DeliverEvent(proxy.Command, args);
        }

        private class CommandProxy : IDisposable
        {
            /// <summary>
            /// Kept so Dispose removes exactly the delegate added in the constructor.
            /// </summary>
            private EventHandler canExecuteChangedHandler;

            public CommandProxy(ICommand command)
            {
                this.canExecuteChangedHandler = new EventHandler(this.OnCommandCanExecuteChanged);
                this.Command = command;
                // The command now holds a reference to the proxy until Dispose is called.
                this.Command.CanExecuteChanged += this.canExecuteChangedHandler;
            }

            public void Dispose()
            {
                this.Command.CanExecuteChanged -= this.canExecuteChangedHandler;
            }

            public ICommand Command
            {
                get;
                private set;
            }

            public event EventHandler CanExecuteChanged;

            private void OnCanExecuteChanged(object sender, EventArgs eventArgs)
            {
                if (this.CanExecuteChanged != null)
                {
                    this.CanExecuteChanged(this, eventArgs);
                }
            }

            private void OnCommandCanExecuteChanged(object sender, EventArgs args)
            {
                this.OnCanExecuteChanged(sender, args);
            }
        } // end of CommandProxy
    } // end of class
} // end of namespace
