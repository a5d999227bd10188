namespace Zenlelio.Micro.Util
{
    using System;
    using System.Reflection;
    using System.IO.MemoryMappedFiles;
    using MemoryMappedFile = System.IO.MemoryMappedFiles.MemoryMappedFile;
    using System.Runtime.InteropServices;
    using System.Threading;

    using Zenlelio.Micro.Win32;

    /// <summary>
    /// Single-instance check through a named global event, plus a named memory-mapped block that
    /// passes the main window handle between instances. appName and the map are static, so the most
    /// recently constructed instance's name applies to all static calls.
    /// </summary>
    public class IsAppRunning
    {
        static EventWaitHandle appEvent;
        static string appName;
        static MemoryMappedFile memoryMappedFile = null;
        public IsAppRunning(string name)
            : this(name, true)
        {
        }

        /// <summary>
        /// allowSetForegroundWindow false leaves that permission to the caller.
        /// </summary>
        public IsAppRunning(string name, bool allowSetForegroundWindow)
        {
            // -1 is ASFW_ANY: any process may bring a window forward, so a later instance's
            // SetForegroundWindow on this process's window can succeed.
            if (allowSetForegroundWindow)
                API.AllowSetForegroundWindow(-1);

            if (string.IsNullOrEmpty(name))
            {
                // Falls back to the entry assembly's name. GetEntryAssembly returns null when the
                // process was started from unmanaged code.
                appName = System.Reflection.Assembly.GetEntryAssembly().GetName().Name;                
            }
            else
            {
                appName = name;
            }
           
        }
        public IsAppRunning()
            : this(null)
        {
        }

        public static void SaveWindowHandle(IntPtr handle)
        {
            // Needs a constructor to have set appName first. The block is pointer-sized, so it
            // holds exactly one handle.
            memoryMappedFile = MemoryMappedFile.CreateOrOpen(appName, IntPtr.Size);

            if (memoryMappedFile != null)
            {
                using (MemoryMappedViewAccessor accessor = memoryMappedFile.CreateViewAccessor(0, IntPtr.Size))
                {
                    accessor.Write<IntPtr>(0, ref handle);
                }
            }
        }

        public static IntPtr GetWindowHandle()
        {
            IntPtr handle = IntPtr.Zero;

            // If no instance has saved a handle yet, the newly created block reads as IntPtr.Zero.
            using (MemoryMappedFile map = MemoryMappedFile.CreateOrOpen(appName, IntPtr.Size))
            using (MemoryMappedViewAccessor accessor = map.CreateViewAccessor(0, IntPtr.Size))
            {
                accessor.Read<IntPtr>(0, out handle);
            }

            return handle;
        }


        public bool AppRunning()
        {
            String globalEventName;

            // Startup for OS Version 4.0 (Windows NT 4.0) will not allow startup because the Global\ prefix is not supported.
            Version v = Environment.OSVersion.Version;
            // Only major and minor are kept, so build and revision numbers don't affect the check.
            Version osVersion = new Version(v.Major, v.Minor);
            if (Environment.OSVersion.Platform == PlatformID.Win32NT && osVersion.Major == 4 && osVersion.Minor == 0)
            {
                // NT 4.0 rejects the Global\ prefix, so the name there has no backslash.
                globalEventName = @"GlobalSingleInstApp_";
            }
            else
            {
                globalEventName = @"Global\SingleInstApp_";
            }

            globalEventName += appName;

            bool createdNew;
            // The handle stays open in the static field for the process lifetime. The named event
            // exists while any handle is open, and that is what marks the app as running.
            appEvent = new EventWaitHandle(false, EventResetMode.ManualReset, globalEventName, out createdNew);

            if (!createdNew)
            {
                //We didn't create it, we were able to get a handle to it, someone else did
                //  so there is an instance already!  Close ours handle.
                appEvent.Close();
                appEvent = null;
            }
            //Else, we were able to create the event, so we are the first instance.

            return appEvent == null;
        }

        /// <summary>
        /// CAUTION: Should not be used while holding locks that can be taken by the UI thread!
        /// </summary>
        public static bool IsWindowValid()
        {
            // Fast check if the handle is valid
            IntPtr handle = GetWindowHandle();

            // IsWindow catches a stale handle left behind by an instance that has exited.
            return handle != IntPtr.Zero && API.IsWindow(handle);
        }

        public static void FlashWindow(IntPtr windowPointer)
        {
            //Bring the instance forward.
            API.SetForegroundWindow(windowPointer);
            if (API.IsIconic(windowPointer))    //If the window is minimized...
            {
                API.ShowWindow(windowPointer, API.SW_RESTORE);    //..un-minimize it.
            }

            //FlashWindow, from http://www.pinvoke.net/default.aspx/user32/FlashWindow.html, original used FLASHW_TRAY.
            API.FLASHWINFO fInfo = new API.FLASHWINFO();
            // FlashWindowEx requires cbSize to hold the struct size.
            fInfo.cbSize = (uint)Marshal.SizeOf(fInfo);
            fInfo.hwnd = windowPointer;
            fInfo.dwFlags = API.FLASHW_ALL;
            // With FLASHW_ALL the caption and taskbar button flash twice. A timeout of 0 uses the
            // cursor blink rate.
            fInfo.uCount = 2;
            fInfo.dwTimeout = 0;
            API.FlashWindowEx(ref fInfo);
        }
    }
}
