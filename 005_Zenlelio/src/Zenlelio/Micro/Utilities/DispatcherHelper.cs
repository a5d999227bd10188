/*
 * Lets code running on a WPF dispatcher thread process that dispatcher's pending work inside a
 * nested frame. DoEvents does the work. LazyDoEvents limits it to once per 200 milliseconds, and
 * SafeDoEvents skips it while a call is already running. The static fields are shared by all
 * threads.
 */
using System;
using System.Windows.Threading;

namespace Zenlelio.Micro.Utilities
{
    /// <summary>
    /// Helpers for processing pending dispatcher work.
    /// </summary>
    public static class DispatcherHelper
    {
        #region Public Methods

        /// <summary>
        /// Processes all pending dispatcher operations down to background priority.
        /// </summary>
        public static void DoEvents()
        {
            lastDoEventsTime = DateTime.UtcNow;
            DispatcherFrame frame = new DispatcherFrame();
            // The callback ends the frame. Because the dispatcher runs higher-priority items
            // first, all work queued above Background runs before PushFrame returns.
            DispatcherOperation operation = Dispatcher.CurrentDispatcher.BeginInvoke(DispatcherPriority.Background,
                                                                                     exitFrameCallback,
                                                                                     frame);
            Dispatcher.PushFrame(frame);
            // If the frame ended without the callback running, the queued operation is cancelled
            // so it cannot end a later frame.
            if (operation.Status != DispatcherOperationStatus.Completed)
            {
                operation.Abort();
            }
        }

        /// <summary>
        /// Calls <see cref="SafeDoEvents"/> only if the last call is long enough ago.
        /// </summary>
        public static void LazyDoEvents()
        {
            // Example: a call 150 ms after the last DoEvents does nothing, and one 250 ms after it
            // pumps. The timestamp is updated only inside DoEvents.
            if ((DateTime.UtcNow - lastDoEventsTime).TotalMilliseconds > eventWaitTime)
            {
                SafeDoEvents();
                taken++;
            }
            else
            {
                notTaken++;
            }
        }

        /// <summary>
        /// Calls <see cref="DoEvents"/> unless a call is already in progress.
        /// </summary>
        public static void SafeDoEvents()
        {
            // A handler that runs inside the pushed frame and calls this again returns at once, so
            // frames never nest through this method.
            if (inRecursion)
            {
                if (!errorRaised)
                {
                    errorRaised = true;
                }
                return;
            }
            try
            {
                inRecursion = true;
                DoEvents();
            }
            finally
            {
                // Cleared in finally so that an exception from a handler does not leave later
                // calls blocked.
                inRecursion = false;
            }
        }

        #endregion

        #region Implementation

        private const int eventWaitTime = 200;
        private static bool errorRaised;
        private static bool inRecursion;
        private static readonly DispatcherOperationCallback exitFrameCallback = ExitFrame;
        private static DateTime lastDoEventsTime = DateTime.UtcNow;
        private static int taken;

        private static int notTaken;

        /// <summary>
        /// Setting Continue to false makes PushFrame return once this callback has run.
        /// </summary>
        private static object ExitFrame(object state)
        {
            DispatcherFrame frame = state as DispatcherFrame;
            frame.Continue = false;
            return null;
        }
        #endregion
    }
}
