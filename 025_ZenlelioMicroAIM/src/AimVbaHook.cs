/*
 * Sits between a VBA (MSAPC) component manager and the message-loop site it had before: DoHook
 * installs this object as the APC's MessageLoopSite and keeps the old site, and the idle, modal
 * and message-loop callbacks do their own work and then forward to that old site. EnterModalState
 * and LeaveModalState share a stack of window lists. Each modal entry disables the visible windows
 * of the current thread that belong to the WPF main window, and the matching leave re-enables
 * exactly that set. PushMessageLoop lets the WPF dispatcher run one round of pending work while
 * VBA waits.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Security.Permissions;
using System.Windows;
using System.Windows.Interop;
using MSAPC;
using System.Windows.Threading;

namespace Zenlelio.Micro.AIM
{
    class AimVbaHook : IApcSite
    {
        public const int GW_HWNDNEXT = 2;
        public const int GW_CHILD = 5;
        public const int GWL_STYLE = (-16);
        const int GW_OWNER = 4;
        const int WS_VISIBLE = 0x10000000;

        [DllImport("user32.dll", SetLastError = true)]
        static extern uint GetWindowThreadProcessId(IntPtr hWnd, out uint lpdwProcessId);

        [DllImport("kernel32.dll")]
        static extern uint GetCurrentProcessId();

        [DllImport("kernel32.dll")]
        static extern uint GetCurrentThreadId();

        #region Win32
        [DllImport("user32.dll")]
        public static extern IntPtr GetDesktopWindow();

        [DllImport("User32.dll")]
        public static extern IntPtr GetWindow(IntPtr hwndSibling, int wFlag);

        [DllImport("User32", CharSet = CharSet.Auto)]
        static extern int GetWindowLong(IntPtr hWnd, int Index);

        [DllImport("user32")]
        static extern IntPtr GetParent(IntPtr hwnd); 
        
        [DllImport("user32.dll")]
        static extern bool IsWindowEnabled(IntPtr hWnd);

        [DllImport("user32.dll")]
        static extern bool IsWindow(IntPtr hWnd);

        [DllImport("user32.dll")]
        static extern bool EnableWindow(IntPtr hWnd, bool bEnable);
        #endregion

		/// <summary>
		/// Site that was installed on the APC before DoHook replaced it; each forwarding callback
		/// passes on to it, and ShutDown clears it so forwarding stops.
		/// </summary>
		private IApcSite hookedVbaCompManagerSite = null;
		private IApc apc = null;

		/// <summary>
		/// Stack of disabled-window sets with one list per nested EnterModalState; LeaveModalState
		/// pops the last list, so the calls must pair up in last-in, first-out order.
		/// </summary>
		private List<List<IntPtr>> disabledWindows = new List<List<IntPtr>>();

		#region IApcExtSite Members
		/// <summary>
		/// Resets both fields first so a repeated hook does not keep an earlier APC; returns false
		/// only for null input and otherwise returns true after swapping in this site.
		/// </summary>
		public bool DoHook(object vba)
		{
			hookedVbaCompManagerSite = null;
			apc = null;

			if (vba == null)
			{
				return false;
			}

			apc = vba as IApc;

			hookedVbaCompManagerSite = apc.MessageLoopSite as IApcSite;
			if (apc != null)
			{
				apc.MessageLoopSite = this;
			}
			return true; // we accept hooking situation
		}

		public void ContinueIdle(ref int continueIdle)
		{
			// Reports that no further idle processing is wanted.
			continueIdle = 0;
		}

		public void DoIdle()
		{
			if (hookedVbaCompManagerSite != null)
			{
				hookedVbaCompManagerSite.DoIdle();
			}
		}

		public void EnterModalState()
		{
            uint pid, tid, nativePid, nativeTid;
            int count, i;
            int style;
            IntPtr h, pw, pp;
            IntPtr h_parent, h_owner;

            // The main window's HWND is the root that a window's parent or owner chain must reach
            // for that window to be disabled.
            WindowInteropHelper helper = new WindowInteropHelper(System.Windows.Application.Current.MainWindow);
            h_owner = helper.Handle;
            nativePid = GetCurrentProcessId();
            nativeTid = GetCurrentThreadId();
            count = disabledWindows.Count;
            // A new list is pushed even when the desktop handle is zero, so the matching
            // LeaveModalState still has an entry to pop.
            disabledWindows.Add(new List<IntPtr>());
            pp = GetDesktopWindow();
            
            if(pp != IntPtr.Zero)
            {
                // Walks the top-level windows, the children of the desktop, and keeps only visible
                // ones that belong to this process and thread.
                pw = GetWindow(pp, GW_CHILD);
                while(pw != IntPtr.Zero)
                {
                    tid = GetWindowThreadProcessId(pw, out pid);
                    style = GetWindowLong(pw, GWL_STYLE);
                    if(pid == nativePid && tid == nativeTid && ((style & WS_VISIBLE) != 0))
                    {
                        h_parent = pw;
                        // Climbs the parent chain until it reaches a window without a parent or
                        // the main window. If the top is not the main window, it then climbs the
                        // owner chain, so owned pop-ups of the main window also qualify.
                        while(((GetParent(h_parent)) != IntPtr.Zero && h_parent != h_owner))
                        {
                            h_parent = GetParent(h_parent);
                        }

                        if(h_parent != h_owner)
                        {
                            while(GetWindow(h_parent, GW_OWNER) != IntPtr.Zero && h_parent != h_owner)
                            {
                                h_parent = GetWindow(h_parent, GW_OWNER);
                            }
                        }

                        // Only windows that are still enabled are recorded, so a window that was
                        // already disabled stays disabled after the leave.
                        if(h_parent == h_owner && IsWindowEnabled(pw))
                        {
                            disabledWindows[count].Add(pw);
                        }
                    }
                    pw = GetWindow(pw, GW_HWNDNEXT);
                }

                for(i = disabledWindows[count].Count - 1; i >= 0; i--)
                {
                    // IsWindow skips handles destroyed between collecting and disabling.
                    if(IsWindow(disabledWindows[count][i]) == true)
                    {
                        EnableWindow(disabledWindows[count][i], false);
                    }
                }
            }

			if (hookedVbaCompManagerSite != null)
			{
				hookedVbaCompManagerSite.EnterModalState();
			}
		}

		public void LeaveModalState()
		{
            int i, count;
            // Takes the newest list, which belongs to the latest EnterModalState; with no earlier
            // entry, count is -1 and the indexing throws.
            count = disabledWindows.Count - 1;
            for(i = disabledWindows[count].Count - 1; i >= 0; i--)
            {
                if(IsWindow(disabledWindows[count][i]) == true)
                {
                    EnableWindow(disabledWindows[count][i], true);
                }
            }
            // Popping only after re-enabling leaves the outer modal level's set intact for its own
            // leave.
            disabledWindows.RemoveAt(count);
			
            if (hookedVbaCompManagerSite != null)
			{
				hookedVbaCompManagerSite.LeaveModalState();
			}
        }

        public void LostActivation()
		{
        }

        /// <summary>
        /// Cached delegate that every PushMessageLoop call reuses.
        /// </summary>
        private static DispatcherOperationCallback exitFrameCallback = new DispatcherOperationCallback(ExitFrame);

        public void PushMessageLoop(AxMessageLoopReason vbaLoopReason, ref int aborted)
		{
			if (apc == null)
			{
				return;
			}

			Zenlelio.Micro.Logging.Logger.Trace("[VBA] PushMessageLoop");

			IApcCompManager apcManager = apc as IApcCompManager;
			if (apcManager == null)
			{
				return;
			}

			// When the component manager says not to continue, the loop is reported as not
			// aborted, and nothing is pumped or forwarded.
			if (apcManager.ContinueMessageLoop(0) == 0)
			{
				aborted = 0;
				return;
			}

			DispatcherFrame frame = new DispatcherFrame();
			// The Background-priority operation runs only after queued work of higher priority,
			// and ExitFrame then ends the frame, so PushFrame pumps one round of pending work and
			// returns.
			DispatcherOperation op = Dispatcher.CurrentDispatcher.BeginInvoke(DispatcherPriority.Background, exitFrameCallback, frame);
			Dispatcher.PushFrame(frame);

			// If the frame ended some other way, the queued exit operation is aborted so it is not
			// left in the queue.
			if (op.Status != DispatcherOperationStatus.Completed)
			{
				op.Abort();
				Zenlelio.Micro.Logging.Logger.Trace("[VBA] Op aborted");
			}

			if (hookedVbaCompManagerSite != null)
			{
				hookedVbaCompManagerSite.PushMessageLoop(vbaLoopReason, ref aborted);
			}
		}

		public void ShutDown()
		{
			// Drops the previous site so later callbacks stop forwarding; the apc field is kept.
			hookedVbaCompManagerSite = null;
		}

		#endregion

        private static object ExitFrame(object state)
        {
            DispatcherFrame frame = state as DispatcherFrame;
            // Setting Continue to false makes Dispatcher.PushFrame return.
            frame.Continue = false;
            return null;
        
        }
	}

}
