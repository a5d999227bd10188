/*
 * Runs delegates on the main WPF dispatcher returned by MainDispatcher.Get, or inline when there
 * is none. Most members run the delegate at once when the caller already has dispatcher access and
 * otherwise marshal it. Invoke waits for the result, BeginInvoke and InvokeAsync queue the work
 * without waiting, and InvokeAlwaysAsync queues even from the dispatcher thread. Queued
 * InvokeAsync and InvokeAlwaysAsync work catches and logs its own exceptions.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using Microsoft.Extensions.Logging;
using Zenlelio.Micro.Diagnostics;
using Zenlelio.Micro.Utilities;

namespace Zenlelio.Micro
{
    public static class DispatchedAction
    {
        private static readonly ILogger Log = new Zenlelio.Micro.Diagnostics.Logger(typeof(DispatchedAction));

        /// <summary>
        /// Read afresh on every access, so each member follows whatever MainDispatcher.Get returns
        /// at that moment; null makes the members run delegates inline.
        /// </summary>
        public static Dispatcher? Dispatcher
        {
            [return: MaybeNull]
            get => MainDispatcher.Get();
        }

        /// <summary>
        /// False when no dispatcher is known.
        /// </summary>
        public static bool HasShutdownStarted => Dispatcher is not null && Dispatcher.HasShutdownStarted;

        /// <summary>
        /// True when there is no dispatcher or the caller is on its thread, the same condition
        /// under which Invoke runs a delegate inline.
        /// </summary>
        public static bool CheckDispatcherAccess()
        {
            if (Dispatcher is null)
            {
                return true;
            }
            else if (Dispatcher.CheckAccess())
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Off the dispatcher thread the call blocks until the dispatcher has run the action.
        /// </summary>
        public static void Invoke([DisallowNull] Action a)
        {
            if (Dispatcher is null || Dispatcher.CheckAccess())
            {
                a.Invoke();
            }
            else
            {
                Dispatcher.Invoke(a);
            }
        }

        /// <summary>
        /// On the dispatcher thread, or with no dispatcher, the action runs at once rather than
        /// being queued, so the caller cannot count on it running later.
        /// </summary>
        public static void BeginInvoke([DisallowNull] Action a)
        {
            if (Dispatcher is null || Dispatcher.CheckAccess())
            {
                a();
            }
            else
            {
#pragma warning disable CS0618
                Dispatcher.BeginInvoke(a);
#pragma warning restore CS0618
            }
        }

#pragma warning disable CS0618
        public static void BeginInvoke<TArg>([DisallowNull] Action<TArg> a, TArg arg)
        {
            if (Dispatcher is null || Dispatcher.CheckAccess())
            {
                a.Invoke(arg);
            }
            else
            {
                Dispatcher.BeginInvoke(a, arg);
            }
        }
#pragma warning restore CS0618

        /// <summary>
        /// The inline path uses DynamicInvoke, which wraps exceptions from the delegate in
        /// TargetInvocationException; the returned object is the delegate's result, null for a void
        /// delegate.
        /// </summary>
        public static object Invoke(Delegate method, params object[] args)
        {
            if (Dispatcher is null || Dispatcher.CheckAccess())
            {
                // Executing the delegate synchronously avoids the overhead of scheduling 
                // an operation on the Dispatcher queue.
                return method.DynamicInvoke(args);
            }

            return Dispatcher.Invoke(method, args);
        }

        public static void Invoke<TArg>([DisallowNull] Action<TArg> a, TArg arg)
        {
            if (Dispatcher is null || Dispatcher.CheckAccess())
            {
                // Executing the delegate synchronously avoids the overhead of scheduling 
                // an operation on the Dispatcher queue.
                a.Invoke(arg);
            }
            else
            {
                Dispatcher.Invoke(a, arg);
            }
        }

        /// <summary>
        /// Unlike InvokeAlwaysAsync, a caller with access runs the action inline, and its
        /// exceptions are not caught.
        /// </summary>
        public static void InvokeAsync([DisallowNull] Action a)
        {
            if (Dispatcher is null || Dispatcher.CheckAccess())
            {
                // Executing the delegate synchronously avoids the overhead of scheduling 
                // an operation on the Dispatcher queue.
                a.Invoke();
            }
            else
            {
                // The returned DispatcherOperation is not kept, so exceptions are caught and
                // logged here.
                Dispatcher.InvokeAsync(() =>
                {
                    try
                    {
                        a.Invoke();
                    }
                    catch (Exception exc)
                    {
                        Log.ErrorFormat("InvokeAsync(): Exception in asynchronous operation: {0}", exc);
                    }
                });
            }
        }

        /// <summary>
        /// Never runs inline while a dispatcher exists, even on the dispatcher thread, so the
        /// action runs after the current dispatcher work; without a dispatcher it runs at once and
        /// exceptions reach the caller.
        /// </summary>
        public static void InvokeAlwaysAsync([DisallowNull] Action a)
        {
            if (Dispatcher is null)
            {
                a();
            }
            else
            {
                Dispatcher.InvokeAsync(() =>
                {
                    try
                    {
                        a();
                    }
                    catch (Exception exc)
                    {
                        Log.ErrorFormat("InvokeAlwaysAsync(): Exception in asynchronous operation: {0}", exc);
                    }
                });
            }
        }

        /// <summary>
        /// Same as the parameterless form, with arg captured by the closure and the queued call
        /// given the requested priority.
        /// </summary>
        public static void InvokeAlwaysAsync<TArg>([DisallowNull] Action<TArg> a, TArg arg, DispatcherPriority priority)
        {
            if (Dispatcher is null)
            {
                a.Invoke(arg);
            }
            else
            {
                Dispatcher.InvokeAsync(() =>
                {
                    try
                    {
                        a.Invoke(arg);
                    }
                    catch (Exception exc)
                    {
                        Log.ErrorFormat("InvokeAlwaysAsync(): Exception in asynchronous operation: {0}", exc);
                    }
                }, priority);
            }
        }

        public static void InvokeAlwaysAsync([DisallowNull] Action a, DispatcherPriority priority)
        {
            if (Dispatcher is null)
            {
                a.Invoke();
            }
            else
            {
                Dispatcher.InvokeAsync(() =>
                {
                    try
                    {
                        a.Invoke();
                    }
                    catch (Exception exc)
                    {
                        Log.ErrorFormat("InvokeAlwaysAsync(): Exception in asynchronous operation: {0}", exc);
                    }
                }, priority);
            }
        }

        /// <summary>
        /// Checks only for a missing dispatcher, so unlike the parameterless InvokeAsync it queues
        /// the action even when called on the dispatcher thread.
        /// </summary>
        public static void InvokeAsync<TArg>([DisallowNull] Action<TArg> a, TArg arg)
        {
            if (Dispatcher is null)
            {
                a.Invoke(arg);
            }
            else
            {
                Dispatcher.InvokeAsync(() =>
                {
                    try
                    {
                        a.Invoke(arg);
                    }
                    catch (Exception exc)
                    {
                        Log.ErrorFormat("InvokeAsync(): Exception in asynchronous operation: {0}", exc);
                    }
                });
            }
        }

        /// <summary>
        /// Returns the result of func on either path; off-thread the call blocks until the
        /// dispatcher has produced it.
        /// </summary>
        public static TRes Invoke<TRes>([DisallowNull] Func<TRes> func)
        {
            if (Dispatcher is null || Dispatcher.CheckAccess())
            {
                // Executing the delegate synchronously avoids the overhead of scheduling 
                // an operation on the Dispatcher queue.
                return func.Invoke();
            }
            else
            {
                return Dispatcher.Invoke(func);
            }
        }

        /// <summary>
        /// Uses the given object's own dispatcher rather than the main one, so it fits objects
        /// owned by other dispatcher threads.
        /// </summary>
        public static void Invoke([DisallowNull] DispatcherObject dispatcherObject, [DisallowNull] Action a, TimeSpan timeout)
        {
            if (dispatcherObject.Dispatcher is null || dispatcherObject.Dispatcher.CheckAccess())
            {
                a.Invoke();
            }
            else
            {
#pragma warning disable CS0618
                dispatcherObject.Dispatcher.Invoke(a, timeout);
#pragma warning restore CS0618
            }
        }

        /// <summary>
        /// Like the timeout form, this goes to the object's own dispatcher.
        /// </summary>
        public static void Invoke([DisallowNull] DispatcherObject dispatcherObject, [DisallowNull] Action a)
        {
            if (dispatcherObject.Dispatcher is null || dispatcherObject.Dispatcher.CheckAccess())
            {
                a.Invoke();
            }
            else
            {
                dispatcherObject.Dispatcher.Invoke(a);
            }
        }

        /// <summary>
        /// Avoids InvalidOperationException: The calling thread cannot access this object because a different thread owns it
        /// </summary>
        public static void CreateFrozenDispatcherObject([DisallowNull] Action a)
        {
            // With access, or with no dispatcher, the action runs inline on the caller's thread.
            if (CheckDispatcherAccess())
            {
                a();
            }
            else
            {
                // Das folgende Task erzeugt einen STA-Thread
                using (var task = new Task(a))
                {
                    // Blocks until done; exceptions from the action are rethrown here.
                    task.RunSynchronously(BackgroundDispatcherTaskScheduler.Default);
                    // GetResult rethrows the action's own exception rather than an
                    // AggregateException.
                    task.GetAwaiter().GetResult();
                }
            }
        }
    }
}
