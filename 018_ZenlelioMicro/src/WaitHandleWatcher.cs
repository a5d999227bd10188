// Added (absent from the first commit): raises Signaled on a pool thread each time a wait handle is set, while EnableRaisingEvents is on (the camera instance watches the shared live image's event with it).
using System;
using System.Threading;

namespace Zenlelio.Micro
{
    public class WaitHandleWatcher
    {
        private readonly WaitHandle waitHandle;
        private readonly object syncRoot = new object();
        private RegisteredWaitHandle registration;

        public WaitHandleWatcher(WaitHandle waitHandle)
        {
            this.waitHandle = waitHandle;
        }

        public event EventHandler Signaled;

        public bool EnableRaisingEvents
        {
            get
            {
                lock (this.syncRoot)
                {
                    return this.registration != null;
                }
            }

            set
            {
                lock (this.syncRoot)
                {
                    if (value && this.registration == null && this.waitHandle != null)
                    {
                        this.registration = ThreadPool.RegisterWaitForSingleObject(this.waitHandle, this.OnWaitCompleted, null, Timeout.Infinite, false);
                    }
                    else if (!value && this.registration != null)
                    {
                        this.registration.Unregister(null);
                        this.registration = null;
                    }
                }
            }
        }

        private void OnWaitCompleted(object state, bool timedOut)
        {
            EventHandler handler = this.Signaled;
            if (!timedOut && handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }
    }
}
