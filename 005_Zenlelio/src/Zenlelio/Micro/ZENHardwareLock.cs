namespace Zenlelio.Micro {
    using System;
    using System.Threading;

    /// <summary>
    /// Provides a system wide hardware lock based on a named event.
    /// </summary>
    public static class ZENHardwareLock {
        /// <summary>
        /// The event used as mutex for the hardware lock
        /// </summary>
        private static EventWaitHandle hardwareLockEvent;

        /// <summary>
        /// Indicator whether the hardware is locked by our window.
        /// </summary>
        private static bool lockedByCurrentProcesswindow = false;


        /// <summary>
        /// Request the hardware lock.
        /// </summary>
        /// <returns>A value indicating whether locking the hardware succeeded.</returns>
        public static bool TryLockHardware() {
            bool success;
            // Ownership rests on who created the named event. createdNew is false whenever any
            // handle to it exists, in another process or in this one. The event is never signaled;
            // only its existence matters.
            EventWaitHandle systemEvent = new EventWaitHandle(false, EventResetMode.ManualReset, GetLockEventName(), out success);

            // A second call from the same process while it holds the lock also ends here.
            if (success == false) {
                systemEvent.Dispose();
                return false; // lock already occupied
            }

            lockedByCurrentProcesswindow = true;
            // The handle must stay open, because the named event lives only as long as some handle
            // does.
            hardwareLockEvent = systemEvent;

            return true; // lock obtained
        }

        /// <summary>
        /// Unlock the hardware mutex.
        /// </summary>
        public static void UnlockHardware() {
            if (hardwareLockEvent == null) {
                return;
            }
            // Closing the last handle destroys the event, which frees the lock for other
            // processes.
            hardwareLockEvent.Dispose();
            hardwareLockEvent = null;

            lockedByCurrentProcesswindow = false;
        }

        /// <summary>
        /// Query the presence of the hardware lock independent of the mode.
        /// </summary>
        /// <returns>true, if there is a Lock, false otherwise</returns>
        public static bool IsHardwareLocked() {
            bool success;
            // The check opens a handle briefly. If nobody holds the lock, this creates the event
            // and disposes of it at once.
            using (EventWaitHandle eventGlobStart = new EventWaitHandle(false, EventResetMode.ManualReset, GetLockEventName(), out success)) {
                if (success == false) {
                    return true;
                }
                return eventGlobStart == null;
            }
        }

        /// <summary>
        /// Queries whether the current process has currently entered into hardware lock.
        /// NOTE: This methods does not indicate whether another process has locked the hardware.
        /// </summary>
        /// <returns>True, if the current process has entered hardware critical mode</returns>
        public static bool IsHardwareLockedByCurrentProcess() {
            // Both conditions are needed, because the flag alone does not show that the event
            // still exists.
            return lockedByCurrentProcesswindow && IsHardwareLocked();
        }

        /// <summary>
        /// returns the GetLockEventName object depending on the current OS.
        /// </summary>
        /// <returns>the event name.</returns>
        private static string GetLockEventName() {
            // On this one platform version the name is used without the Global\ prefix.
            if (Environment.OSVersion.Platform == PlatformID.Win32NT && Environment.OSVersion.Version.Major == 4 && Environment.OSVersion.Version.Minor == 0) {
                return "GlobalHardwareLockZEN";
            }
            else {
                // The Global\ prefix puts the event in the global kernel namespace, so processes
                // in other sessions see the same lock.
                return @"Global\GlobalHardwareLockZEN";
            }
        }
    }
}
